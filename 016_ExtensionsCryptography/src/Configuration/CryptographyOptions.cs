namespace Extensions.Cryptography.Configuration
{
    public class CryptographyOptions
    {
        /// <summary>
        /// Default name of cryptography options.
        /// </summary>
        public const string DefaultName = "";

        /// <summary>
        /// Default prefix of cryptography options configuration section.
        /// </summary>
        public const string DefaultPrefix = "";
        public bool ShowSensitiveData { get; set; }
        /// <summary>
        /// Fixed mask of asterisks that stands in for a sensitive value.
        /// </summary>
        public const string SensitiveData = "********";
    }
}
