/*
 * Defines the protobuf-net messages exchanged with clients: every packet travels as the base
 * Packet, with ProtoInclude numbers 1000 to 1002 selecting the subtype on deserialization and tag
 * steering the switch in PacketFactory.
 */
using ProtoBuf;

namespace Social
{
    [ProtoContract]
    [ProtoInclude(1000, typeof(LoginPacket))]
    [ProtoInclude(1001, typeof(ChatInfoPacket))]
    [ProtoInclude(1002, typeof(WhisperPacket))]
    public class Packet
    {
        /// <summary>
        /// Set by each subclass constructor, so a packet built with new already carries the
        /// matching tag.
        /// </summary>
        [ProtoMember(1)]
        public SocialTag tag;
    }

    [ProtoContract]
    public class LoginPacket : Packet
    {
        [ProtoMember(1)]
        public int sessionId;

        public LoginPacket()
        {
            tag = SocialTag.Login;
        }
    }

    [ProtoContract]
    public class ChatInfoPacket : Packet
    {
        [ProtoMember(1)]
        public string message;
        [ProtoMember(2)]
        public byte r;
        [ProtoMember(3)]
        public byte g;
        [ProtoMember(4)]
        public byte b;

        public ChatInfoPacket()
        {
            tag = SocialTag.ChatInfo;
        }

        /// <summary>
        /// Used for server-generated notices; the three bytes give the text colour.
        /// </summary>
        public ChatInfoPacket(string newMessage, byte newR, byte newG, byte newB)
        {
            message = newMessage;
            r = newR;
            g = newG;
            b = newB;
            tag = SocialTag.ChatInfo;
        }
    }

    [ProtoContract]
    public class WhisperPacket : Packet
    {
        [ProtoMember(1)]
        public string target;
        [ProtoMember(2)]
        public string message;

        public WhisperPacket()
        {
            tag = SocialTag.Whisper;
        }
    }
}
