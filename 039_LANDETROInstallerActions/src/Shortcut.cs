/*
 * Creates a shell shortcut file from values passed in the session's CustomActionData. The target
 * and save path are required, and the description, icon path and icon index are optional. Each
 * numbered log line marks a step, so the last one in the log shows how far a run got.
 */
using Microsoft.Deployment.WindowsInstaller;

namespace LANDETRO.Installer.Actions
{
    public class Shortcut
    {
        [CustomAction("Shortcut.Create")]
        public static ActionResult Create(Session session)
        {
            session.Log("Creating shortcut a");
            // A missing key fails the action before any shortcut object is created, so no file is
            // written.
            if (!session.CustomActionData.ContainsKey("targetpath"))
                return ActionResult.Failure;

            session.Log("Creating shortcut b");
            if (!session.CustomActionData.ContainsKey("savepath"))
                return ActionResult.Failure;

            session.Log("Creating shortcut c");
            // The using block disposes the shell link object even if setting a property or saving
            // throws.
            using (vbAccelerator.Components.Shell.ShellLink shortcut = new vbAccelerator.Components.Shell.ShellLink())
            {
                shortcut.Target = session.CustomActionData["targetpath"];
                shortcut.DisplayMode = vbAccelerator.Components.Shell.ShellLink.LinkDisplayMode.edmNormal;
                session.Log("Creating shortcut d");

                if (session.CustomActionData.ContainsKey("desc"))
                    shortcut.Description = session.CustomActionData["desc"];

                session.Log("Creating shortcut e");

                if (session.CustomActionData.ContainsKey("icon"))
                    shortcut.IconPath = session.CustomActionData["icon"];

                session.Log("Creating shortcut f");

                if (session.CustomActionData.ContainsKey("iconidx"))
                    shortcut.IconIndex = int.Parse(session.CustomActionData["iconidx"]);

                session.Log("Creating shortcut g");

                // The shortcut file is only written here, after every property is set.
                shortcut.Save(session.CustomActionData["savepath"]);

                session.Log("Creating shortcut h");
            }

            return ActionResult.Success;
        }
    }
}
