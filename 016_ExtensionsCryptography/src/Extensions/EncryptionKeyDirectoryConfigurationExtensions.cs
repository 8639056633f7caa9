/*
 * Registers an EncryptionKeyFileDirectoryConfigurationSource that loads keys from a directory,
 * using the given file provider or a physical one rooted at that directory. The convenience
 * overloads supply no provider and a required source.
 */
using System;
using System.IO;
using Extensions.Cryptography.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;

namespace Extensions.Cryptography.Extensions
{
    public static class EncryptionKeyDirectoryConfigurationExtensions
    {
        public static IConfigurationBuilder AddEncryptionKeyDirectory(this IConfigurationBuilder builder, string directoryPath,
            string prefix = "Encryption") => builder.AddEncryptionKeyDirectory(null, directoryPath, false, prefix);

        public static IConfigurationBuilder AddEncryptionKeyDirectory(this IConfigurationBuilder builder, string directoryPath,
            bool optional, string prefix = "Encryption") => builder.AddEncryptionKeyDirectory(null, directoryPath, optional, prefix);

        public static IConfigurationBuilder AddEncryptionKeyDirectory(this IConfigurationBuilder builder, IFileProvider provider, string directoryPath, bool optional, string prefix)
        {
            return builder.AddEncryptionKeyDirectory(source =>
            {
                // A required source always gets a provider, so a missing directory makes the
                // PhysicalFileProvider constructor throw during registration. An optional source
                // whose directory is absent gets no provider at all, not even one supplied by the
                // caller.
                if (!optional || Directory.Exists(directoryPath))
                    source.FileProvider = provider ?? new PhysicalFileProvider(directoryPath);

                source.Optional = optional;
                source.KeysPrefix = prefix;
            });
        }

        public static IConfigurationBuilder AddEncryptionKeyDirectory(this IConfigurationBuilder builder, Action<EncryptionKeyFileDirectoryConfigurationSource> configureSource)
        {
            // The generic Add creates the source, applies the action to it and appends it to the
            // builder's sources.
            return builder.Add(configureSource);
        }
    }
}
