/*
 * Lets a secured options type decrypt its own values through a supplied delegate.
 */
namespace Extensions.Cryptography
{
    public interface ICustomSecured
    {
        void Unprotect(Decrypt decryptionFunction);

        public delegate string Decrypt(object protectedValue);
    }
}
