namespace SelraNix.Configuration
{
    using System.Web.UI;

    /// <summary>
    /// The site's radio button: web.config maps asp:RadioButton to it (tagMapping). Under Mono a radio button validates
    /// its group's post even when no button of the group is ticked (nothing posted), which fails as no value was
    /// registered for it; .NET validates a posted value only. So each button also registers its group without a value.
    /// </summary>
    public class ValidatedRadioButton : System.Web.UI.WebControls.RadioButton
    {
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (Page != null)
                Page.ClientScript.RegisterForEventValidation(GroupName.Length == 0 ? UniqueID : UniqueID.Substring(0, UniqueID.LastIndexOf(IdSeparator) + 1) + GroupName);
        }
    }
}
