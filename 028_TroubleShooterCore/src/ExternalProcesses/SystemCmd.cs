/*
 * Runs a command through a shell that redirects its standard output into a file under the target
 * folder, blocking until the process exits or the token is cancelled. Process_Exited marks the
 * task Done and sets the reset event that Execute waits on. Cancellation kills the process and
 * marks it Cancelled; other errors mark it Failed with a message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace TroubleShooter.Core.ExternalProcesses
{
    public class SystemCmd : IExternalProcess
    {
        private ExternalProcess ExternalProc;

        ManualResetEventSlim MRES = new ManualResetEventSlim(false);

        public void Execute(ProductModel model, ExternalProcess externalProc, CancellationToken ct)
        {
            Process process = null;
            try
            {
                ExternalProc = externalProc;
                // Use ProcessStartInfo of Windows cmd.exe to handle the redirection of Standard Output & Error streams.
                ct.ThrowIfCancellationRequested();
                process = new Process();
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                // The command is used exactly as given, without expanding environment variables.
                process.StartInfo.FileName = externalProc.Command;
                // Builds the shell arguments, e.g. Parameters "ipconfig /all", File "ip.txt" and
                // folder C:\Out give /c ipconfig /all > "C:\Out\ip.txt". Only standard output
                // reaches the file.
                process.StartInfo.Arguments = string.Format("/c {0} > \"{1}\"", externalProc.Parameters
                    , Path.Combine(model.TargetFolder, externalProc.File));

                process.EnableRaisingEvents = true;
                process.Exited += Process_Exited;
                process.Start();
                ct.ThrowIfCancellationRequested();
                // Process_Exited sets this event. The wait throws OperationCanceledException if
                // the token is cancelled first.
                this.MRES.Wait(ct);
            }
            catch (OperationCanceledException)
            {
                try
                {
                    // If process is still null, the exception from this call is swallowed too.
                    process.Kill();
                }
                catch (Exception)
                {
                    //Silence to avoid errors when process is not running.
                }
                externalProc.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception ex)
            {
                externalProc.Message = string.Format(Properties.Resources.Msg_SystemCmd
                    , Properties.Resources.Name_SystemCmd, externalProc.Command);
                externalProc.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("System Command process failed with error: {0}", ex));
            }
            finally
            {
                if (process != null)
                {
                    process.Close();
                }
            }
        }

        void Process_Exited(object sender, EventArgs e)
        {
            ExternalProc.Status = TASK_STATUS.Done;
            MRES.Set();
        }
    }
}
