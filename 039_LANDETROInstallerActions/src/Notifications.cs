/*
 * Shows a Yes/No warning that another mail-scanning solution of the same kind is already on the
 * server, and opens the knowledge base article in the default handler if the user picks Yes.
 */
using Microsoft.Deployment.WindowsInstaller;
using System.Diagnostics;
using System.Windows.Forms;

namespace LANDETRO.Installer.Actions
{
    public class Notifications
    {
        [CustomAction("Warn.VSAPISolutionDetected")]
        public static ActionResult WarnVSAPISolutionDetected(Session session)
        {
            DialogResult dr = MessageBox.Show("LANDETRO MailEssentials Complete cannot be installed on a Microsoft Exchange Server on which another VSAPI based solution is also installed. For further information please review the following knowledge base article:http://kb.vendor.example/link/entry.aspx?page=skynet&id=ME-VSAPI\r\n\r\nDo you want to visit this Knowledge Base article now?", "LANDETRO MailEssentials Complete", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (dr == DialogResult.Yes)
                Process.Start("http://kb.vendor.example/link/entry.aspx?page=skynet&id=ME-VSAPI");
            // Success is returned whichever button was chosen, so the warning never stops the
            // install by itself.
            return ActionResult.Success;
        }
    }
}
