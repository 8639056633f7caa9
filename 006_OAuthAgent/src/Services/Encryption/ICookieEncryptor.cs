/*
 * Contract for encrypting and decrypting cookie values with a caller-supplied key.
 */
namespace OAuthAgent.Services.Encryption
{
    public interface ICookieEncryptor
    {
        string Encrypt(string encryptionKey, string value);
        string Decrypt(string encryptionKey, string value);
    }
}
