// Stand-in for Jarvis.Utils' Encrypt: upper-case hex SHA-1 of a text's UTF-8 bytes.
using System.Security.Cryptography;
using System.Text;

namespace Jarvis.Utils
{
    public static class Encrypt
    {
        public static string SHA1EncodeToUpper(string text)
        {
            using (var sha1 = SHA1.Create())
            {
                var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(text));
                var hex = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    hex.Append(b.ToString("X2"));
                return hex.ToString();
            }
        }
    }
}
