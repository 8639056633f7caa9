/*
 * Checks that a string option marked Secured is decrypted when bound through ConfigureSecure,
 * using a key read from a hex key file whose path is in configuration. Build wires configuration
 * and services the same way each time and takes the key path and the raw password value, so a test
 * can encrypt with one provider and then build a second whose configuration holds the cipher. The
 * random Key is shared by both tests and written to a new temporary file in each.
 */
using System.Security.Cryptography;
using Extensions.Cryptography;
using Extensions.Cryptography.Attributes;
using Extensions.Cryptography.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace Foundation.Tests;

public class CryptographyTests
{
    public class ServiceOptions
    {
        /// <summary>
        /// Names the same key that Build registers with AddKey.
        /// </summary>
        [Secured("pass.key")]
        public string Password { get; set; }

        public string User { get; set; }
    }

    /// <summary>
    /// Hex text of 32 random bytes, which is an AES-256 key length.
    /// </summary>
    private static readonly string Key = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

    /// <summary>
    /// Wires the options as the programs do: key file through "Encryption:KeyPath", the key named
    /// "pass.key", and the options bound with ConfigureSecure.
    /// </summary>
    private static ServiceProvider Build(string keyPath, string password)
    {
        var builder = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Encryption:KeyPath"] = keyPath,
            ["Service:User"] = "admin",
            ["Service:Password"] = password,
        });
        var configuration = builder.AddPasswordEncryptionKeys("Encryption").Build();

        var services = new ServiceCollection();
        services.AddLogging();
        services.AddCryptography()
            .WithOptions(configuration.GetSection("Encryption"))
            .AddKey("pass.key", configuration.GetSection("Encryption"));
        services.ConfigureSecure<ServiceOptions>(configuration.GetSection("Service"));
        return services.BuildServiceProvider();
    }

    private static string WriteKeyFile()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".key");
        File.WriteAllText(path, Key);
        return path;
    }

    [Fact]
    public void SecuredOptionIsDecryptedWithTheKeyFile()
    {
        var keyPath = WriteKeyFile();
        // This first provider only supplies the encryption service; its password value is not read
        // in this test.
        using var setup = Build(keyPath, "unused");
        using var scope = setup.CreateScope();
        var encryption = scope.ServiceProvider.GetRequiredService<IEncryptionService>();

        // Encrypted text carries an enc( prefix, and the next test shows that text without it is
        // bound as plain.
        var cipher = encryption.Encrypt("s3cret", Key);
        Assert.StartsWith("enc(", cipher);
        Assert.Equal("s3cret", encryption.Decrypt(cipher, Key));

        using var provider = Build(keyPath, cipher);
        var options = provider.GetRequiredService<IOptions<ServiceOptions>>().Value;

        Assert.Equal("s3cret", options.Password);
        Assert.Equal("admin", options.User);
    }

    [Fact]
    public async Task WrongOrMissingKeysFail()
    {
        var keyPath = WriteKeyFile();
        using var provider = Build(keyPath, "plain");
        using var scope = provider.CreateScope();
        var encryption = scope.ServiceProvider.GetRequiredService<IEncryptionService>();
        // The EncryptAsync output is decrypted with the synchronous Decrypt below, so both share
        // one format.
        var cipher = await encryption.EncryptAsync("s3cret", Key);

        // A key that does not fit AES is tried and refused.
        Assert.Throws<InvalidOperationException>(() => encryption.Decrypt(cipher, "0011223344556677"));
        // A blank key throws MissingKeyException, unlike the short key above, which is tried and
        // refused with InvalidOperationException.
        Assert.Throws<MissingKeyException>(() => encryption.Decrypt(cipher, " "));
        // Text without the prefix passes unencrypted.
        Assert.Equal("plain", provider.GetRequiredService<IOptions<ServiceOptions>>().Value.Password);

        // The key file is optional; without it, secured values cannot be read.
        using var noKey = Build(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".key"), cipher);
        // The path names a file that was never written; building succeeds, and the failure
        // surfaces only when the options value is first read.
        Assert.Throws<MissingKeyException>(() => noKey.GetRequiredService<IOptions<ServiceOptions>>().Value);
    }
}
