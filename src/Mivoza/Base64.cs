/*
 * Converts strings to and from Base64, using UTF-8 bytes in both directions so non-ASCII text
 * round-trips.
 */
using System;
using System.Text;

namespace Mivoza
{
    public class Base64
    {
        public static string To(string input)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(input));
        }

        public static string From(string input)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(input));
        }
    }
}
