/*
 * HexToByteArray turns each pair of hex digits into one byte, so "0aff" becomes [10,255], and an
 * odd-length string throws on its final single digit.
 */
using System;
using System.Linq;

namespace OAuthAgent.Services.Encryption.Extensions
{
    public static class EncryptionExtensions
    {
        public static byte[] HexToByteArray(this string source) => Enumerable
            .Range(0, source.Length)
            .Where(x => x % 2 == 0)
            .Select(x => Convert.ToByte(source.Substring(x, 2), 16))
            .ToArray();  
        
        /// <summary>
        /// This prints the bytes as a bracketed decimal list, such as "[10,255]".
        /// </summary>
        public static string ToDebugString(this byte[] source) => $"[{string.Join(",", source.Select(x => x.ToString()))}]";
    }
}
