/*
 * Razor tag helper for any element carrying a hide-if-null attribute. When the bound value is
 * null, the element and its content are suppressed; otherwise the element renders unchanged.
 */
namespace AuthenticationServer.TagHelpers;

using Microsoft.AspNetCore.Razor.TagHelpers;

[HtmlTargetElement(Attributes = "hide-if-null")]
public class HideIfNullTagHelper : TagHelper
{
    [HtmlAttributeName("hide-if-null")]
    public object HideIfNull { get; set; }

    public override void Process(TagHelperContext context, TagHelperOutput output)
    {
        if (output is null)
        {
            throw new ArgumentNullException(nameof(output));
        }

        if (HideIfNull is null)
        {
            output.SuppressOutput();
        }
    }
}
