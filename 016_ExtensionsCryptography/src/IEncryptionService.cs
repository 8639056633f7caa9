/*
 * Contract for encrypting and decrypting strings, synchronously or asynchronously. Decryption can
 * take several candidate keys, while encryption takes one key or none, in which case the
 * implementation chooses the key.
 */
using System.Threading.Tasks;

namespace Extensions.Cryptography
{
    public interface IEncryptionService
    {
        Task<string> DecryptAsync(string cipherText,
                                  params string[] keys);

        Task<string> DecryptAsync(string cipherText);
        string Decrypt(string cipherText, params string[] keys);
        string Decrypt(string cipherText);

        Task<string> EncryptAsync(string text, string key);
        Task<string> EncryptAsync(string text);
        string Encrypt(string text, string key);
        string Encrypt(string text);
    }
}
