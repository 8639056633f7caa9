/*
 * Razor tag helper for any element with a hide-if attribute. A true value suppresses the element
 * and its content, and false leaves it as written.
 */
namespace AuthenticationServer.TagHelpers;

using Microsoft.AspNetCore.Razor.TagHelpers;

[HtmlTargetElement(Attributes = "hide-if")]
public class HideIfTagHelper : TagHelper
{
    [HtmlAttributeName("hide-if")]
    public bool HideIf { get; set; }

    public override void Process(TagHelperContext context, TagHelperOutput output)
    {
        if (output is null)
        {
            throw new ArgumentNullException(nameof(output));
        }

        if (HideIf)
        {
            output.SuppressOutput();
        }
    }
}
