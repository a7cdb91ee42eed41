/*
 * Runs the social server: the constructor publishes itself as Instance, starts a Telepathy server,
 * hooks a clock's Tick to ReceivePackets, then blocks reading console commands. Each tick drains
 * queued network events, passes data to PacketFactory and drops disconnected ids from players,
 * which maps connection id to account and is shared with PacketFactory.
 */
using Database;
using Database.Models;
using System;
using System.Collections.Concurrent;
using Telepathy;
using Utility;

namespace Social
{
    public class ConnectionManager
    {
        public static ConnectionManager Instance;
        private Server server;
        private const int serverPort = 1822;
        private Clock clock;
        private PacketFactory packetFactory;

        /// <summary>
        /// Filled only after a successful login, not on connect.
        /// </summary>
        public ConcurrentDictionary<int, DbAccount> players { get; private set; }

        public ConnectionManager()
        {
            // Set first so PacketFactory can reach players and Send through the static Instance.
            Instance = this;

            players = new ConcurrentDictionary<int, DbAccount>();
            packetFactory = new PacketFactory();
            server = new Server();
            server.Start(serverPort);
            clock = new Clock(1, false, 100000);
            clock.Tick += ReceivePackets;
            // Blocks here, so the constructor returns only when console input ends or the server
            // stops.
            ReadInput();
        }

        private void ReadInput()
        {
            while (server.Active)
            {
                var input = Console.ReadLine();
                // Null means the console stream has ended, which stops the loop.
                if (input == null)
                {
                    break;
                }

                if (input.Length > 0)
                {
                    if (input[0] == '/')
                    {
                        ParseCommand(input);
                    }
                }
            }
        }

        private void ParseCommand(string input)
        {
            var command = input.Split(' ');

            if (command[0] == "/announce")
            {
                if (command.Length > 1)
                {
                    // Example: "/announce server restart soon" yields "server restart soon".
                    var message = input.Replace(command[0], string.Empty).Trim();

                    foreach (int connectionId in players.Keys)
                    {
                        // Yellow text (r 255, g 255, b 0), sent only to logged-in connections.
                        ChatInfoPacket chatInfoPacket = new ChatInfoPacket(message, 255, 255, 0);
                        Send(chatInfoPacket, connectionId);
                    }
                }
                else
                {
                    Console.WriteLine("Usage: /announce <message>");
                }
            }
        }

        private void ReceivePackets()
        {
            // Drains every queued event in one tick; Connected is ignored because an account is
            // bound only by a later LoginPacket.
            while (server.GetNextMessage(out Message msg))
            {
                switch (msg.eventType)
                {
                    case EventType.Connected:
                        break;
                    case EventType.Data:
                        packetFactory.OnMessageReceived(Utilities.Proto.Deserialize<Packet>(msg.data), msg.connectionId);
                        break;
                    case EventType.Disconnected:
                        players.TryRemove(msg.connectionId, out _);
                        break;
                }
            }
        }

        public void Send(Packet packet, int connectionId)
        {
            server.Send(connectionId, Utilities.Proto.Serialize(packet));
        }
    }
}
