namespace SelraNix.Configuration
{
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// The site's text box: web.config maps asp:TextBox to it (tagMapping). Under Mono a multi-line box writes its text
    /// after a line break and the writer's indentation, so the browser's box starts with tabs that were never typed
    /// (text that the server put there, as an import does, or that a postback carried back). It renders unindented.
    /// </summary>
    public class MultiLineTextBox : TextBox
    {
        protected override void Render(HtmlTextWriter writer)
        {
            if (TextMode != TextBoxMode.MultiLine) { base.Render(writer); return; }
            int indent = writer.Indent;
            writer.Indent = 0;
            base.Render(writer);
            writer.Indent = indent;
        }
    }
}
