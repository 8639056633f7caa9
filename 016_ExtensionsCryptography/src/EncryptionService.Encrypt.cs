/*
 * Encrypts text with the provider FindEncryptionProvider picks, in async and synchronous forms
 * that check their input the same way.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Extensions.Cryptography.Providers;

namespace Extensions.Cryptography
{
    public partial class EncryptionService
    {
        public Task<string> EncryptAsync(string text, string key)
        {
            // Empty text is also rejected, and it is reported as ArgumentNullException.
            if (string.IsNullOrEmpty(text)) throw new ArgumentNullException(nameof(text));

            return FindEncryptionProvider(key).EncryptAsync(text, key);
        }

        public string Encrypt(string text, string key)
        {
            if (string.IsNullOrEmpty(text)) throw new ArgumentNullException(nameof(text));

            return FindEncryptionProvider(key).Encrypt(text, key);
        }

        /// <summary>
        /// Text is encrypted with the first registered provider; a missing key fails as it does
        /// on decryption.
        /// </summary>
        protected virtual IEncryptionProvider FindEncryptionProvider(string key)
        {
            // When no provider is registered, it falls back to NoEncryptionProvider.
            var provider = _providers.Values.FirstOrDefault() ?? NoEncryptionProvider.Instance;

            // A provider with an empty Identifier skips the key check. Any other provider requires
            // a non-blank key, so a null or whitespace key throws MissingKeyException.
            if (provider.Identifier.Length > 0 && string.IsNullOrWhiteSpace(key))
                throw new MissingKeyException("Provided key is null or has not been configured.");

            return provider;
        }
    }
}
