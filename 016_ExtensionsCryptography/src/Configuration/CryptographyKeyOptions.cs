/*
 * Key settings per options name: an optional key path, and a name-to-key map whose values serve as
 * decryption keys.
 */
using System.Collections.Generic;

namespace Extensions.Cryptography.Configuration
{
    public class CryptographyKeyOptions
    {
        public string? KeyPath { get; set; }

        public IDictionary<string, string> Keys { get; internal set; } = new Dictionary<string, string>();
    }
}
