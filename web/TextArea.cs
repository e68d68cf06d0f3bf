using System.Web.UI;
using System.Web.UI.WebControls;

/// <summary>
/// The text box of the site's markup (web.config maps asp:TextBox to it): it renders with the writer's indent off, as
/// Mono writes the indent of the markup into the text of a multi-line box, which the browser then posts back as part
/// of its value, one indent more at every save.
/// </summary>
public class TextArea : TextBox
{
    protected override void Render(HtmlTextWriter writer)
    {
        int indent = writer.Indent;
        writer.Indent = 0;
        base.Render(writer);
        writer.Indent = indent;
    }
}
