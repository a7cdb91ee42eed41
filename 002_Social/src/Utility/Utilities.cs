/*
 * Turns objects into protobuf-net bytes and back through a MemoryStream. Serialize writes by the
 * object's runtime type and Deserialize<T> reads as T; the tests read Packet and get the concrete
 * packet back.
 */
using System.IO;
using ProtoBuf;

namespace Utility
{
    public static class Utilities
    {
        public static class Proto
        {
            public static byte[] Serialize(object obj)
            {
                using (var stream = new MemoryStream())
                {
                    Serializer.NonGeneric.Serialize(stream, obj);
                    return stream.ToArray();
                }
            }

            public static T Deserialize<T>(byte[] data)
            {
                using (var stream = new MemoryStream(data))
                {
                    return Serializer.Deserialize<T>(stream);
                }
            }
        }
    }
}
