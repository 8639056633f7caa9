/*
 * Configuration source for a single key file. Build fills in the builder's defaults, such as the
 * file provider, and then returns a provider that reads the file under KeysPrefix.
 */
using Microsoft.Extensions.Configuration;

namespace Extensions.Cryptography.Configuration
{
    public class EncryptionKeyFileConfigurationSource : FileConfigurationSource
    {
        public string KeysPrefix { get; set; } = CryptographyOptions.DefaultPrefix;

        /// <inheritdoc />
        public override IConfigurationProvider Build(IConfigurationBuilder builder)
        {
            EnsureDefaults(builder);

            return new EncryptionKeyFileProvider(this);
        }
    }
}
