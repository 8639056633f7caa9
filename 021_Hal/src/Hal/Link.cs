using System;
using System.Text.RegularExpressions;

namespace Hal
{
    /// <summary>
    ///     Represents a link.
    /// </summary>
    public class Link
    {
        /// <summary>
        /// Leaves Relation null. It is internal so outside code must always go through a
        /// constructor that checks the relation.
        /// </summary>
        internal Link()
        {
        }

        /// <summary>
        ///     Initialises a new instance of the <see cref="Link" /> class.
        /// </summary>
        /// <param name="relation">The relation.</param>
        public Link(string relation)
            : this(null, relation)
        {
        }

        /// <summary>
        ///     Initialises a new instance of the <see cref="Link" /> class.
        /// </summary>
        /// <param name="href">The href.</param>
        /// <param name="relation">The relation.</param>
        /// <exception cref="ArgumentNullException">relation</exception>
        public Link(string href, string relation)
        {
            // An empty relation is rejected as well as null, because links are grouped by relation
            // and the relation becomes a property name in the output.
            if (string.IsNullOrEmpty(relation))
            {
                throw new ArgumentNullException(nameof(relation));
            }

            Href = href;
            Relation = relation;
        }

        /// <summary>
        ///     The target URI.
        /// </summary>
        public string Href { get; set; }

        /// <summary>
        ///     The relation.
        /// </summary>
        public string Relation { get; set; }

        /// <summary>
        ///     Indicates whether the <see cref="Href" /> is templated.
        ///     <see cref="Templated" /> is not serialized if it is <c>false</c>.
        /// </summary>
        public bool Templated => !string.IsNullOrWhiteSpace(Href) && IsTemplated.IsMatch(Href);

        /// <summary>
        ///     Indicates the resource being linked to is deprecated or no longer maintained.
        /// </summary>
        public string Deprecation { get; set; }

        /// <summary>
        ///     The media type of resource or representation being linked to.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        ///     Used to distinguish between relation values.  For example, if a link has an relation of "child",
        ///     names could be used to indicate if this was a male or female child.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     An descriptive title of the resource being linked to.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        ///     The language of the resource being linked to.
        /// </summary>
        public string HrefLang { get; set; }

        /// <summary>
        ///     A URI pointing to documentation of the relation.
        /// </summary>
        public string Profile { get; set; }

        /// <summary>
        ///     Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare against.</param>
        /// <returns>True if the objects are equal; otherwise false.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The runtime types must match exactly, so an instance of a Link subclass never equals
            // a plain Link with the same values.
            return obj.GetType() == GetType() && Equals((Link)obj);
        }

        /// <summary>
        ///     Compares an object to this instance for equality.
        /// </summary>
        /// <param name="other">The object to compare against.</param>
        /// <returns>True if the objects are equal; otherwise false.</returns>
        protected bool Equals(Link other)
        {
            // Relation compares case-insensitively and every other field ordinally. Templated is
            // not compared because it derives from Href. GetHashCode must hash Relation the same
            // way, or equal links would get different hashes.
            return string.Equals(Href, other.Href)
                   && string.Equals(Relation, other.Relation, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(Deprecation, other.Deprecation)
                   && string.Equals(Type, other.Type)
                   && string.Equals(Name, other.Name)
                   && string.Equals(Title, other.Title)
                   && string.Equals(HrefLang, other.HrefLang)
                   && string.Equals(Profile, other.Profile);
        }

        /// <summary>
        ///     Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // Lets the multiply-and-xor wrap on overflow instead of throwing when checked
            // arithmetic is on.
            unchecked
            {
                // All fields are mutable and all feed the hash. A link stored in a set or used as
                // a dictionary key must not be changed while stored.
                int hashCode = Href?.GetHashCode() ?? 0;
                // The case-insensitive hash keeps "Self" and "self" equal here, matching Equals.
                hashCode = (hashCode * 397) ^ (Relation != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Relation) : 0);
                hashCode = (hashCode * 397) ^ (Deprecation?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (Type?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (Name?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (Title?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (HrefLang?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (Profile?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        /// <summary>
        ///     We use a regex to detect if a string is templated.
        /// </summary>
        protected static readonly Regex IsTemplated = new Regex("{.+}", RegexOptions.Compiled);
    }
}
