namespace Hal
{
    /// <summary>
    ///     Represents a collection of constant values.
    /// </summary>
    public class Constants
    {
        /// <summary>
        ///     The name of the links property/section.
        /// </summary>
        public const string HalLinksName = "_links";

        /// <summary>
        ///     The name of the embedded resources property/section.
        /// </summary>
        public const string HalEmbeddedResourcesName = "_embedded";

        /// <summary>
        ///     The name of the self property/section.
        /// </summary>
        public const string HalSelfLinkName = "self";

        /// <summary>
        ///     The name of the first page property/section.
        /// </summary>
        public const string HalFirstLinkName = "first";

        /// <summary>
        ///     The name of the previous/prev page property/section.
        /// </summary>
        public const string HalPreviousLinkName = "prev";

        /// <summary>
        ///     The name of the next page property/section.
        /// </summary>
        public const string HalNextLinkName = "next";

        /// <summary>
        ///     The name of the last page property/section.
        /// </summary>
        public const string HalLastLinkName = "last";
    }
}
