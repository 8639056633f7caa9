/*
 * Encrypts and decrypts cookie values with AES-GCM under a hex-encoded key. The output is one
 * version byte, a 12-byte nonce, ciphertext as long as the UTF-8 plaintext and a 16-byte tag, all
 * Base64Url-encoded. Decrypt checks the length and version, slices those parts back out and wraps
 * decryption failures in CookieEncryptionException. The key must decode to 16, 24 or 32 bytes,
 * which is 32, 48 or 64 hex characters, or AesGcm throws.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using OAuthAgent.Services.Encryption.Extensions;

namespace OAuthAgent.Services.Encryption
{
    public class CookieEncryptor : ICookieEncryptor
    {
        private const int VersionSize = 1;
        private const byte CurrentVersion = 1;

        public string Encrypt(string encryptionKey, string value)
        {
            if (string.IsNullOrEmpty(encryptionKey))
            {
                throw new ArgumentNullException(nameof(encryptionKey));
            }

            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(nameof(value));
            }

            using var aesGcm = new AesGcm(encryptionKey.HexToByteArray(), AesGcm.TagByteSizes.MaxSize);
            
            var nonce = new byte[AesGcm.NonceByteSizes.MaxSize];
            // A fresh random nonce on every call means the same value encrypts differently each
            // time.
            RandomNumberGenerator.Fill(nonce);
        
            var tag = new byte[AesGcm.TagByteSizes.MaxSize];

            var source = Encoding.UTF8.GetBytes(value);
            var cipherText = new byte[source.Length];

            // The leading version byte lets Decrypt reject values written in any other layout.
            byte[] currentVersionBytes = [CurrentVersion];
            
            aesGcm.Encrypt(nonce, source, cipherText, tag);

            // This order must match the slicing in Decrypt; "hello" gives 1 + 12 + 5 + 16 = 34
            // bytes before encoding.
            var encrypted = new[] {currentVersionBytes, nonce, cipherText, tag}
                .SelectMany(x => x)
                .ToArray();

            var result = Base64UrlEncoder.Encode(encrypted);

            return result;
        }

        public string Decrypt(string encryptionKey, string value)
        {
            if (string.IsNullOrEmpty(encryptionKey))
            {
                throw new ArgumentNullException(nameof(encryptionKey));
            }

            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(nameof(value));
            }

            var encryptedBytes = Base64UrlEncoder.DecodeBytes(value);

            // 1 + 12 + 1 + 16 = 30 bytes.
            var minimumSize = VersionSize + AesGcm.NonceByteSizes.MaxSize + VersionSize + AesGcm.TagByteSizes.MaxSize; // at least 1 byte for the cipher text
            if (encryptedBytes.Length < minimumSize)
            {
                throw new CookieEncryptionException("The value has an invalid length.");
            }

            if (encryptedBytes[0] != CurrentVersion)
            {
                throw new CookieEncryptionException("The value has an invalid format.");
            }

            try
            {
                int offset = VersionSize;
                // The nonce is bytes 1 to 12 inclusive.
                var nonce = encryptedBytes[offset..(offset + AesGcm.NonceByteSizes.MaxSize)];
                offset += AesGcm.NonceByteSizes.MaxSize; 

                // The ciphertext is everything between the nonce and the last 16 bytes, which for
                // a 34-byte value is indexes 13 to 17.
                var cipherText = encryptedBytes[offset..^AesGcm.TagByteSizes.MaxSize];

                offset = encryptedBytes.Length - AesGcm.TagByteSizes.MaxSize;
                var tag = encryptedBytes[offset..];

                using var aesGcm = new AesGcm(encryptionKey.HexToByteArray(), AesGcm.TagByteSizes.MaxSize);
                var result = new byte[cipherText.Length];

                // A tag mismatch from a wrong key or altered bytes throws here and is wrapped
                // below.
                aesGcm.Decrypt(nonce, cipherText, tag, result);

                return Encoding.UTF8.GetString(result);
            }
            catch (Exception ex)
            {
                throw new CookieEncryptionException(ex);
            }
        }
    }
}
