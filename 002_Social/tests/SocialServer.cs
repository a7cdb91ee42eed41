/*
 * Runs the built Social program as a real process for tests and talks to it the way a client
 * would. The constructor starts it in a fresh temporary folder, keeps every stdout line for
 * WaitForLine, and polls port 1822 until a connection succeeds; the server counts that probe as a
 * connection. Login writes the account straight into the program's social.db before it sends a
 * LoginPacket. Client frames each packet with a 4-byte big-endian length.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;
using Social;
using Utility;
using Xunit;

// The built Social program, started as a process in a temporary folder with standard input kept open.
public sealed class SocialServer : IDisposable
{
    /// <summary>
    /// Each instance gets its own folder, so social.db and crash logs don't carry over between
    /// tests, and Dispose deletes the folder.
    /// </summary>
    public readonly string Folder = Directory.CreateTempSubdirectory().FullName;
    public readonly Process Process;
    private readonly List<string> output = new List<string>();

    public SocialServer()
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Social.dll"))
        {
            WorkingDirectory = Folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        Process = Process.Start(start);
        // Lines arrive on another thread, so the list is locked here and in WaitForLine. At the
        // end of the stream e.Data is null, hence the null check there.
        Process.OutputDataReceived += (sender, e) => { lock (output) output.Add(e.Data); };
        Process.BeginOutputReadLine();
        WaitFor(() => { try { new TcpClient("127.0.0.1", 1822).Dispose(); return true; } catch (SocketException) { return false; } });
    }

    public SqliteConnection OpenDatabase()
    {
        // Pooling=false makes disposing the connection really release the file, which the folder
        // delete in Dispose needs.
        var connection = new SqliteConnection("Data Source=" + Path.Combine(Folder, "social.db") + ";Pooling=false");
        connection.Open();
        return connection;
    }

    public void AddAccount(string username, int sessionId)
    {
        using (var connection = OpenDatabase())
        {
            var command = connection.CreateCommand();
            command.CommandText = "INSERT INTO accounts (username, session_id) VALUES ($username, $sessionId)";
            command.Parameters.AddWithValue("$username", username);
            command.Parameters.AddWithValue("$sessionId", sessionId);
            command.ExecuteNonQuery();
        }
    }

    public Client Login(string username, int sessionId)
    {
        AddAccount(username, sessionId);
        var client = new Client();
        client.Send(new LoginPacket { sessionId = sessionId });
        WaitForLine(username + " has connected with id ");
        Thread.Sleep(100); // the player is registered right after the line is printed
        return client;
    }

    public void Type(string line) => Process.StandardInput.WriteLine(line);

    /// <summary>
    /// Matches by prefix against every line collected so far, so a line printed before the call
    /// still counts.
    /// </summary>
    public void WaitForLine(string text) => WaitFor(() => { lock (output) return output.Any(l => l != null && l.StartsWith(text)); });

    public static void WaitFor(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed > TimeSpan.FromSeconds(20))
                throw new System.TimeoutException();
            Thread.Sleep(50);
        }
    }

    public void Dispose()
    {
        // A test may already have let the process exit, so Kill is only called on a running one;
        // WaitForExit makes sure the folder is no longer in use before it is deleted.
        if (!Process.HasExited)
            Process.Kill();
        Process.WaitForExit();
        Directory.Delete(Folder, true);
    }
}

// A game client: each message is a 4-byte big-endian length and a packet written by the server's own protobuf helpers.
public sealed class Client : IDisposable
{
    private readonly TcpClient tcp = new TcpClient("127.0.0.1", 1822) { ReceiveTimeout = 10000 };

    public void Send(Packet packet)
    {
        var body = Utilities.Proto.Serialize(packet);
        var frame = new byte[4 + body.Length];
        BinaryPrimitives.WriteInt32BigEndian(frame, body.Length);
        body.CopyTo(frame, 4);
        tcp.GetStream().Write(frame);
    }

    public T Receive<T>() where T : Packet
    {
        var header = new byte[4];
        tcp.GetStream().ReadExactly(header);
        var body = new byte[BinaryPrimitives.ReadInt32BigEndian(header)];
        tcp.GetStream().ReadExactly(body);
        return Assert.IsType<T>(Utilities.Proto.Deserialize<Packet>(body));
    }

    public void Dispose() => tcp.Dispose();
}
