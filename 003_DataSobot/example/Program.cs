using System;
using DataSobot;

// Reads one JSON message a line and prints the type Handler.GetMessage picks and the JSON Handler.GetJson writes.
string line;
while ((line = Console.ReadLine()) != null)
{
    try
    {
        var message = Handler.GetMessage(line);
        Console.WriteLine(message.GetType().Name);
        Console.WriteLine(Handler.GetJson(message));
    }
    catch (Exception e)
    {
        Console.WriteLine(e.Message);
    }
}
