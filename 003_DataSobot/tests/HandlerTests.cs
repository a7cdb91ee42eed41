/*
 * Checks the Handler round trip: GetJson writes a message as JSON, and GetMessage picks the
 * concrete type back from its Kod field. The theory runs once for each Message subclass that
 * reflection finds, so new message types are covered without editing the test.
 */
using System;
using System.Linq;
using DataSobot;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

public class HandlerTests
{
    public static TheoryData<Type> MessageTypes()
    {
        var data = new TheoryData<Type>();
        foreach (var type in typeof(Message).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Message))))
            data.Add(type);
        return data;
    }

    [Theory]
    [MemberData(nameof(MessageTypes))]
    public void EveryMessageComesBackAsItsTypeWithItsFields(Type type)
    {
        var message = (Message)Activator.CreateInstance(type);
        // Only string properties are filled, each with its own name plus -value, so two swapped
        // fields would make the second GetJson comparison fail.
        foreach (var property in type.GetProperties().Where(p => p.PropertyType == typeof(string)))
            property.SetValue(message, property.Name + "-value");
        var json = Handler.GetJson(message);

        var back = Handler.GetMessage(json);

        Assert.IsType(type, back);
        Assert.Equal((int)JObject.Parse(json)["Kod"], back.Kod);
        Assert.Equal(json, Handler.GetJson(back));
    }

    [Fact]
    public void UnknownCodeThrowsWithCodeAndPayload()
    {
        var payload = "{\"Kod\":99,\"X\":\"y\"}";
        var e = Assert.Throws<Exception>(() => Handler.GetMessage(payload));
        // The error text must hold the code on a line of its own and end with the original
        // payload.
        Assert.Contains(Environment.NewLine + "99" + Environment.NewLine, e.Message);
        Assert.EndsWith(payload, e.Message);
    }

    [Theory]
    [InlineData("[{\"Kod\":9}]")]
    [InlineData("not json")]
    public void TextThatIsNoJsonObjectFails(string text)
    {
        Assert.Throws<JsonReaderException>(() => Handler.GetMessage(text));
    }

    [Fact]
    public void TimeSpanTravelsAsText()
    {
        var json = Handler.GetJson(new AuthorizationResponse { TimeLicens = new TimeSpan(1, 2, 3, 4) });
        Assert.Contains("\"TimeLicens\":\"1.02:03:04\"", json);

        var back = (AuthorizationResponse)Handler.GetMessage(json);
        Assert.Equal(new TimeSpan(1, 2, 3, 4), back.TimeLicens);
    }
}
