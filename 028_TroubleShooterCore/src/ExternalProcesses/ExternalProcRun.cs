/*
 * Runs a configured external program in the target folder and waits until it exits or the token is
 * cancelled. Execute starts the process with event raising turned on, and Process_Exited marks the
 * task Done and sets the shared reset event that Execute waits on. When output streaming is
 * requested, standard output and then standard error are written to a file under the target
 * folder. A special case hides the msinfo32 window shortly after start. Cancellation kills the
 * process and marks it Cancelled; any other failure marks it Failed with a message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace TroubleShooter.Core.ExternalProcesses
{
    public class ExternalProcRun : IExternalProcess
    {
        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [System.Runtime.InteropServices.DllImport("user32")]
        private static extern int SendMessage(
            IntPtr hwnd, int msg, IntPtr wParam,
            IntPtr lParam);

        private const int SW_HIDE = 0;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private const string MSINFO32TITLE = "System Information";

        /// <summary>
        /// Process_Exited sets this event. Because it stays set, an exit that happens before
        /// Execute starts waiting still releases the wait.
        /// </summary>
        ManualResetEventSlim MRES = new ManualResetEventSlim(false);

        private ExternalProcess ExternalProc { get; set; }
        private Process Process { get; set; }

        public void Execute(ProductModel model, ExternalProcess externalProc, CancellationToken ct)
        {
            Log.Info(string.Format("External process starting {0} <<<",externalProc.Command));
            StreamWriter sw = null;
            Process process = null;
            try
            {
                // Stored before Start because Process_Exited reads it.
                ExternalProc = externalProc;
                // Use ProcessStartInfo class
                ct.ThrowIfCancellationRequested();
                process = new Process();
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WorkingDirectory = model.TargetFolder;
                // Environment variables in the command and parameters are expanded, e.g. %windir%
                // becomes the Windows folder.
                process.StartInfo.FileName = Environment.ExpandEnvironmentVariables(externalProc.Command);
                if (!string.IsNullOrEmpty(externalProc.Parameters))
                {
                    process.StartInfo.Arguments = Environment.ExpandEnvironmentVariables(externalProc.Parameters);
                }
                // Redirecting the streams requires UseShellExecute to be false, which is set
                // above.
                if (externalProc.IsOutputStreamed)
                {
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                }
                // Without EnableRaisingEvents the Exited event would not fire, and the wait below
                // could end only through cancellation.
                process.EnableRaisingEvents = true;
                process.Exited += Process_Exited;
                process.Start();
                Process = process;

                //Hide MSINFO32 window while MSINFO32 is running.
                if (externalProc.Command.Contains("msinfo32"))
                {
                    // Polls up to 20 times at 100 ms, about two seconds in all, for a window
                    // titled with MSINFO32TITLE and hides the first one found. If none appears,
                    // the loop simply ends. The msinfo32 check above is case-sensitive on the raw
                    // command text.
                    int timeout = 0;
                    while (timeout++ < 20)
                    {
                        Thread.Sleep(100);
                        IntPtr hwnd = FindWindow(null, MSINFO32TITLE);
                        if (hwnd != IntPtr.Zero)
                        {
                            ShowWindow(hwnd, SW_HIDE);
                            break;
                        }
                    }
                }

                //Use the output stream of the process to write it to file
                if (externalProc.IsOutputStreamed)
                {
                    string line = string.Empty;
                    // The file comes from externalProc.File under the target folder. A header with
                    // the command between separator lines is written first.
                    using (sw = new StreamWriter(Path.Combine(model.TargetFolder, externalProc.File)))
                    {
                        sw.WriteLine();
                        sw.WriteLine("==============================================================================");
                        sw.WriteLine(externalProc.Command.ToString());
                        sw.WriteLine("==============================================================================");
                        sw.WriteLine();
                        string errorText = null;
                        // Standard error is drained on a background thread while standard output
                        // is read here. This keeps a full error pipe from stalling the child while
                        // this thread waits on output.
                        Thread errThread = new Thread(() => errorText = process.StandardError.ReadToEnd());
                        errThread.IsBackground = true;
                        errThread.Start();
                        // Reads until the child closes standard output.
                        while ((line = process.StandardOutput.ReadLine()) != null)
                        {
                            sw.WriteLine(line);
                        }
                        sw.Flush();
                        ct.ThrowIfCancellationRequested();
                        // Error text is appended after all output lines rather than interleaved
                        // with them. A null result is treated as empty.
                        errThread.Join();
                        StringReader errReader = new StringReader(errorText ?? string.Empty);
                        while ((line = errReader.ReadLine()) != null)
                        {
                            sw.WriteLine(line);
                        }
                        sw.Flush();
                        ct.ThrowIfCancellationRequested();
                    }
                }
                ct.ThrowIfCancellationRequested();
                // After any streaming, waits for the Exited event. Wait(ct) throws
                // OperationCanceledException if the token is cancelled first.
                this.MRES.Wait(ct);
            }
            catch (OperationCanceledException)
            {
                try
                {
                    // If cancellation came before the process was created, process is null, and
                    // the exception from this call is swallowed as well.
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
                externalProc.Message = string.Format(Properties.Resources.Msg_ExternalProc
                       , Properties.Resources.Name_ExternalProc, externalProc.Command);
                externalProc.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("External process failed with error: {0}", ex));
            }
            finally
            {
                if (process != null)
                {
                    // Close frees the Process component's resources; it does not stop a running
                    // process.
                    process.Close();
                }
                if (sw != null)
                {
                    sw.Dispose();
                }
            }
        }

        /// <summary>
        /// Raised on another thread when the child exits, and releases the wait in Execute.
        /// </summary>
        void Process_Exited(object sender, EventArgs e)
        {
            Log.Info("External process marked as Done >>>");
            ExternalProc.Status = TASK_STATUS.Done;
            MRES.Set();
        }
    }
}
