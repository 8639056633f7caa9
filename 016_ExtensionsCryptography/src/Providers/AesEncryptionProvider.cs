/*
 * Encrypts and decrypts strings with AES using hex-encoded keys. Its text format is the
 * identifier, an opening parenthesis, lowercase hex of a random 16-byte IV followed by the cipher
 * bytes, and a closing parenthesis. The public string methods check their arguments, decode the
 * hex key and delegate to protected byte-level methods, whose async and sync versions mirror each
 * other. Decryption reads the IV back from the first block of the decoded bytes, so it reverses
 * encryption done with the same key.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Extensions.Cryptography.Providers
{
    public class AesEncryptionProvider : IEncryptionProvider
    {
        /// <summary>
        /// AES block length in bytes, used as the IV length. HexDecode also passes it to
        /// Convert.ToByte as the number base 16.
        /// </summary>
        public const int BlockSize = 16;

        public Task<string> DecryptAsync(string cipherText, string key)
        {
            if(string.IsNullOrEmpty(cipherText)) throw new ArgumentNullException(nameof(cipherText));
            if(string.IsNullOrEmpty(key)) throw new ArgumentNullException(nameof(key));

            //  Don't decrypt if the prefix isn't there
            if (!cipherText.ToLower().StartsWith(Identifier)) return Task.FromResult(cipherText);

            // Strips the identifier and both parentheses: for "enc(0a1b)", the range 4..^1 leaves
            // "0a1b". The case-insensitive check above also accepts "ENC(", and the final
            // character is dropped without being checked.
            cipherText = cipherText[(Identifier.Length + 1)..^1];
            // The key is hex too: 64 hex characters decode to 32 bytes, an AES-256 key. A length
            // AES does not accept makes the Key setter throw.
            return DecryptAsync(HexDecode(cipherText), HexDecode(key));
        }

        public string Decrypt(string cipherText, string key)
        {
            if(string.IsNullOrEmpty(cipherText)) throw new ArgumentNullException(nameof(cipherText));
            if(string.IsNullOrEmpty(key)) throw new ArgumentNullException(nameof(key));

            //  Don't decrypt if the prefix isn't there
            if (!cipherText.ToLower().StartsWith(Identifier)) return cipherText;

            cipherText = cipherText[(Identifier.Length + 1)..^1];
            return Decrypt(HexDecode(cipherText), HexDecode(key));
        }

        protected async Task<string> DecryptAsync(byte[] cipherText, byte[] key)
        {
            if(cipherText == null || cipherText.Length == 0) throw new ArgumentNullException(nameof(cipherText));
            if(key == null || key.Length == 0) throw new ArgumentNullException(nameof(key));

            using var aes = Aes.Create();
            aes.Key = key;
            // The first 16 bytes are the IV written by Encrypt, and the rest is the cipher text.
            // The mode is left at the Aes default, CBC.
            aes.IV = cipherText.Take(BlockSize).ToArray();
            aes.Padding = PaddingMode.PKCS7;

            using var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
            await using var memoryStream = new MemoryStream(cipherText.Skip(BlockSize).ToArray());
            await using var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            using var reader = new StreamReader(cryptoStream);

            // A wrong key usually surfaces here as a CryptographicException when the PKCS7 padding
            // is removed.
            return await reader.ReadToEndAsync();

        }

        protected string Decrypt(byte[] cipherText, byte[] key)
        {
            if(cipherText == null || cipherText.Length == 0) throw new ArgumentNullException(nameof(cipherText));
            if(key == null || key.Length == 0) throw new ArgumentNullException(nameof(key));

            using var aes = Aes.Create();
            aes.Key = key;
            aes.IV = cipherText.Take(BlockSize).ToArray();
            aes.Padding = PaddingMode.PKCS7;

            using var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
            using var memoryStream = new MemoryStream(cipherText.Skip(BlockSize).ToArray());
            using var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            using var reader = new StreamReader(cryptoStream);

            // A wrong key usually throws here during padding removal, which
            // EncryptionService.Decrypt catches before trying its next key.
            return reader.ReadToEnd();

        }

        public async Task<string> EncryptAsync(string text, string key)
        {
            if(string.IsNullOrEmpty(text)) throw new ArgumentNullException(nameof(text));
            if(string.IsNullOrEmpty(key)) throw new ArgumentNullException(nameof(key));

            // Hex-decodes the key, encrypts, then wraps the hex result in the identifier and
            // parentheses.
            return Wrap(await EncryptAsync(text, HexDecode(key)));
        }

        public string Encrypt(string text, string key)
        {
            if(string.IsNullOrEmpty(text)) throw new ArgumentNullException(nameof(text));
            if(string.IsNullOrEmpty(key)) throw new ArgumentNullException(nameof(key));

            return Wrap(Encrypt(text, HexDecode(key)));
        }

        /// <summary>
        /// The inverse of the decryption: a random IV, then the AES payload with PKCS7 padding.
        /// </summary>
        protected async Task<string> EncryptAsync(string text, byte[] key)
        {
            using var aes = CreateAes(key);
            using var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            await using var memoryStream = new MemoryStream();
            // The IV is written in the clear before the CryptoStream is attached, so it becomes
            // the first block that decryption reads back.
            await memoryStream.WriteAsync(aes.IV);
            // Disposing the writer and the crypto stream at the end of this block flushes the
            // final padded block before the array is read. Closing also closes the memory stream,
            // but ToArray still works on a closed MemoryStream.
            await using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
            await using (var writer = new StreamWriter(cryptoStream))
            {
                await writer.WriteAsync(text);
            }

            // Example: 5 ASCII characters pad to one 16-byte block. Adding the 16-byte IV gives 32
            // bytes, which is 64 hex characters and a 69-character wrapped string.
            return Convert.ToHexString(memoryStream.ToArray()).ToLower();
        }

        /// <summary>
        /// Synchronous twin of EncryptAsync that produces the same byte layout.
        /// </summary>
        protected string Encrypt(string text, byte[] key)
        {
            using var aes = CreateAes(key);
            using var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            using var memoryStream = new MemoryStream();
            memoryStream.Write(aes.IV);
            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
            using (var writer = new StreamWriter(cryptoStream))
            {
                writer.Write(text);
            }

            return Convert.ToHexString(memoryStream.ToArray()).ToLower();
        }

        private static Aes CreateAes(byte[] key)
        {
            if(key == null || key.Length == 0) throw new ArgumentNullException(nameof(key));

            var aes = Aes.Create();
            aes.Key = key;
            // A fresh random IV on each call means the same text and key give a different cipher
            // text every time.
            aes.GenerateIV();
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }

        private string Wrap(string hex) => $"{Identifier}({hex})";

        /// <summary>
        /// Reads two characters per byte, in either letter case. Non-hex characters throw
        /// FormatException, and an odd-length string throws when the last Substring runs past the
        /// end.
        /// </summary>
        private static byte[] HexDecode(string hex)
        {
            var data = new byte[hex.Length / 2];

            for (var i = 0; i < hex.Length; i += 2)
            {
                data[i / 2] = Convert.ToByte(hex.Substring(i, 2), AesEncryptionProvider.BlockSize);
            }

            return data;
        }

        /// <summary>
        /// Lowercase prefix that EncryptionService matches on and that Decrypt compares against the
        /// lowercased text.
        /// </summary>
        public string Identifier => "enc";
    }
}
