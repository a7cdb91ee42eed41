/*
 * Routes deserialized packets by tag and handles login and whisper requests through
 * ConnectionManager.Instance. Login asks DatabaseContainer to resolve a session id and binds the
 * account to the connection in its callback; whisper finds a bound target by username and relays
 * the message.
 */
using System;
using System.Linq;
using Database;
using Database.Models;

namespace Social
{
    public class PacketFactory
    {
        public void OnMessageReceived(Packet packet, int connectionId)
        {
            switch (packet.tag)
            {
                case SocialTag.Login:
                    // Handled only when the tag and the runtime type agree; a mismatched packet is
                    // dropped.
                    if (packet is LoginPacket loginPacket)
                    {
                        HandleLoginPacket(loginPacket, connectionId);
                    }
                    break;
                case SocialTag.Whisper:
                    if (packet is WhisperPacket whisperPacket)
                    {
                        HandleWhisperPacket(whisperPacket, connectionId);
                    }
                    break;
            }
        }

        public void HandleLoginPacket(LoginPacket packet, int connectionId)
        {
            DatabaseContainer.Instance.LoginSocial(packet.sessionId, (account) =>
            {
                if (account != null)
                {
                    Console.WriteLine($"{account.username} has connected with id {connectionId}.");

                    // A connection already bound keeps its first account.
                    if (!ConnectionManager.Instance.players.ContainsKey(connectionId))
                    {
                        ConnectionManager.Instance.players.TryAdd(connectionId, account);
                    }
                }
                else
                {
                    Console.WriteLine("Account not found " + packet.sessionId);
                }
            });
        }

        public void HandleWhisperPacket(WhisperPacket packet, int connectionId)
        {
            // Case-insensitive username match; a null target matches nothing, so the sender gets
            // "Player not found.".
            var playerPair = ConnectionManager.Instance.players.AsEnumerable().Where(x => x.Value.username.ToLower().Equals(packet.target?.ToLower())).FirstOrDefault();

            if (playerPair.Value != null)
            {
                // An unbound sender gets nothing back, not even the error.
                if (ConnectionManager.Instance.players.ContainsKey(connectionId))
                {
                    // Target is overwritten with the sender's name before both copies go out, e.g.
                    // alice whispering "BOB" sends bob and alice a packet whose target is "alice".
                    packet.target = ConnectionManager.Instance.players[connectionId].username;
                    ConnectionManager.Instance.Send(packet, playerPair.Key);
                    ConnectionManager.Instance.Send(packet, connectionId);
                }
            }
            else
            {
                // Red text (r 255, g 0, b 0).
                ChatInfoPacket chatInfoPacket = new ChatInfoPacket("Player not found.", 255, 0, 0);
                ConnectionManager.Instance.Send(chatInfoPacket, connectionId);
            }
        }
    }
}
