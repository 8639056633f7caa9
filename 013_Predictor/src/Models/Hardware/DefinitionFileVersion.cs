/*
 * Holds an immutable version stamp, ordered first by version number and then by creation time.
 * Equality, the comparison operators and the hash all follow that ordering, so two instances with
 * the same number and time are equal and hash alike. For example, (3, earlier) sorts before (3,
 * later), and both sort after any version 2.
 */
using System;

namespace Predictor.Models.Hardware
{
    public class DefinitionFileVersion : IComparable<DefinitionFileVersion>
    {
        public DefinitionFileVersion(int versionNumber, DateTime created)
        {
            this.VersionNumber = versionNumber;
            this.Created = created;
        }

        /// <summary>
        /// Two versions are equal exactly when CompareTo finds the same number and creation time.
        /// </summary>
        protected bool Equals(DefinitionFileVersion other)
        {
            return this.CompareTo(other) == 0;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The runtime types must match exactly, so a derived instance never equals a base one,
            // even with identical fields.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((DefinitionFileVersion)obj);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiplication wrap instead of throwing in a checked context. For
            // example, version 2 contributes 794 before the XOR with the timestamp's hash.
            unchecked
            {
                return (this.VersionNumber * 397) ^ this.Created.GetHashCode();
            }
        }

        public int VersionNumber { get; }

        public DateTime Created { get; }

        public int CompareTo(DefinitionFileVersion other)
        {
            if (ReferenceEquals(this, other)) return 0;
            // Any instance sorts after null.
            if (ReferenceEquals(null, other)) return 1;
            var versionNumberComparison = this.VersionNumber.CompareTo(other.VersionNumber);
            if (versionNumberComparison != 0) return versionNumberComparison;
            return this.Created.CompareTo(other.Created);
        }

        public static bool operator <(DefinitionFileVersion left, DefinitionFileVersion right) =>
            left.CompareTo(right) < 0;

        public static bool operator >(DefinitionFileVersion left, DefinitionFileVersion right) =>
            left.CompareTo(right) > 0;

        public static bool operator <=(DefinitionFileVersion left, DefinitionFileVersion right) =>
            left.CompareTo(right) <= 0;

        public static bool operator >=(DefinitionFileVersion left, DefinitionFileVersion right) =>
            left.CompareTo(right) >= 0;

        /// <summary>
        /// A null left side is handled explicitly: two nulls are equal, and a null and an instance
        /// are not.
        /// </summary>
        public static bool operator ==(DefinitionFileVersion left, DefinitionFileVersion right)
        {
            if (left is null)
            {
                return right is null;
            }
            return left.Equals(right);
        }

        public static bool operator !=(DefinitionFileVersion left, DefinitionFileVersion right) => !(left == right);
    }
}
