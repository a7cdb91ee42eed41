// Stand-in for the Updater's update server, which can't be had here: it answers qu.ashx with the
// releases in a folder (one .zip each, with an optional <version>.txt notice) and serves the zips.
// Usage: UpdateServer <folder of release zips> <HttpListener prefix, e.g. http://+:80/>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using DataSobot;

var folder = Path.GetFullPath(args[0]);
var listener = new HttpListener();
listener.Prefixes.Add(args[1]);
listener.Start();
Console.WriteLine("Serving the releases in " + folder + " at " + args[1]);

while (true)
{
    var context = listener.GetContext();
    try
    {
        Answer(context.Request, context.Response);
    }
    catch (Exception e)
    {
        // A form or message that Handler can't read.
        Console.WriteLine(e.Message);
        context.Response.StatusCode = 400;
    }
    context.Response.Close();
}

void Answer(HttpListenerRequest request, HttpListenerResponse response)
{
    if (request.HttpMethod == "POST" && request.Url.AbsolutePath.EndsWith("/qu.ashx"))
    {
        var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
        string data = form["data"];
        if (data == null || !string.Equals(form["h"], Md5(data), StringComparison.OrdinalIgnoreCase) || !(Handler.GetMessage(data) is DataUpdate))
        {
            response.StatusCode = 400;
            return;
        }
        var versions = Directory.GetFiles(folder, "*.zip").Select(zip => new VersionData
        {
            Version = Path.GetFileNameWithoutExtension(zip),
            Url = new Uri(request.Url, Uri.EscapeDataString(Path.GetFileName(zip))).AbsoluteUri,
            Nitice = File.Exists(Path.ChangeExtension(zip, ".txt")) ? File.ReadAllText(Path.ChangeExtension(zip, ".txt")) : null,
            ReleseDate = File.GetLastWriteTime(zip)
        });
        string json = Handler.GetJson(new DataUpdate { Versions = versions.ToArray() });
        response.OutputStream.Write(Encoding.UTF8.GetBytes(json + "||" + Md5(json)));
        return;
    }
    var file = Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(request.Url.AbsolutePath)));
    if (request.HttpMethod == "GET" && file.EndsWith(".zip") && File.Exists(file))
        response.OutputStream.Write(File.ReadAllBytes(file));
    else
        response.StatusCode = 404;
}

static string Md5(string text) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
