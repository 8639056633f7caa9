/*
 * Contract for one algorithm that encrypts and decrypts with a single key per call and exposes an
 * Identifier string.
 */
using System.Threading.Tasks;

namespace Extensions.Cryptography.Providers
{
    public interface IEncryptionProvider
    {
        Task<string> EncryptAsync(string text, string key);
        string Encrypt(string text, string key);

        Task<string> DecryptAsync(string cipherText, string key);
        string Decrypt(string cipherText, string key);

        string Identifier { get; }
    }
}
