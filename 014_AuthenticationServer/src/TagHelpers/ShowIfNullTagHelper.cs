/*
 * Opposite of hide-if-null: an element with show-if-null renders only when the bound value is
 * null. Any non-null value suppresses the tag together with its content.
 */
namespace AuthenticationServer.TagHelpers;

using Microsoft.AspNetCore.Razor.TagHelpers;

[HtmlTargetElement(Attributes = "show-if-null")]
public class ShowIfNullTagHelper : TagHelper
{
    [HtmlAttributeName("show-if-null")]
    public object ShowIfNull { get; set; }

    public override void Process(TagHelperContext context, TagHelperOutput output)
    {
        if (output is null)
        {
            throw new ArgumentNullException(nameof(output));
        }

        if (ShowIfNull is not null)
        {
            output.SuppressOutput();
        }
    }
}
