/*
 * Password text box that writes its text into the rendered value attribute, which a plain password
 * TextBox leaves out, so the field comes back filled after postbacks.
 */
using System;
using System.Web.UI.WebControls;

namespace SelraNix.Configuration
{
    public class WritablePasswordTextBox : TextBox
    {
        public WritablePasswordTextBox()
            : base()
        {
            this.TextMode = TextBoxMode.Password;
        }

        public override string  Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
                Attributes["value"] = value;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base .OnPreRender(e);
            // Copies Text again at render time, so text restored on postback is rendered as well.
            Attributes["value"] = base .Text;
        }
    }
}
