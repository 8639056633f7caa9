/*
 * Options read by SanitizeAttribute; sanitizing is on by default.
 */
namespace Core.Configuration;

public class SanitizeOptions
{
    public bool Sanitize { get; set; } = true;

    /// <summary>
    /// Whole-word keyword list: "select" in "a select b" matches, while "selected" does not.
    /// </summary>
    public ICollection<string> RegexMask { get; set; } = [
        @"(?<![a-zA-Z0-9])(script|javascript|iframe|embed|frame|frameset|object|img|applet|body|html|style|layer|link|ilayer|meta|bgsound|XmlOutputMethod|alert|put|select|insert|update|delete)(?![a-zA-Z0-9])"
    ];

}
