/*
 * A form that writes its own attributes instead of calling the base, so the base form's computed
 * action is not emitted.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace LANDETRO.Common.Web.FEViews
{
    public class ActionForm : HtmlForm
    { 
        protected override void RenderAttributes(HtmlTextWriter writer)       
        {
            writer.WriteAttribute("name", this.Name);
            // Removing name after writing it keeps Attributes.Render from writing it a second
            // time.
            this.Attributes.Remove("name");
            writer.WriteAttribute("method", this.Method);
            this.Attributes.Remove("method");
            Attributes.Render(writer);
            Attributes.Remove("action");
            if (ID != null)
                writer.WriteAttribute("id", ClientID);
        }

    }
}
