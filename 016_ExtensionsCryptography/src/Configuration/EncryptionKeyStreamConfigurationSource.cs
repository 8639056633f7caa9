/*
 * Configuration source whose Build returns the stream provider, which loads this source's stream
 * as one key entry.
 */
using Microsoft.Extensions.Configuration;

namespace Extensions.Cryptography.Configuration
{
    public class EncryptionKeyStreamConfigurationSource : StreamConfigurationSource
    {
        /// <inheritdoc />
        public override IConfigurationProvider Build(IConfigurationBuilder builder) =>
            new EncryptionKeyStreamConfigurationProvider(this);
    }
}
