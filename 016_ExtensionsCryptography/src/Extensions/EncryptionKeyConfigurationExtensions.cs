/*
 * Adds encryption key sources to a configuration builder. It chooses a directory source or a
 * single-file source depending on whether the path names an existing directory. The short
 * overloads supply no file provider, a required source and no reload, and all of them lead into
 * the five-argument method. AddPasswordEncryptionKeys reads the key path from configuration
 * already added to the builder and falls back to a fixed path when none is set.
 */
using System;
using System.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;

namespace Extensions.Cryptography.Extensions
{
    public static class EncryptionKeyConfigurationExtensions
    {
        public static IConfigurationBuilder AddEncryptionKeys(this IConfigurationBuilder builder, string path,
            string prefix = "Encryption") => builder.AddEncryptionKeys(null, path, false, false, prefix);

        public static IConfigurationBuilder AddEncryptionKeys(this IConfigurationBuilder builder, string path,
            bool optional, string prefix = "Encryption") => builder.AddEncryptionKeys(null, path, optional, false, prefix);

        public static IConfigurationBuilder AddEncryptionKeys(this IConfigurationBuilder builder, string path,
            bool optional, bool reloadOnChange, string prefix = "Encryption") => builder.AddEncryptionKeys(null, path, optional, reloadOnChange, prefix);

        public static IConfigurationBuilder AddEncryptionKeys(this IConfigurationBuilder builder, IFileProvider provider, string path, bool optional, bool reloadOnChange, string prefix)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException(nameof(path));

            // The check uses the physical file system even when a file provider is supplied. In
            // the directory branch, reloadOnChange is not passed on.
            if (Directory.Exists(path))
                return builder.AddEncryptionKeyDirectory(provider, path, optional, prefix);

            return builder.AddEncryptionKeyFile(provider, path, optional, reloadOnChange, prefix);
        }

        public static IConfigurationBuilder AddPasswordEncryptionKeys(this IConfigurationBuilder builder,
            string sectionName = "Encryption")
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));

            // Build evaluates only the sources added so far, so a KeyPath supplied by a source
            // added later is not seen.
            var config = builder.Build();
            var keyFilePath = config.GetKeyFilePath(sectionName);

            // The resulting source is optional and reloads on change, and the section name doubles
            // as its key prefix.
            return builder.AddEncryptionKeys(!string.IsNullOrWhiteSpace(keyFilePath) ? keyFilePath : "/etc/vityl/keys/pass.key", true, true, sectionName);
        }
    }
}
