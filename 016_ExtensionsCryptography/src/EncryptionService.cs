/*
 * Encrypts and decrypts strings through registered providers, each identified by a prefix that
 * marks its cipher text. Decryption picks the provider whose identifier starts the cipher text,
 * then tries the supplied keys in order. Failures are logged, and it throws only when no key
 * works. The overloads without keys read the default key, stored under the empty name in the key
 * options, and forward it to the keyed overloads. Text that matches no prefix goes to
 * NoEncryptionProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Extensions.Cryptography.Configuration;
using Extensions.Cryptography.Providers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Extensions.Cryptography
{
    public partial class EncryptionService : IEncryptionService
    {
        private readonly IOptionsSnapshot<CryptographyOptions> _optionsAccessor;
        private readonly IOptionsSnapshot<CryptographyKeyOptions> _keysAccessor;
        private readonly ILogger<EncryptionService> _logger;
        private readonly IDictionary<string, IEncryptionProvider> _providers;

        public EncryptionService(IEnumerable<IEncryptionProvider> providers, IOptionsSnapshot<CryptographyOptions> optionsAccessor, IOptionsSnapshot<CryptographyKeyOptions> keyOptionsAccessor, ILogger<EncryptionService> logger)
        {
            _optionsAccessor = optionsAccessor ?? throw new ArgumentNullException(nameof(optionsAccessor));
            _keysAccessor = keyOptionsAccessor ?? throw new ArgumentNullException(nameof(keyOptionsAccessor));
            _logger = logger ?? NullLogger<EncryptionService>.Instance;
            // ToDictionary throws if two providers share an identifier, so identifiers must be
            // unique and non-null.
            _providers = providers?.ToDictionary(x => x.Identifier, x => x) ?? throw new ArgumentNullException(nameof(providers));
        }

        public async Task<string> DecryptAsync(string cipherText, params string[] keys)
        {
            if (string.IsNullOrEmpty(cipherText)) throw new ArgumentNullException(nameof(cipherText));

            var (provider, providerKeys) = FindDecryptionProvider(cipherText, keys);

            // The first key that succeeds returns the result. A key that throws is logged at debug
            // level and the next one is tried. The key is masked unless ShowSensitiveData is set.
            foreach (var key in providerKeys)
            {
                try
                {
                    return await provider.DecryptAsync(cipherText, key);
                }
                catch (Exception e)
                {
                    _logger.LogDebug(e, "Key '{key}' failed.", _optionsAccessor.Value.ShowSensitiveData ? key : "********");
                }
            }

            // Reached only when every key has thrown. An empty or all-blank key list never gets
            // here for prefixed text, because FindDecryptionProvider throws MissingKeyException
            // first.
            throw new InvalidOperationException($"Unable to decrypt '{cipherText}' with provided keys.");
        }

        public Task<string> DecryptAsync(string cipherText)
        {
            var key = GetDefaultKey();

            return DecryptAsync(cipherText, key);
        }

        public string Decrypt(string cipherText, params string[] keys)
        {
            if (string.IsNullOrEmpty(cipherText)) throw new ArgumentNullException(nameof(cipherText));

            // The sync path mirrors DecryptAsync: same provider lookup, same key order, same
            // masking in the log.
            var (provider, providerKeys) = FindDecryptionProvider(cipherText, keys);

            foreach (var key in providerKeys)
            {
                try
                {
                    return provider.Decrypt(cipherText, key);
                }
                catch (Exception e)
                {
                    _logger.LogDebug(e, "Key '{key}' failed.", _optionsAccessor.Value.ShowSensitiveData ? key : "********");
                }
            }

            throw new InvalidOperationException($"Unable to decrypt '{cipherText}' with provided keys.");
        }

        public string Decrypt(string cipherText)
        {
            var key = GetDefaultKey();

            return Decrypt(cipherText, key);
        }

        public Task<string> EncryptAsync(string text)
        {
            var key = GetDefaultKey();

            return EncryptAsync(text, key);
        }

        public string Encrypt(string text)
        {
            var key = GetDefaultKey();

            return Encrypt(text, key);
        }

        /// <summary>
        /// Returns the first provider whose identifier prefixes the cipher text, in the
        /// dictionary's enumeration order. If one identifier is itself a prefix of another, that
        /// order decides which provider is used.
        /// </summary>
        protected virtual (IEncryptionProvider, string[]) FindDecryptionProvider(string cipherText, string[] keys)
        {
            foreach (var (prefix, provider) in _providers)
            {
                if (cipherText.StartsWith(prefix))
                {
                    // For example, a default key that is not configured arrives here as [null],
                    // which counts as all blank and throws.
                    if(keys == null || keys.All(string.IsNullOrWhiteSpace))
                        throw new MissingKeyException("Provided key is null or has not been configured.");

                    return (provider, keys);
                }
            }

            _logger.LogTrace("No encryption provider found for '{cipher}'.  Using default provider.", _optionsAccessor.Value.ShowSensitiveData ? cipherText : "********");

            //  Any text that doesn't have a matching prefix, will just be returned.
            keys = keys ?? new[] {string.Empty};

            // Ensures the decrypt loop runs at least once. For example, Decrypt("plain") with no
            // keys turns [] into [""], so NoEncryptionProvider receives ("plain", "").
            if(!keys.Any())
                keys = keys.Append(string.Empty).ToArray();

            return (NoEncryptionProvider.Instance,keys);
        }

        private string GetDefaultKey()
        {
            // A missing key is only logged, and null is returned. Callers fail later, either in
            // FindDecryptionProvider or in the provider itself.
            var isSuccess = _keysAccessor.Value.Keys.TryGetValue(string.Empty, out var key);

            if (!isSuccess || string.IsNullOrEmpty(key))
            {
                _logger.LogDebug("Default key has not been configured.");
            }

            return key;
        }
    }
}
