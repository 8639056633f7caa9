/*
 * Exception for a definition file version mismatch that keeps both the current version and the
 * import version, so a caller that catches it can read both alongside the message.
 */
using Predictor.Models.Hardware;
using System;
using System.Xml.Serialization;

namespace Predictor.Services.Parsers
{
    public class InvalidVersionException
        : InvalidOperationException
    {
        public InvalidVersionException(string message, DefinitionFileVersion currentVersion, DefinitionFileVersion importVersion)
            : base(message)
        {
            CurrentVersion = currentVersion;
            ImportVersion = importVersion;
        }

        public DefinitionFileVersion CurrentVersion { get; }
        public DefinitionFileVersion ImportVersion { get; }
    }
}
