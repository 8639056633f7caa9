/*
 * Marks a class or property whose bound values are decrypted after configuration, and names the
 * key options to use. The parameterless form uses the default options name.
 */
using System;

using Microsoft.Extensions.Options;

namespace Extensions.Cryptography.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class SecuredAttribute : Attribute
    {
        public string KeyName { get; }

        public SecuredAttribute() : this(Options.DefaultName) { }

        public SecuredAttribute(string keyName) => KeyName = keyName;
    }
}
