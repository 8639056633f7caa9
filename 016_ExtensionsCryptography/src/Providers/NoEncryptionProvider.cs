/*
 * Pass-through provider that returns its input unchanged and ignores the key; EncryptionService
 * falls back to it for text without a recognised prefix.
 */
using System.Threading.Tasks;

namespace Extensions.Cryptography.Providers
{
    internal class NoEncryptionProvider : IEncryptionProvider
    {
        /// <summary>
        /// Creates a new instance on every access; the private constructor makes this the only way
        /// to obtain one.
        /// </summary>
        public static IEncryptionProvider Instance => new NoEncryptionProvider();

        private NoEncryptionProvider()
        {

        }

        public Task<string> EncryptAsync(string text, string key)
        {
            return Task.FromResult(text);
        }

        public string Encrypt(string text, string key)
        {
            return text;
        }

        public Task<string> DecryptAsync(string cipherText, string key)
        {
            return Task.FromResult(cipherText);
        }

        public string Decrypt(string cipherText, string key)
        {
            return cipherText;
        }

        /// <summary>
        /// Empty, because EncryptionService selects this provider by fallback rather than by
        /// prefix.
        /// </summary>
        public string Identifier => string.Empty;
    }
}
