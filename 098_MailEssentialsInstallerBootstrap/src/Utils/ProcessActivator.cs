/*
 * Starts an external process and does not wait for it. The arguments are joined into one command
 * line, and any argument that contains a space is wrapped in double quotes, e.g. ["/q", "C:\My
 * Dir"] becomes /q "C:\My Dir" with a trailing space.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils
{
    internal class ProcessActivator : IProcessActivator
    {
        public void Launch(string path, params string[] args)
        {
            var sb = new StringBuilder();
            if (args != null && args.Length > 0)
            {
                foreach (var arg in args)
                {
                    var spaces = arg.Contains(" ");
                    if (spaces)
                    {
                        sb.Append('"');
                    }
                    sb.Append(arg);
                    if (spaces)
                    {
                        sb.Append('"');
                    }
                    sb.Append(" ");
                }
            }
            // The returned Process object is disposed at once, so the child process is not tracked
            // after it starts.
            using (Process.Start(path, sb.ToString())) { }
        }
    }
}
