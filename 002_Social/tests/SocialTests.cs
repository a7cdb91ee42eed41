/*
 * End-to-end tests of the Social program. Each test starts its own process through SocialServer,
 * logs accounts in, and checks the packets clients receive or the lines the program prints, so the
 * program's exact texts and colours are fixed here.
 */
using System.IO;
using System.Threading;
using Social;
using Xunit;

public class SocialTests
{
    [Fact]
    public void LoginRegistersTheAccountWithTheSessionId()
    {
        using (var server = new SocialServer())
        using (server.Login("alice", 41))
        {
            server.WaitForLine("alice has connected with id 2."); // id 1 was the server's readiness check
        }
    }

    [Fact]
    public void LoginWithUnknownSessionIdIsRefused()
    {
        using (var server = new SocialServer())
        using (var client = new Client())
        {
            client.Send(new LoginPacket { sessionId = 999 });
            server.WaitForLine("Account not found 999");
        }
    }

    [Fact]
    public void WhisperReachesTheTargetAndComesBackToTheSender()
    {
        using (var server = new SocialServer())
        using (var alice = server.Login("alice", 1))
        using (var bob = server.Login("Bob", 2))
        {
            // The target differs in case from the login name Bob, so this needs a case-insensitive
            // lookup; both players get a packet whose target is the sender.
            alice.Send(new WhisperPacket { target = "BOB", message = "hi" });

            foreach (var client in new[] { bob, alice })
            {
                var whisper = client.Receive<WhisperPacket>();
                Assert.Equal("alice", whisper.target);
                Assert.Equal("hi", whisper.message);
            }
        }
    }

    [Fact]
    public void WhisperToAPlayerWhoLeftOrToNoOneIsNotFound()
    {
        using (var server = new SocialServer())
        using (var alice = server.Login("alice", 1))
        {
            // Bob logs in and disconnects at once, and the sleep gives the server time to handle
            // the disconnect before the whisper arrives.
            server.Login("bob", 2).Dispose();
            Thread.Sleep(200);

            alice.Send(new WhisperPacket { target = "bob", message = "hi" });

            // A whisper with no target gets the same red refusal as one to an absent player.
            alice.Send(new WhisperPacket { message = "hi" });

            foreach (var attempt in new[] { "bob", "no target" })
            {
                var info = alice.Receive<ChatInfoPacket>();
                Assert.Equal(("Player not found.", (byte)255, (byte)0, (byte)0), (info.message, info.r, info.g, info.b));
            }
        }
    }

    [Fact]
    public void AnnounceReachesEveryLoggedInPlayer()
    {
        using (var server = new SocialServer())
        using (var alice = server.Login("alice", 1))
        using (var bob = server.Login("bob", 2))
        {
            // A bare command only prints usage and sends nothing, so the first packet each client
            // reads must be the yellow announcement.
            server.Type("/announce");
            server.WaitForLine("Usage: /announce <message>");

            server.Type("/announce server restarts soon");

            foreach (var client in new[] { alice, bob })
            {
                var info = client.Receive<ChatInfoPacket>();
                Assert.Equal(("server restarts soon", (byte)255, (byte)255, (byte)0), (info.message, info.r, info.g, info.b));
            }
        }
    }

    [Fact]
    public void UnhandledExceptionIsWrittenToANewCrashLog()
    {
        using (var server = new SocialServer())
        {
            // A crash log that is already there must stay untouched, so the program has to write
            // to crash_log1.txt instead.
            File.WriteAllText(Path.Combine(server.Folder, "crash_log.txt"), "earlier crash");

            using (var database = server.OpenDatabase())
            {
                var command = database.CreateCommand();
                command.CommandText = "DROP TABLE accounts"; // the next login then fails in the database
                command.ExecuteNonQuery();
            }
            using (var client = new Client())
                client.Send(new LoginPacket { sessionId = 1 });
            // This waits with no timeout for the program to exit after its unhandled exception.
            server.Process.WaitForExit();

            Assert.Equal("earlier crash", File.ReadAllText(Path.Combine(server.Folder, "crash_log.txt")));
            Assert.Contains("no such table: accounts", File.ReadAllText(Path.Combine(server.Folder, "crash_log1.txt")));
        }
    }

    [Fact]
    public void ServerGoesOnWhenStandardInputEnds()
    {
        using (var server = new SocialServer())
        {
            // With stdin closed, the program's console read sees end of input, and it must keep
            // serving logins after that.
            server.Process.StandardInput.Close();
            using (server.Login("alice", 1))
                Assert.False(server.Process.HasExited);
        }
    }
}
