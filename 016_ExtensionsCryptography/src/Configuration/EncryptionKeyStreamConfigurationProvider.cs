/*
 * Turns a stream's full text into a single configuration entry. Read and ReadSingle are shared
 * with the file and directory providers. NormalizeKey builds the key and TrimNewLine drops one
 * trailing newline.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Extensions.Configuration;

namespace Extensions.Cryptography.Configuration
{
    public class EncryptionKeyStreamConfigurationProvider : StreamConfigurationProvider
    {
        public EncryptionKeyStreamConfigurationProvider(StreamConfigurationSource source) : base(source) { }

        /// <summary>
        /// Loads the cryptographic key from the stream.
        /// </summary>
        public override void Load(Stream stream) => Data = Read(stream);

        /// <summary>
        /// With the default arguments the key is "Keys:" with an empty name. The indexer overwrites
        /// rather than throwing on a repeated key.
        /// </summary>
        internal static IDictionary<string, string> Read(Stream stream, string? keyPrefix = "",
            string? keyName = "")
        {
            Dictionary<string, string> data = new(StringComparer.OrdinalIgnoreCase);
            (string key, string value) = ReadSingle(stream, keyPrefix, keyName);
            data[key] = TrimNewLine(value);

            return data;
        }

        /// <summary>
        /// Disposing the reader also closes the stream the caller passed in.
        /// </summary>
        internal static (string key, string value) ReadSingle(Stream stream, string? keyPrefix = "",
            string? keyName = "")
        {
            using StreamReader reader = new(stream);
            string value = reader.ReadToEnd();

            return (NormalizeKey(keyPrefix, keyName), TrimNewLine(value));
        }

        /// <summary>
        /// A blank or whitespace prefix is dropped: (null, "main") gives "Keys:main", and ("App",
        /// "main") gives "App:Keys:main".
        /// </summary>
        private static string NormalizeKey(string? keyPrefix, string? key) =>
            (string.IsNullOrWhiteSpace(keyPrefix) ? string.Empty : keyPrefix + ConfigurationPath.KeyDelimiter) +
            "Keys" +
            ConfigurationPath.KeyDelimiter +
            key;

        /// <summary>
        /// Removes only the platform's Environment.NewLine, so on Windows a lone trailing line feed
        /// stays.
        /// </summary>
        private static string TrimNewLine(string value)
        {
            if (value.EndsWith(Environment.NewLine))
            {
                return value.Substring(0, value.Length - Environment.NewLine.Length);
            }

            return value;
        }
    }
}
