/*
 * Razor tag helper that renders an element carrying show-if only when the bound boolean is true. A
 * false value suppresses the tag and its content.
 */
namespace AuthenticationServer.TagHelpers;

using Microsoft.AspNetCore.Razor.TagHelpers;

[HtmlTargetElement(Attributes = "show-if")]
public class ShowIfTagHelper : TagHelper
{
    [HtmlAttributeName("show-if")]
    public bool ShowIf { get; set; }

    public override void Process(TagHelperContext context, TagHelperOutput output)
    {
        if (output is null)
        {
            throw new ArgumentNullException(nameof(output));
        }

        if (!ShowIf)
        {
            output.SuppressOutput();
        }
    }
}
