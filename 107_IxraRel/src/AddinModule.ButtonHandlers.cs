/*
 * Connects the add-in's ribbon controls and legacy command bar buttons to the UserActions
 * operations, and intercepts Outlook's own junk-mail commands. Most list, Ham and Spam handlers
 * read the clicked control's Tag to decide whether UserActions is asked to confirm. When the
 * OverrideOutlookJunk setting is on, the junk handlers run the add-in's matching action, or show a
 * notice if that feature is switched off, and then cancel Outlook's built-in command. FormCleanUp
 * closes the authentication and settings forms through window handles and displayed flags that
 * other parts of AddinModule keep.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using AddinExpress.MSO;
using IxraRel.Properties;

namespace IxraRel
{
    public partial class AddinModule : ADXAddinModule
    {
        /// <summary>
        /// Shows a warning box with an OK button, then writes a trace line. Any exception from
        /// either call is written to the log and not rethrown, so a caller cannot tell whether the
        /// user saw the message.
        /// </summary>
        private void ManageError(string title, string message)
        {
            try
            {
                // MessageBox.Show is modal, so the following log line is written only after the
                // user dismisses the box.
                MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Log.Write("Launching Message Window...");
            }
            catch (Exception e)
            {
                Log.Write(string.Format("Error: Failure whilst showing Message Window: {0}", e));
            }
        }

        /// <summary>
        /// Closes whichever of the authentication and settings forms the flags mark as displayed. A
        /// form is closed only when its flag is true and its stored handle is not IntPtr.Zero.
        /// </summary>
        private void FormCleanUp()
        {
            Log.Write("Entering Active Forms clean up...");

            // One try block covers both forms, so an exception while closing the first form skips
            // the second. The exception is logged and not rethrown.
            try
            {
                if (authFormDisplayed)
                {
                    if (authFormHandle != IntPtr.Zero)
                    {
                        // The form is recovered from its window handle rather than from a stored
                        // reference; the "as Form" cast gives null if the handle does not map to a
                        // Form.
                        Form form = Control.FromHandle(authFormHandle) as Form;

                        // Windows Forms controls must be closed on the thread that created them.
                        // When called from another thread, the close is posted to the form's own
                        // thread. BeginInvoke does not wait, so the form may still be open when
                        // this method returns.
                        if (form.InvokeRequired)
                        {
                            form.BeginInvoke((MethodInvoker) (() => DisposeForm(form)));
                        }
                        else
                        {
                            DisposeForm(form);
                        }
                    }
                }

                // Checked separately from the authentication form, so one form, both or neither
                // may be closed in a single call.
                if (settingsFormDisplayed)
                {
                    if (settingsFormHandle != IntPtr.Zero)
                    {
                        Form form = Control.FromHandle(settingsFormHandle) as Form;

                        if (form.InvokeRequired)
                        {
                            form.BeginInvoke((MethodInvoker) (() => DisposeForm(form)));
                        }
                        else
                        {
                            DisposeForm(form);
                        }
                    }
                }

                // Logged once the closes have been started; a close queued through BeginInvoke may
                // not have run yet.
                Log.Write("Active Forms clean up finished.");
            }
            catch (Exception e)
            {
                Log.Write(string.Format("Error: Failure during Form Cleanup: {0}", e));
            }
        }

        /// <summary>
        /// BringToFront raises the form in the z-order, and Activate then gives it input focus.
        /// </summary>
        private void FocusForm(Form form)
        {
            form.BringToFront();
            form.Activate();
        }

        /// <summary>
        /// Close runs the form's closing events first, and Dispose then releases the form and its
        /// window handle. Calling Dispose first would leave no live form to close.
        /// </summary>
        private void DisposeForm(Form form)
        {
            form.Close();
            form.Dispose();
        }

        #region Ribbon Button Actions
        #region Ribbon: Add Drop-Down
        /// <summary>
        /// Ribbon handler signature: sender, the ribbon control and its pressed state. This one
        /// ignores all three.
        /// </summary>
        private void About_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            UserActions.About();
        }

        /// <summary>
        /// Every ribbon list handler follows one rule: a button whose Tag equals 1 passes true to
        /// UserActions, and any other Tag passes false. For example, two ribbon buttons can share
        /// this handler, one tagged 1 so the action asks for confirmation, one untagged so it does
        /// not. The hard cast throws if the handler is attached to a control that is not an
        /// ADXRibbonButton.
        /// </summary>
        private void AddDomainToBlockList_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ADXRibbonButton button = (ADXRibbonButton) sender;
            bool setToConfirm = false;

            if (button.Tag == 1)
            {
                setToConfirm = true;
            }

            UserActions.BlockListDomain(setToConfirm);
        }

        /// <summary>
        /// Same Tag rule; sends the domain to the global block list.
        /// </summary>
        private void AddDomainToGlobalBlockList_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ADXRibbonButton button = (ADXRibbonButton) sender;
            bool setToConfirm = false;

            if (button.Tag == 1)
            {
                setToConfirm = true;
            }

            UserActions.GlobalBlockListDomain(setToConfirm);
        }

        /// <summary>
        /// Same Tag rule; sends the domain to the global white list.
        /// </summary>
        private void AddDomainToGlobalWhiteList_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ADXRibbonButton button = (ADXRibbonButton) sender;
            bool setToConfirm = false;

            if (button.Tag == 1)
            {
                setToConfirm = true;
            }

            UserActions.GlobalWhiteListDomain(setToConfirm);
        }

        /// <summary>
        /// Same Tag rule; sends the domain to the personal white list.
        /// </summary>
        private void AddDomainToWhiteList_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ADXRibbonButton button = (ADXRibbonButton) sender;
            bool setToConfirm = false;

            if (button.Tag == 1)
            {
                setToConfirm = true;
            }

            UserActions.WhiteListDomain(setToConfirm);
        }

        /// <summary>
        /// Same Tag rule; adds to the personal block list.
        /// </summary>
        private void AddToBlockList_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ADXRibbonButton button = (ADXRibbonButton) sender;
            bool setToConfirm = false;

            if (button.Tag == 1)
            {
                setToConfirm = true;
            }

            UserActions.BlockList(setToConfirm);
        }

        /// <summary>
        /// Same Tag rule; adds to the global block list.
        /// </summary>
        private void AddToGlobalBlockList_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ADXRibbonButton button = (ADXRibbonButton) sender;
            bool setToConfirm = false;

            if (button.Tag == 1)
            {
                setToConfirm = true;
            }

            UserActions.GlobalBlockList(setToConfirm);
        }

        /// <summary>
        /// Same Tag rule; adds to the global white list.
        /// </summary>
        private void AddToGlobalWhiteList_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ADXRibbonButton button = (ADXRibbonButton) sender;
            bool setToConfirm = false;

            if (button.Tag == 1)
            {
                setToConfirm = true;
            }

            UserActions.GlobalWhiteList(setToConfirm);
        }

        /// <summary>
        /// Same Tag rule; adds to the personal white list.
        /// </summary>
        private void AddToWhiteList_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ADXRibbonButton button = (ADXRibbonButton) sender;
            bool setToConfirm = false;

            if (button.Tag == 1)
            {
                setToConfirm = true;
            }

            UserActions.WhiteList(setToConfirm);
        }

        #region Discussion Lists
        /// <summary>
        /// Same Tag rule; adds to the discussion list.
        /// </summary>
        private void DiscussionList_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ADXRibbonButton button = (ADXRibbonButton) sender;
            bool setToConfirm = false;

            if (button.Tag == 1)
            {
                setToConfirm = true;
            }

            UserActions.DiscussionList(setToConfirm);
        }
        #endregion

        #region Ham
        /// <summary>
        /// Unlike the list handlers, Ham accepts a split button as well as a plain button, so one
        /// handler can serve both ribbon controls. Each type is tested before it is cast, and a
        /// sender of any other type leaves the flag false.
        /// </summary>
        private void Ham_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            bool setToConfirm = false;

            try
            {
                if (sender is ADXRibbonSplitButton)
                {
                    ADXRibbonSplitButton splitButton = (ADXRibbonSplitButton) sender;

                    if (splitButton.Tag == 1)
                    {
                        setToConfirm = true;
                    }
                }
                else if (sender is ADXRibbonButton)
                {
                    ADXRibbonButton button = (ADXRibbonButton) sender;

                    if (button.Tag == 1)
                    {
                        setToConfirm = true;
                    }
                }
            }
            catch
            {
            }

            // Reached even when reading the Tag threw, because the empty catch swallows the error.
            // In that case Ham runs with confirmation off.
            UserActions.Ham(setToConfirm);
        }
        #endregion

        #region Spam
        /// <summary>
        /// Mirrors Ham_OnClick: split button or plain button, Tag 1 means confirm. Any other
        /// sender, or any failure while reading the Tag, gives false.
        /// </summary>
        private void Spam_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            bool setToConfirm = false;

            try
            {
                if (sender is ADXRibbonSplitButton)
                {
                    ADXRibbonSplitButton splitButton = (ADXRibbonSplitButton) sender;

                    if (splitButton.Tag == 1)
                    {
                        setToConfirm = true;
                    }
                }
                else if (sender is ADXRibbonButton)
                {
                    ADXRibbonButton button = (ADXRibbonButton) sender;

                    if (button.Tag == 1)
                    {
                        setToConfirm = true;
                    }
                }
            }
            catch
            {
            }

            UserActions.Spam(setToConfirm);
        }
        #endregion
        #endregion

        #region Ribbon: Settings

        /// <summary>
        /// The Settings-group handlers forward straight to UserActions and ignore the sender and
        /// the control.
        /// </summary>
        private void Help_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            UserActions.Help();
        }

        private void Settings_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            UserActions.Settings();
        }
        #endregion

        #region Ribbon: More Drop-Down

        private void Console_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            UserActions.Console();
        }
        #endregion
        #endregion

        #region Command Bar Actions
        #region Drop-Down
        /// <summary>
        /// Command bar overloads take only the sender. Their buttons carry the Tag as the string
        /// "1" rather than the number 1 used by the ribbon handlers.
        /// </summary>
        private void About_OnClick(object sender)
        {
            UserActions.About();
        }

        /// <summary>
        /// Tag "1" passes true; a null Tag or any other string passes false. For example, a button
        /// with Tag "1" asks for confirmation, and one with Tag "0" does not. The hard cast throws
        /// if the sender is not an ADXCommandBarButton.
        /// </summary>
        private void AddDomainToBlockList_OnClick(object sender)
        {
            ADXCommandBarButton button = (ADXCommandBarButton) sender;
            bool setToConfirm = false;

            if ((button.Tag != null) && (button.Tag == "1"))
            {
                setToConfirm = true;
            }

            UserActions.BlockListDomain(setToConfirm);
        }

        /// <summary>
        /// Same "1" rule for the global domain block list.
        /// </summary>
        private void AddDomainToGlobalBlockList_OnClick(object sender)
        {
            ADXCommandBarButton button = (ADXCommandBarButton) sender;
            bool setToConfirm = false;

            if ((button.Tag != null) && (button.Tag == "1"))
            {
                setToConfirm = true;
            }

            UserActions.GlobalBlockListDomain(setToConfirm);
        }

        /// <summary>
        /// Same "1" rule for the global domain white list.
        /// </summary>
        private void AddDomainToGlobalWhiteList_OnClick(object sender)
        {
            ADXCommandBarButton button = (ADXCommandBarButton) sender;
            bool setToConfirm = false;

            if ((button.Tag != null) && (button.Tag == "1"))
            {
                setToConfirm = true;
            }

            UserActions.GlobalWhiteListDomain(setToConfirm);
        }

        /// <summary>
        /// Same "1" rule for the personal domain white list.
        /// </summary>
        private void AddDomainToWhiteList_OnClick(object sender)
        {
            ADXCommandBarButton button = (ADXCommandBarButton) sender;
            bool setToConfirm = false;

            if ((button.Tag != null) && (button.Tag == "1"))
            {
                setToConfirm = true;
            }

            UserActions.WhiteListDomain(setToConfirm);
        }

        /// <summary>
        /// Same "1" rule for the personal block list.
        /// </summary>
        private void AddToBlockList_OnClick(object sender)
        {
            ADXCommandBarButton button = (ADXCommandBarButton) sender;
            bool setToConfirm = false;

            if ((button.Tag != null) && (button.Tag == "1"))
            {
                setToConfirm = true;
            }

            UserActions.BlockList(setToConfirm);
        }

        /// <summary>
        /// Same "1" rule for the global block list.
        /// </summary>
        private void AddToGlobalBlockList_OnClick(object sender)
        {
            ADXCommandBarButton button = (ADXCommandBarButton) sender;
            bool setToConfirm = false;

            if ((button.Tag != null) && (button.Tag == "1"))
            {
                setToConfirm = true;
            }

            UserActions.GlobalBlockList(setToConfirm);
        }

        /// <summary>
        /// Same "1" rule for the global white list.
        /// </summary>
        private void AddToGlobalWhiteList_OnClick(object sender)
        {
            ADXCommandBarButton button = (ADXCommandBarButton) sender;
            bool setToConfirm = false;

            if ((button.Tag != null) && (button.Tag == "1"))
            {
                setToConfirm = true;
            }

            UserActions.GlobalWhiteList(setToConfirm);
        }

        /// <summary>
        /// Same "1" rule for the personal white list.
        /// </summary>
        private void AddToWhiteList_OnClick(object sender)
        {
            ADXCommandBarButton button = (ADXCommandBarButton) sender;
            bool setToConfirm = false;

            if ((button.Tag != null) && (button.Tag == "1"))
            {
                setToConfirm = true;
            }

            UserActions.WhiteList(setToConfirm);
        }

        #region Discussion Lists
        /// <summary>
        /// Same "1" rule for the discussion list.
        /// </summary>
        private void DiscussionList_OnClick(object sender)
        {
            ADXCommandBarButton button = (ADXCommandBarButton) sender;
            bool setToConfirm = false;

            if ((button.Tag != null) && (button.Tag == "1"))
            {
                setToConfirm = true;
            }

            UserActions.DiscussionList(setToConfirm);
        }
        #endregion

        #region Ham
        /// <summary>
        /// Unlike the ribbon Ham handler, this one accepts only an ADXCommandBarButton, and a cast
        /// failure is not caught.
        /// </summary>
        private void Ham_OnClick(object sender)
        {
            ADXCommandBarButton button = (ADXCommandBarButton) sender;
            bool setToConfirm = false;

            if ((button.Tag != null) && (button.Tag == "1"))
            {
                setToConfirm = true;
            }

            UserActions.Ham(setToConfirm);
        }
        #endregion

        #region Spam
        /// <summary>
        /// Same "1" rule as Ham, routed to Spam.
        /// </summary>
        private void Spam_OnClick(object sender)
        {
            ADXCommandBarButton button = (ADXCommandBarButton) sender;
            bool setToConfirm = false;

            if ((button.Tag != null) && (button.Tag == "1"))
            {
                setToConfirm = true;
            }

            UserActions.Spam(setToConfirm);
        }
        #endregion
        #endregion

        #region More
        /// <summary>
        /// Forwards to UserActions.Console; the sender is not used.
        /// </summary>
        private void Console_OnClick(object sender)
        {
            UserActions.Console();
        }
        #endregion

        #region Support
        private void Help_OnClick(object sender)
        {
            UserActions.Help();
        }

        private void Settings_OnClick(object sender)
        {
            UserActions.Settings();
        }

        #endregion
        #endregion

        #region Junk Command Bar Actions

        #region Ribbon Actions
        #region Add Drop-Down
        /// <summary>
        /// Intercepts Outlook's built-in ribbon command. When OverrideOutlookJunk is off, nothing
        /// happens and e.Cancel stays false, so Outlook runs its own command. When it is on, the
        /// add-in's block list runs without confirmation if PersonalBlocklist is enabled; otherwise
        /// the disabled notice is shown.
        /// </summary>
        private void CmdJunkAddToBlockList_OnAction(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e)
        {
            if (Settings.Default.OverrideOutlookJunk)
            {
                if (Settings.Default.PersonalBlocklist)
                {
                    UserActions.BlockList(false);
                }
                else
                {
                    ShowMessageBox(MEC.Outlook.Forms.Properties.Resources.OutlookJunk_Disabled, MessageBoxIcon.Information);
                }

                // Set on both branches, so once the override is on, Outlook's native command never
                // runs, even when the add-in only shows the notice.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Same override pattern, gated on PersonalWhitelist.
        /// </summary>
        private void CmdJunkAddToWhiteList_OnAction(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e)
        {
            if (Settings.Default.OverrideOutlookJunk)
            {
                if (Settings.Default.PersonalWhitelist)
                {
                    UserActions.WhiteList(false);
                }
                else
                {
                    ShowMessageBox(MEC.Outlook.Forms.Properties.Resources.OutlookJunk_Disabled, MessageBoxIcon.Information);
                }

                e.Cancel = true;
            }
        }

        /// <summary>
        /// Same override pattern, gated on PersonalWhitelistDomain.
        /// </summary>
        private void CmdJunkAddDomainToWhiteList_OnAction(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e)
        {
            if (Settings.Default.OverrideOutlookJunk)
            {
                if (Settings.Default.PersonalWhitelistDomain)
                {
                    UserActions.WhiteListDomain(false);
                }
                else
                {
                    ShowMessageBox(MEC.Outlook.Forms.Properties.Resources.OutlookJunk_Disabled, MessageBoxIcon.Information);
                }

                e.Cancel = true;
            }
        }

        /// <summary>
        /// Same override pattern, gated on the DiscussionList setting.
        /// </summary>
        private void CmdJunkAddToDiscussionList_OnAction(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e)
        {
            if (Settings.Default.OverrideOutlookJunk)
            {
                if (Settings.Default.DiscussionList)
                {
                    UserActions.DiscussionList(false);
                }
                else
                {
                    ShowMessageBox(MEC.Outlook.Forms.Properties.Resources.OutlookJunk_Disabled, MessageBoxIcon.Information);
                }

                e.Cancel = true;
            }
        }
        #endregion

        #region Ham
        /// <summary>
        /// Same override pattern, gated on AddToLegit, and runs Ham without confirmation.
        /// </summary>
        private void CmdJunkHam_OnAction(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e)
        {
            if (Settings.Default.OverrideOutlookJunk)
            {
                if (Settings.Default.AddToLegit)
                {
                    UserActions.Ham(false);
                }
                else
                {
                    ShowMessageBox(MEC.Outlook.Forms.Properties.Resources.OutlookJunk_Disabled, MessageBoxIcon.Information);
                }

                e.Cancel = true;
            }
        }
        #endregion
        #endregion

        #region Command Bar Actions
        #region Legacy
        /// <summary>
        /// Command bar version of the Ham intercept. It takes no ribbon control and has the same
        /// logic as CtrlJunkHam_ActionEx.
        /// </summary>
        private void CtrlJunkHamCommandBar_ActionEx(object sender, ADXCancelEventArgs e)
        {
            if (Settings.Default.OverrideOutlookJunk)
            {
                if (Settings.Default.AddToLegit)
                {
                    UserActions.Ham(false);
                }
                else
                {
                    ShowMessageBox(MEC.Outlook.Forms.Properties.Resources.OutlookJunk_Disabled, MessageBoxIcon.Information);
                }

                e.Cancel = true;
            }
        }
        #endregion

        /// <summary>
        /// Command bar versions of the junk intercepts use the same rule: with the override on, run
        /// the action if its setting allows or show the notice, then cancel Outlook's command.
        /// </summary>
        private void CtrlJunkAddToBlockList_ActionEx(object sender, ADXCancelEventArgs e)
        {
            if (Settings.Default.OverrideOutlookJunk)
            {
                if (Settings.Default.PersonalBlocklist)
                {
                    UserActions.BlockList(false);
                }
                else
                {
                    ShowMessageBox(MEC.Outlook.Forms.Properties.Resources.OutlookJunk_Disabled, MessageBoxIcon.Information);
                }

                e.Cancel = true;
            }
        }

        private void CtrlJunkAddToWhiteList_ActionEx(object sender, ADXCancelEventArgs e)
        {
            if (Settings.Default.OverrideOutlookJunk)
            {
                if (Settings.Default.PersonalWhitelist)
                {
                    UserActions.WhiteList(false);
                }
                else
                {
                    ShowMessageBox(MEC.Outlook.Forms.Properties.Resources.OutlookJunk_Disabled, MessageBoxIcon.Information);
                }

                e.Cancel = true;
            }
        }

        private void CtrlJunkAddDomainToWhiteList_ActionEx(object sender, ADXCancelEventArgs e)
        {
            if (Settings.Default.OverrideOutlookJunk)
            {
                if (Settings.Default.PersonalWhitelistDomain)
                {
                    UserActions.WhiteListDomain(false);
                }
                else
                {
                    ShowMessageBox(MEC.Outlook.Forms.Properties.Resources.OutlookJunk_Disabled, MessageBoxIcon.Information);
                }

                e.Cancel = true;
            }
        }

        private void CtrlJunkAddToDiscussionList_ActionEx(object sender, ADXCancelEventArgs e)
        {
            if (Settings.Default.OverrideOutlookJunk)
            {
                if (Settings.Default.DiscussionList)
                {
                    UserActions.DiscussionList(false);
                }
                else
                {
                    ShowMessageBox(MEC.Outlook.Forms.Properties.Resources.OutlookJunk_Disabled, MessageBoxIcon.Information);
                }

                e.Cancel = true;
            }
        }

        private void CtrlJunkHam_ActionEx(object sender, ADXCancelEventArgs e)
        {
            if (Settings.Default.OverrideOutlookJunk)
            {
                if (Settings.Default.AddToLegit)
                {
                    UserActions.Ham(false);
                }
                else
                {
                    ShowMessageBox(MEC.Outlook.Forms.Properties.Resources.OutlookJunk_Disabled, MessageBoxIcon.Information);
                }

                e.Cancel = true;
            }
        }
        #endregion

        #region Options
        /// <summary>
        /// With the override on, Outlook's junk options are always replaced by the disabled notice;
        /// there is no per-feature setting here. With it off, Outlook's options open as normal.
        /// </summary>
        private void CtrlJunkOptions_ActionEx(object sender, ADXCancelEventArgs e)
        {
            if (Settings.Default.OverrideOutlookJunk)
            {
                ShowMessageBox(MEC.Outlook.Forms.Properties.Resources.OutlookJunk_Disabled, MessageBoxIcon.Information);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Ribbon counterpart of CtrlJunkOptions_ActionEx, with the same behaviour.
        /// </summary>
        private void CmdJunkOptions_OnAction(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e)
        {
            if (Settings.Default.OverrideOutlookJunk)
            {
                ShowMessageBox(MEC.Outlook.Forms.Properties.Resources.OutlookJunk_Disabled, MessageBoxIcon.Information);
                e.Cancel = true;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Uses the add-in title resource as the caption and always shows only an OK button. Unlike
        /// ManageError, any exception from MessageBox.Show reaches the caller.
        /// </summary>
        private void ShowMessageBox(string message, MessageBoxIcon icon)
        {
            MessageBox.Show(message, MEC.Outlook.Forms.Properties.Resources.Addin_Title, MessageBoxButtons.OK,
                icon);
        }
    }

    /// <summary>
    /// Sends log text to System.Diagnostics tracing; where it ends up depends on the trace
    /// listeners configured for the process.
    /// </summary>
    internal static class Log
    {
        public static void Write(string strLogText)
        {
            // The "OutlookAddin" category lets listeners and viewers tell these lines apart from
            // other trace output.
            Trace.WriteLine(strLogText, "OutlookAddin");
        }
    }
}
