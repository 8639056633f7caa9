using System;

namespace Hal.Attributes
{
    /// <summary>
    /// An attribute used to denote whether a property/member should be rendered as embedded resources instead of simple JSON values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EmbeddedAttribute : Attribute
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public EmbeddedAttribute()
        { }

        /// <summary>
        /// Constructor that sets the <c>ignoreIfNull</c> flag.
        /// </summary>
        /// <param name="ignoreIfNull">Whether or not to ignore fields if they are null.</param>
        /// <remarks>This is useful if you want to annotate a field "in advance", i.e. having your classes always be HAL-compliant 
        /// even if the resource isn't returned sometimes (so the field is null).</remarks>
        public EmbeddedAttribute(bool ignoreIfNull)
        {
            // With the default constructor IgnoreIfNull stays false, so a null property is still
            // written under _embedded as null. Passing true drops the entry instead. The attribute
            // alone makes a property embedded whatever its type.
            IgnoreIfNull = ignoreIfNull;
        }

        /// <summary>
        /// Whether or not to ignore fields if they are null.
        /// </summary>
        public bool IgnoreIfNull { get; set; }
    }
}
