/*
 * Turns a string into the lowercase hexadecimal MD5 digest of its UTF-8 bytes, always 32
 * characters for the 16-byte hash.
 */
using System.Text;
using System.Security.Cryptography;
using Hashing.Contracts;

namespace Hashing
{
    internal class Md5Hasher : IStringTransformer
    {
        public string Transform(string input)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

                StringBuilder sBuilder = new StringBuilder();

                for (int i = 0; i < data.Length; i++)
                {
                    // "x2" pads each byte to two lowercase hex digits, so byte 0x0A appends "0a".
                    sBuilder.Append(data[i].ToString("x2"));
                }

                return sBuilder.ToString();
            }
        }
    }
}
