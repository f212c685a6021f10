/*
 * Runs a WinForms flow that collects logs for a support case. The controller builds the progress,
 * legal and gatherer views and hands itself to each of them. The first ViewShown runs a version
 * check on a background thread, then moves from the progress view to the legal view; debug mode
 * skips the check. After the agreement is accepted, Submit validates the form and runs the model's
 * GatherLogs on a worker thread. That thread reports progress back through SetStatusText and
 * UpdateProgressBar, which post to the UI thread. GathererModelMock is a scriptable model whose
 * timing and outcome are set through static properties.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

#endregion

namespace Gatherer
{
    public class GathererController : IGathererController
    {
        /// <summary>
        /// When true, ViewShown skips the version check and opens the legal view directly.
        /// </summary>
        private bool _debugging;

        /// <summary>
        /// This flag and the next are only ever set to true within this class, so once set they
        /// stay set for any later Submit on the same controller.
        /// </summary>
        private bool _localOnlyRequest;
        private bool _existingCaseRequest;
        private IGathererModel _selectedProduct;
        private IGathererView _gathererView;
        private IProgressView _progressView;
        private ILegalView _legalView;

        /// <summary>
        /// One-shot guard: ViewShown clears it before checking for a new version, so the check runs
        /// at most once.
        /// </summary>
        private bool _versionControlMode = true;

        /// <summary>
        /// Set by ChangeLocalizationLanguage to the display name it was given.
        /// </summary>
        public string CaseLanguage { get; private set; }

        /// <summary>
        /// The switch on the parent process name leaves every field as it is, so the selected
        /// product always starts as the MailEssentials model.
        /// </summary>
        public GathererController(bool debugging)
        {
            string parentProcess = ParentProcessUtilities.GetParentProcess().ProcessName;

            _legalView = new LegalView();
            _legalView.Controller = this;

            _progressView = new ProgressView();
            _progressView.Controller = this;

            _debugging = debugging;

            switch (parentProcess)
            {
                case "EnterpriseConsole":
                    break;

                default:
                    break;
            }

            _selectedProduct = new MailEssentialsModel(this);
            _gathererView = new ProductGathererView() as IGathererView;
            _gathererView.Controller = this;
        }

        public void ViewShown()
        {
            if (!_debugging)
            {
                if (_versionControlMode)
                {
                    _versionControlMode = false;
                    // Lets the progress form finish painting before LaunchVersionControl starts
                    // its pumping loop.
                    Application.DoEvents();
                    //system and file version control
                    LaunchVersionControl();
                }
            }
            else
            {
                StartLegalView();
            }
        }

        /// <summary>
        /// Swaps in a different view for tests and wires it back to this controller.
        /// </summary>
        public void SetTestingMode(IGathererView TestViewModel)
        {
            _gathererView = TestViewModel;
            _gathererView.Controller = this;
        }

        /// <summary>
        /// The `as` cast gives null if the progress view is not a Form.
        /// </summary>
        public Form StartForm()
        {
            _progressView.UpdateStatus(Resource.ResourceManager["checkNewVersion"]);
            _progressView.UpdateTitle(Resource.ResourceManager["title"]);

            return _progressView as Form;
        }

        public void StartLegalView()
        {
            _progressView.Hide();
            _legalView.Show();
        }

        public void AcceptLegalAgreement()
        {
            _legalView.Hide();
            _gathererView.Show();            
        }

        /// <summary>
        /// Blocks the caller until the version check finishes, while keeping the UI responsive.
        /// </summary>
        private void LaunchVersionControl()
        {
            VersionControl vc = new VersionControl();
            Thread thread = new Thread(vc.CheckVersionAndUpdate);
            // Apartment state can only be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            while (thread.IsAlive)
            {
                // Without this pump the UI thread would spin without processing messages, and the
                // progress form would freeze until the thread ends.
                Application.DoEvents();
                Thread.Sleep(0);
            }

            _progressView.Hide();            
            _legalView.Show();
        }

        /// <summary>
        /// Checks the email first, then the last name, then the product. The first failure flags
        /// the problem, shows its message and returns false, so only one message appears per
        /// attempt.
        /// </summary>
        private bool VerifyFields(ref CustomerInfo customerinfo, ref IGathererModel selectedproduct)
        {
            if (!validEmail(customerinfo.Email))
            {
                _gathererView.EnableProblem(true);
                _gathererView.ShowMessageBox(Resource.ResourceManager["enterValidEmail"]);
                _gathererView.FocusEmail();
                return false;
            }

            // Only an exact empty string is rejected here; whitespace passes.
            if (customerinfo.LastName == string.Empty)
            {
                _gathererView.EnableProblem(true);
                _gathererView.ShowMessageBox(Resource.ResourceManager["enterLastName"]);
                _gathererView.FocusLastName();
                return false;
            }

            if (selectedproduct == null)
            {
                _gathererView.EnableProblem(true);
                _gathererView.ShowMessageBox(Resource.ResourceManager["noProductSelected"]);
                return false;
            }


            return true;
        }

        /// <summary>
        /// Any exception during validation counts as failure. For example, a null Email makes
        /// Regex.Match throw, so Submit returns with no message shown.
        /// </summary>
        private bool FieldsVerified(ref CustomerInfo customerinfo, ref IGathererModel selectedproduct)
        {
            try
            {
                return VerifyFields(ref customerinfo, ref selectedproduct);
            }
            catch
            {
                return false;
            }
        }

        private delegate void UpdateUIStatusDelegate(string status, params object[] args);

        /// <summary>
        /// Does nothing when validation fails. Otherwise it swaps the form for the progress view,
        /// runs the gathering and then offers the OK button.
        /// </summary>
        public void Submit(CustomerInfo customerinfo)
        {
            if (FieldsVerified(ref customerinfo, ref _selectedProduct))
            {
                _gathererView.Hide();
                // The bar maximum is set from the model's step count before the view appears, so
                // each UpdateProgressBar call advances one step.
                _progressView.UpdateProgressBarMaximum(_selectedProduct.GetNumberOfSteps());
                _progressView.Show();


                if (_gathererView.ExistingCaseRequest())
                {
                    _existingCaseRequest = true;
                }

                if (_gathererView.LocalOnlyRequest())
                {
                    _localOnlyRequest = true;
                    // Local mode is pushed into the model before GatherLogs starts, because the
                    // worker reads its state from there.
                    _selectedProduct.SetLocalMode();
                }

                _gathererView.EnableProblem(false);
                Application.DoEvents();

                _selectedProduct.Info = customerinfo;
                Thread thread = new Thread(_selectedProduct.GatherLogs);
                // ChangeLocalizationLanguage sets culture only on the UI thread, so copying it
                // here makes the worker's resource lookups use the chosen language.
                thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
                thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                thread.Start();

                // Waits in 50 ms slices and pumps messages between them, so status updates posted
                // from the worker with BeginInvoke are shown while it runs.
                while(!thread.Join(50))
                {
                    Application.DoEvents();
                }

                if (_selectedProduct.Succeeded)
                {
                    // Local-only takes precedence: a request that is both local and an existing
                    // case reports the local log path.
                    if (_localOnlyRequest)
                    {
                        SetStatusTextURL("logsCollectedNotSent", _selectedProduct.LogPathLocation);
                    }
                    else if (_existingCaseRequest)
                    {
                        SetStatusText("caseUpdated");
                    }
                    else
                    {
                        SetStatusText("successfullyOpenedCase");
                    }
                }
                else
                {
                    SetStatusText("uploadError");
                }

                _progressView.ShowOKButton();
            }
        }

        /// <summary>
        /// Callable from any thread. It looks up the named resource string and posts the update to
        /// the progress view's thread.
        /// </summary>
        public void SetStatusText(string ResourceStringName, params object[] args)
        {
            try
            {
                string status = Resource.ResourceManager[ResourceStringName];
                // BeginInvoke returns without waiting for the UI thread, so the worker keeps
                // going.
                _progressView.BeginInvoke(new UpdateUIStatusDelegate(_progressView.UpdateStatus), status, args);
            }
            catch
            {
                //Thread has exited and nothing we can do to update the log.
            }
        }

        /// <summary>
        /// Same as SetStatusText, but routes to the view's URL-style status update; Submit passes
        /// the log path as the argument.
        /// </summary>
        public void SetStatusTextURL(string ResourceStringName, params object[] args)
        {
            try
            {
                string status = Resource.ResourceManager[ResourceStringName];
                _progressView.BeginInvoke(new UpdateUIStatusDelegate(_progressView.UpdateStatusURL), status, args);
            }
            catch
            {
                //Thread has exited and nothing we can do to update the log.
            }
        }

        private delegate void UpdateUIProgressBarDelegate();

        /// <summary>
        /// Posts one increment to the UI thread. Unlike the status methods it has no try/catch, so
        /// a failing BeginInvoke reaches the caller.
        /// </summary>
        public void UpdateProgressBar()
        {
            _progressView.BeginInvoke(new UpdateUIProgressBarDelegate(_progressView.UpdateProgressBar));
        }

        private bool validEmail(string email)
        {
            Match m = Regex.Match(email, ".+@.+\\..+", RegexOptions.IgnoreCase);

            return m.Success;
        }

        /// <summary>
        /// Adds a mock model for each "-debug" argument in any letter case, so a repeated flag adds
        /// duplicates. The real model is added only if it reports itself installed, so the list can
        /// be empty.
        /// </summary>
        public List<IGathererModel> GetInstalledProducts()
        {
            List<IGathererModel> InstalledProducts = new List<IGathererModel>();
            var args = Environment.GetCommandLineArgs();
            
            foreach (var arg in args)
            {
                if (arg.ToUpper() == "-DEBUG")
                {
                    var mock = new GathererModelMock(this);
                    InstalledProducts.Add(mock);
                }
            }

            MailEssentialsModel meModel = new MailEssentialsModel(this);

            if (meModel.IsInstalled())
            {
                InstalledProducts.Add(meModel);
            }

            return InstalledProducts;
        }

        public void ChangeLocalizationLanguage(string localizationCode, string languageName)
        {
            CaseLanguage = languageName;
            // An unknown code makes the CultureInfo constructor throw before any culture or view
            // text changes, though CaseLanguage has already been updated.
            System.Globalization.CultureInfo culInfo = new System.Globalization.CultureInfo(localizationCode);
            Thread.CurrentThread.CurrentCulture = culInfo;
            Thread.CurrentThread.CurrentUICulture = culInfo;
            // Each view re-reads its text through the new UI culture.
            _gathererView.UpdateFormLanguageText();
            _legalView.UpdateFormLanguageText();
            _progressView.UpdateFormLanguageText();
        }

        public string GetStartingCultureCode()
        {
            return _selectedProduct.GetCultureCode();
        }
        
        /// <summary>
        /// Probes the current directory by writing and then deleting testfile.txt, overwriting any
        /// existing file of that name. Only UnauthorizedAccessException maps to false; other IO
        /// errors reach the caller.
        /// </summary>
        public bool ConfirmWritePermissions()
        {
            try
            {
                string tempText = "I am a test file. I should not survive long.";
                string path = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(),
                                                     "testfile.txt");
                System.IO.File.WriteAllText(path, tempText);
                System.IO.File.Delete(path);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the directory first, so a missing path is not a failure. Any exception here
        /// yields false.
        /// </summary>
        public bool ConfirmWritePermissions(string path)
        {
            try
            {
                string tempText = "I am a test file. I should not survive long.";
                string testFile = System.IO.Path.Combine(path,
                                                     "testfile.txt");
                System.IO.Directory.CreateDirectory(path);
                System.IO.File.WriteAllText(testFile, tempText);
                System.IO.File.Delete(testFile);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }


    /// <summary>
    /// The static properties are shared by every instance, so a test sets them once before
    /// GatherLogs runs.
    /// </summary>
    public class GathererModelMock : IGathererModel
    {

        public static bool IsUploadSuccessful { get; set; }
        public static int SleepTime { get; set; }
        public bool Success;
        public CustomerInfo Info { get; set; }

        public bool Succeeded
        {
            get { return Success; }
        }
    
        IGathererController _controller;

        /// <summary>
        /// Sleeps five times, so with SleepTime = 200 a run takes about 1000 ms. The status strings
        /// go through the resource lookup as key names.
        /// </summary>
        public void GatherLogs()
        {
            WasGatherLogsCalled = true;
            _controller.SetStatusText("Gathering log files...");
            Thread.Sleep(SleepTime);
            _controller.SetStatusText("1...");
            Thread.Sleep(SleepTime);
            _controller.SetStatusText("2...");
            Thread.Sleep(SleepTime);
            _controller.SetStatusText("4...");
            Thread.Sleep(SleepTime);
            _controller.SetStatusText("8...");
            Thread.Sleep(SleepTime);
            // The outcome is copied only at the end, so Succeeded reads false while the run is in
            // progress.
            Success = IsUploadSuccessful;
        }

        public static bool WasGatherLogsCalled { get; set; }

        public GathererModelMock(IGathererController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Runs GatherLogs on the caller's thread, unlike Submit, which uses a worker thread.
        /// </summary>
        public void Start()
        {
            GatherLogs();
        }

        public void Stop()
        {
            throw new NotImplementedException();
        }

        public bool IsInstalled()
        {
            throw new NotImplementedException();
        }

        public void LogEvent(string Error)
        {
            return;
        }

        public void Start(CustomerInfo info)
        {
            return;
        }

        public void SetLocalMode()
        {
            return;
        }


        /// <summary>
        /// Always returns the same culture code, whatever the system culture is.
        /// </summary>
        public string GetCultureCode()
        {
            return "EN-US";
        }

        public string LogPathLocation
        {
            get { throw new NotImplementedException(); }
        }

        public int GetNumberOfSteps()
        {
            throw new NotImplementedException();
        }
    }
}
