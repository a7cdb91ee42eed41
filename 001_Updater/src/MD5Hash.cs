using System.Security.Cryptography;
using System.Text;

namespace Updater
{
    public static class MD5Hash
    {
        /// <summary>
        /// The MD5 of the text's UTF-8 bytes as lower-case hex, which the update server checks a request against.
        /// </summary>
        public static string Hash(string text)
        {
            using (var md5 = MD5.Create())
            {
                var hex = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }
    }
}
