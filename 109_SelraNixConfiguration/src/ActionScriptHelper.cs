/*
 * Builds a JavaScript fragment that enables or disables a rule's action controls from the state of
 * their checkboxes and radio buttons. The result is bare statements, so the caller must place it
 * where EnableDisableControl is defined and where variables named performactionsrb,
 * delivertomailboxchk, logchk, junkpermdisabled, subpermdisabled and the other referenced controls
 * are already bound.
 */
using System.Text;

namespace SelraNix.Configuration
{
	public class ActionScriptHelper
	{
		public static string GetActionScript()
		{
			var script = new StringBuilder();
			// When actions are off, every action control is disabled and the mteNotice element is
			// hidden.
			script.AppendLine("   if(!performactionsrb.checked)");
			script.AppendLine("   {");
			script.AppendLine("       EnableDisableControl(delivertomailboxchk, false);");
			script.AppendLine("       EnableDisableControl(inboxrb, false);");
			script.AppendLine("       EnableDisableControl(exchangejunkrb, false);");
			script.AppendLine("       EnableDisableControl(exchangesubrb, false);");
			script.AppendLine("       EnableDisableControl(subfoldertxt, false);");
			script.AppendLine("       EnableDisableControl(sendtoemailchk, false);");
			script.AppendLine("       EnableDisableControl(emailtxt, false);");
			script.AppendLine("       EnableDisableControl(movetofolderchk, false);");
			script.AppendLine("       EnableDisableControl(foldertxt, false);");
			script.AppendLine("       EnableDisableControl(tagemailchk, false);");
			script.AppendLine("       EnableDisableControl(tagtxt, false);");
			script.AppendLine("       EnableDisableControl(tagddl, false);");
			script.AppendLine("       EnableDisableControl(blockreasonchk, false);");
			script.AppendLine("       mteNotice.style.display = 'none';");
			script.AppendLine("   }");
			script.AppendLine("   else");
			script.AppendLine("   {");
			script.AppendLine("       mteNotice.style.display = 'block';");
			script.AppendLine("       EnableDisableControl(delivertomailboxchk, true);");
			// The three delivery-target radios and the subfolder box depend on the
			// deliver-to-mailbox checkbox. The subfolder box is enabled only when exchangesubrb is
			// also checked.
			script.AppendLine("       if (!delivertomailboxchk.checked)    ");
			script.AppendLine("       {    ");
			script.AppendLine("           EnableDisableControl(inboxrb, false); ");
			script.AppendLine("           EnableDisableControl(exchangejunkrb, false); ");
			script.AppendLine("           EnableDisableControl(exchangesubrb, false); ");
			script.AppendLine("           EnableDisableControl(subfoldertxt, false); ");
			script.AppendLine("       }    ");
			script.AppendLine("       else ");
			script.AppendLine("       { ");
			script.AppendLine("           EnableDisableControl(inboxrb, true); ");
			script.AppendLine("           EnableDisableControl(exchangejunkrb, true); ");
			script.AppendLine("           EnableDisableControl(exchangesubrb, true); ");
			script.AppendLine("           EnableDisableControl(subfoldertxt, exchangesubrb.checked); ");
			script.AppendLine("       } ");
			script.AppendLine("       EnableDisableControl(sendtoemailchk, true); ");
			script.AppendLine("       EnableDisableControl(emailtxt, true); ");
			script.AppendLine("       EnableDisableControl(movetofolderchk, true); ");
			script.AppendLine("       EnableDisableControl(foldertxt, true); ");
			script.AppendLine("       EnableDisableControl(tagemailchk, true); ");
			script.AppendLine("       EnableDisableControl(tagtxt, true); ");
			script.AppendLine("       EnableDisableControl(tagddl, true); ");
			script.AppendLine("       EnableDisableControl(blockreasonchk, true); ");
			// These calls come after the blanket enabling above and override it, so each text box
			// or drop-down follows its own checkbox. Moving them earlier would leave those
			// controls enabled.
			script.AppendLine("       EnableDisableControl(emailtxt, sendtoemailchk.checked); ");
			script.AppendLine("       EnableDisableControl(foldertxt, movetofolderchk.checked); ");
			script.AppendLine("       EnableDisableControl(tagtxt, tagemailchk.checked); ");
			script.AppendLine("       EnableDisableControl(tagddl, tagemailchk.checked); ");
			script.AppendLine("   }");
			// The log path box follows logchk in both branches.
			script.AppendLine("   EnableDisableControl(logtxt, logchk.checked); ");
			// The permission flags are read from hidden fields whose value must be exactly 'True'.
			// They run last so they disable the Exchange junk and subfolder options even after the
			// branches above enabled them.
			script.AppendLine("   if (junkpermdisabled.value == 'True') ");
			script.AppendLine("       EnableDisableControl(exchangejunkrb, false); ");
			script.AppendLine("   if (subpermdisabled.value == 'True') ");
			script.AppendLine("   { ");
			script.AppendLine("       EnableDisableControl(exchangesubrb, false); ");
			script.AppendLine("       EnableDisableControl(subfoldertxt, false); ");
			script.AppendLine("   } ");
			return script.ToString();
		}
	}
}
