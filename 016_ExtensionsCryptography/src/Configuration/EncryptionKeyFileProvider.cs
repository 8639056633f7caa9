/*
 * Reads a single key file as configuration. The base file provider opens the file and calls Load,
 * which stores one entry keyed by the source's KeysPrefix, "Keys" and the file name.
 */
using System.Collections.Generic;
using System.IO;

using Microsoft.Extensions.Configuration;

namespace Extensions.Cryptography.Configuration
{
    public class EncryptionKeyFileProvider : FileConfigurationProvider
    {
        /// <summary>
        /// Casts the base Source back to the key-file source so KeysPrefix can be read.
        /// </summary>
        protected EncryptionKeyFileConfigurationSource KeyFileSource =>
            (EncryptionKeyFileConfigurationSource)Source;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="source">The <see cref="EncryptionKeyFileConfigurationSource" />.</param>
        public EncryptionKeyFileProvider(EncryptionKeyFileConfigurationSource source) : base(source) { }

        /// <summary>
        /// Only the last path segment is used, so "keys/primary.key" gives the key name
        /// "primary.key".
        /// </summary>
        protected string FileName => Path.GetFileName(Source.Path);

        /// <inheritdoc />
        public override void Load(Stream stream) =>
            Data = ReadStream(stream, KeyFileSource.KeysPrefix, FileName);

        /// <summary>
        /// Delegates to the shared stream reader, which returns a one-entry dictionary.
        /// </summary>
        protected virtual IDictionary<string, string> ReadStream(Stream stream, string?
            keyPrefix, string fileName) =>
            EncryptionKeyStreamConfigurationProvider.Read(stream, KeyFileSource.KeysPrefix, FileName)!;
    }
}
