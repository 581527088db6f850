/*
 * Returns the MD5 digest of a string's UTF-8 bytes as 32 lowercase hex characters. Despite the
 * name Encrypt, the result is one-way and cannot be turned back into the input.
 */
using System.Text;
using System.Security.Cryptography;
using System.Linq;

namespace Mivoza
{
    public class MD5
    {
        public static string Encrypt(string input)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                // "x2" renders each of the 16 hash bytes as two lowercase hex digits.
                string hash = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(x => x.ToString("x2")));
                return hash;
            }
        }
    }
}
