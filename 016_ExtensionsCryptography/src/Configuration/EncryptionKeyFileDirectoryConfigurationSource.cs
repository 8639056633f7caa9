using System;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;

namespace Extensions.Cryptography.Configuration
{
    /// <summary>
    /// A directory of encryption key files, each file one key named after the file.
    /// </summary>
    public class EncryptionKeyFileDirectoryConfigurationSource : IConfigurationSource
    {
        /// <summary>
        /// The provider for the directory; null when an optional directory does not exist.
        /// </summary>
        public IFileProvider FileProvider { get; set; }

        public bool Optional { get; set; }

        /// <summary>
        /// Placed before the "Keys" segment of each produced configuration key.
        /// </summary>
        public string KeysPrefix { get; set; } = CryptographyOptions.DefaultPrefix;

        /// <summary>
        /// Files whose name it accepts are not read.
        /// </summary>
        public Func<string, bool> IgnoreCondition { get; set; }

        /// <inheritdoc />
        public IConfigurationProvider Build(IConfigurationBuilder builder) =>
            new EncryptionKeyFileDirectoryConfigurationProvider(this);
    }
}
