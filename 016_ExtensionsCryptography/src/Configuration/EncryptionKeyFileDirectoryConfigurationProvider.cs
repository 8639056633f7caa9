/*
 * Loads every file in a directory as one encryption key each. The whole text of each file that is
 * not ignored becomes a value under a key built from the source's KeysPrefix, "Keys" and the file
 * name. Load reads through the source's file provider, replaces Data with a case-insensitive
 * dictionary, and lets Optional decide what happens when the provider or directory is missing.
 * ToString names the directory and whether the source is required.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;

namespace Extensions.Cryptography.Configuration
{
    /// <summary>
    /// For files in directory-based configuration sources.
    /// </summary>
    public class EncryptionKeyFileDirectoryConfigurationProvider : ConfigurationProvider
    {
        /// <summary>
        /// The source settings for this provider.
        /// </summary>
        public EncryptionKeyFileDirectoryConfigurationSource Source { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="source">The <see cref="EncryptionKeyFileDirectoryConfigurationSource" />.</param>
        public EncryptionKeyFileDirectoryConfigurationProvider(EncryptionKeyFileDirectoryConfigurationSource source) =>
            Source = source ?? throw new ArgumentNullException(nameof(source));

        /// <summary>
        /// Strips one trailing Environment.NewLine. Text ending in two newlines becomes "abc" here
        /// because ReadSingle has already removed the first one.
        /// </summary>
        private static string TrimNewLine(string value)
        {
            if (value.EndsWith(Environment.NewLine))
            {
                return value.Substring(0, value.Length - Environment.NewLine.Length);
            }

            return value;
        }

        /// <summary>
        /// Loads the encryption key files as configuration key-value pairs.
        /// </summary>
        public override void Load()
        {
            // Keys are compared ignoring case, which matches how configuration keys are looked up.
            Dictionary<string, string> data = new(StringComparer.OrdinalIgnoreCase);

            if (Source.FileProvider == null)
            {
                // An optional source with no provider loads as empty instead of failing.
                if (Source.Optional)
                {
                    Data = data;

                    return;
                }

                throw new DirectoryNotFoundException("A non-null file provider for the directory is required when " +
                                                     "this source is not optional.");
            }

            IDirectoryContents dir = Source.FileProvider.GetDirectoryContents("/");

            // A missing root directory fails only when the source is required.
            if (!dir.Exists && !Source.Optional)
            {
                throw new DirectoryNotFoundException("The root directory for the FileProvider doesn't exist and " +
                                                     "is not optional.");
            }

            foreach (IFileInfo? file in dir)
            {
                if (!file.IsDirectory)
                {
                    using Stream stream = file.CreateReadStream();

                    // The ignore check runs on the bare file name. When no condition is set, every
                    // file is read.
                    if (Source.IgnoreCondition == null || !Source.IgnoreCondition(file.Name))
                    {
                        (string key, string value) = EncryptionKeyStreamConfigurationProvider.ReadSingle(stream,
                            Source.KeysPrefix,
                            file.Name);
                        // Add throws ArgumentException when two file names differ only by case,
                        // because the dictionary ignores case. With prefix "Crypto" and file
                        // "primary", the key is "Crypto:Keys:primary".
                        data.Add(key!, TrimNewLine(value));
                    }
                }
            }

            Data = data;
        }

        /// <summary>
        /// Uses the root's physical path when the provider exposes one, and "&lt;Unknown&gt;"
        /// otherwise.
        /// </summary>
        private string? GetDirectoryName() => Source.FileProvider?.GetFileInfo("/")?.PhysicalPath ?? "<Unknown>";

        /// <inheritdoc />
        public override string ToString() => GetType().Name + " for encryption key files in " +
                                             $@"'{GetDirectoryName()}' " +
                                             $"({(Source.Optional ? "Optional" : "Required")})";
    }
}
