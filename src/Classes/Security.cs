using System;
using System.Security.Cryptography;
using System.Text;

namespace soldaNix.Classes
{
    public static class Security
    {
        /// <summary>
        /// SHA-256 of the UTF-8 text, as lower-case hex.
        /// </summary>
        public static string SHA256Encode(string text)
        {
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}
