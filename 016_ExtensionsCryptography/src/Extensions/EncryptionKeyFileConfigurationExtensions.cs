/*
 * Registers key sources that read from a single file or from a stream. The path overloads build up
 * to the five-argument method, which validates its inputs and configures an
 * EncryptionKeyFileConfigurationSource. AddKeyStream adds a stream-based source instead.
 */
using System;
using System.IO;
using Extensions.Cryptography.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;

namespace Extensions.Cryptography.Extensions
{
    public static class EncryptionKeyFileConfigurationExtensions
    {
        public static IConfigurationBuilder AddEncryptionKeyFile(this IConfigurationBuilder builder, string path,
            string prefix = "Encryption") => builder.AddEncryptionKeyFile(null, path, false, false, prefix);

        public static IConfigurationBuilder AddEncryptionKeyFile(this IConfigurationBuilder builder, string path,
            bool optional, string prefix = "Encryption") => builder.AddEncryptionKeyFile(null, path, optional, false, prefix);

        public static IConfigurationBuilder AddEncryptionKeyFile(this IConfigurationBuilder builder, string path,
            bool optional, bool reloadOnChange, string prefix = "Encryption") => builder.AddEncryptionKeyFile(null, path, optional, reloadOnChange, prefix);

        public static IConfigurationBuilder AddEncryptionKeyFile(this IConfigurationBuilder builder, IFileProvider provider, string path, bool optional, bool reloadOnChange, string prefix)
        {
            // A null builder raises ArgumentException rather than ArgumentNullException.
            if (builder == null)
                throw new ArgumentException("builder");
            // Only null or empty paths are rejected here; a whitespace-only path passes, unlike in
            // AddEncryptionKeys.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("Directory path must be a non-empty string.", nameof(path));

            return builder.AddEncryptionKeyFile(s =>
            {
                s.FileProvider = provider;
                s.Path = path;
                s.Optional = optional;
                s.KeysPrefix = prefix;
                s.ReloadOnChange = reloadOnChange;
                // Runs after every property is assigned, so it resolves against the final provider
                // and path.
                s.ResolveFileProvider();
            });
        }

        public static IConfigurationBuilder AddEncryptionKeyFile(this IConfigurationBuilder builder, Action<EncryptionKeyFileConfigurationSource> configureSource)
        {
            return builder.Add(configureSource);
        }

        public static IConfigurationBuilder AddKeyStream(this IConfigurationBuilder builder, Stream stream)
        {
            if (builder == null)
                throw new ArgumentException("builder");

            // The stream is not checked; it is stored on the source as given.
            return builder.Add<EncryptionKeyStreamConfigurationSource>(s => { s.Stream = stream; });
        }
    }
}
