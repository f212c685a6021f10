/*
 * Wizard page where the user picks a default action from a combo box and enters the extra data
 * some actions need. The constructor fills the list from GlobalData.ModExch and IsMailboxServer
 * and then preselects an entry; each selection change shows only the controls that entry uses. On
 * Next the chosen entry is checked, applied through e2k7.hlp to every filter name listed in
 * ApplyHlpAction, and recorded in MoveToExchangeFolder, which also decides whether the wizard
 * jumps straight to the installation page. Entries are told apart by comparing item text with
 * resource strings, so the combo items and those strings must stay identical.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

using Wizard.UI;

namespace E2007Install
{
    public partial class DefaultASActionPage : InternalWizardPage
    {
        /// <summary>
        /// Trace category passed with every Trace.WriteLine on this page.
        /// </summary>
        const string CATEGORY = "e2k7wizard";
        /// <summary>
        /// Wizard state from the constructor; this page reads ModExch, IsMailboxServer and
        /// IsWizardSilent and writes MoveToExchangeFolder.
        /// </summary>
        GlobalData LocalWizardGlobalData = null;

        public DefaultASActionPage(GlobalData WizardGlobalData)
        {
            Trace.WriteLine("MoveToExchangePage::DefaultASActionPage()", CATEGORY);

            InitializeComponent();
            wizardBanner1.Subtitle = resources.DefaultActionSubTitle;
            wizardBanner1.Title = resources.DefaultActionTitle;

            this.LocalWizardGlobalData = WizardGlobalData;

            // The list must be filled before an entry can be selected. update_action_ctrls runs
            // while nothing is selected, so it only hides every optional control;
            // set_default_action then sets SelectedIndex, which raises SelectedIndexChanged and
            // shows the controls for the chosen entry.
            this.populate_action_list();

            this.update_action_ctrls();
            this.set_default_action();
        }

        /// <summary>
        /// The test matches the one under which populate_action_list adds DASAMOVEEXCHANGESUB, so
        /// that entry is found whenever it is wanted; otherwise DASATAG, which is always added, is
        /// chosen. The fallback index 0 is DASAQUARANTINE, the first item added. Example: ModExch 4
        /// on a machine that is not a mailbox server selects DASATAG.
        /// </summary>
        void set_default_action()
        {
            int idx;

            // default to Moving to Exchange Folder or SAVE+TAG
            if (LocalWizardGlobalData.ModExch == 1                 // edge server
                || LocalWizardGlobalData.ModExch == 2              // hub
                || ((LocalWizardGlobalData.ModExch == 3              // MB 2000
                || LocalWizardGlobalData.ModExch == 4                // MB 2003
                || LocalWizardGlobalData.ModExch >= 5)               // MBs 2007, 2010 and 2013
                && LocalWizardGlobalData.IsMailboxServer)   // is a mailbox server
               )
            {
                idx = this.comboBoxDefaultAction.FindStringExact(resources.DASAMOVEEXCHANGESUB);
                this.comboBoxDefaultAction.SelectedIndex = (idx != -1) ? idx : 0;
            }
            else
            {
                idx = this.comboBoxDefaultAction.FindStringExact(resources.DASATAG);
                this.comboBoxDefaultAction.SelectedIndex = (idx != -1) ? idx : 0;
            }
        }

        private void comboBoxDefaultAction_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.update_action_ctrls();
        }

        /// <summary>
        /// Hides every optional control first, then shows only the group for the selected entry;
        /// DASATAG and DASAMOVEEXCHANGESUB have no extra controls, so nothing is shown for them.
        /// </summary>
        void update_action_ctrls()
        {
            this.disable_action_ctrls();

            int idx = this.comboBoxDefaultAction.SelectedIndex;
            // -1 means nothing is selected, as in the constructor before set_default_action runs.
            if (idx != -1)
            {
                if (comboBoxDefaultAction.Items[idx].ToString() == resources.DASAQUARANTINE)
                {
                    this.labelQuarantine1.Visible = true;
                    this.labelQuarantine2.Visible = true;
                    this.checkBoxQuarantineReport.Visible = true;
                }
                else if (comboBoxDefaultAction.Items[idx].ToString() == resources.DASAFORWARDEMAIL)
                {
                    this.labelForwardEmail.Visible = true;
                    this.textBoxForwardEmail.Visible = true;
                }
                else if (comboBoxDefaultAction.Items[idx].ToString() == resources.DASASAVEDISK)
                {
                    this.labelSaveDisk.Visible = true;
                    this.buttonSaveDiskSelectFolder.Visible = true;
                    this.textBoxSaveDiskFolder.Visible = true;
                }
                else if (comboBoxDefaultAction.Items[idx].ToString() == resources.DASAMOVEJUNK)
                {
                    this.labelMoveJunk.Visible = true;
                    this.pictureBoxMoveJunk.Visible = true;
                }
            }
        }

        /// <summary>
        /// Four entries are always present. The outer test accepts any ModExch of 1 or more. Within
        /// it, every value except 1 adds DASAMOVEJUNK, and DASAMOVEEXCHANGESUB is added for 1 and
        /// 2, or for 3 and up only when IsMailboxServer is true. Examples: ModExch 1 gives the four
        /// plus DASAMOVEEXCHANGESUB, ModExch 3 on a non-mailbox server gives the four plus
        /// DASAMOVEJUNK, and ModExch 0 gives only the four.
        /// </summary>
        void populate_action_list()
        {
            this.comboBoxDefaultAction.Items.Add(resources.DASAQUARANTINE);

            this.comboBoxDefaultAction.Items.Add(resources.DASAFORWARDEMAIL);
            this.comboBoxDefaultAction.Items.Add(resources.DASASAVEDISK);
            this.comboBoxDefaultAction.Items.Add(resources.DASATAG);

            if (LocalWizardGlobalData.ModExch == 1                       // edge server
                || LocalWizardGlobalData.ModExch == 2               // hub
                || LocalWizardGlobalData.ModExch == 3               // MB 2000
                || LocalWizardGlobalData.ModExch == 4               // MB 2003
                || LocalWizardGlobalData.ModExch >= 5              // MB 2007, 2010 and 2013
                )
            {
                if (LocalWizardGlobalData.ModExch != 1)
                {
                    // JunkMail folder is unavailable on edge server install
                    this.comboBoxDefaultAction.Items.Add(resources.DASAMOVEJUNK);
                }

                if (((LocalWizardGlobalData.ModExch == 3               // MB 2000
                    || LocalWizardGlobalData.ModExch == 4              // MB 2003
                    || LocalWizardGlobalData.ModExch >= 5)             // MB 2007, 2010 and 2013
                    && LocalWizardGlobalData.IsMailboxServer)   // is a mailbox server
                    || (LocalWizardGlobalData.ModExch == 1              // EDGE SERVER
                    || LocalWizardGlobalData.ModExch == 2)              // HUB
                   )
                {
                    // move to Exchange Junk folder on MB servers only or Edge/Hub servers
                    this.comboBoxDefaultAction.Items.Add(resources.DASAMOVEEXCHANGESUB);
                }
            }
        }

        /// <summary>
        /// Called before each selection's controls are shown, so controls from an earlier selection
        /// never stay visible.
        /// </summary>
        void disable_action_ctrls()
        {
            this.labelQuarantine1.Visible = false;
            this.labelQuarantine2.Visible = false;
            this.checkBoxQuarantineReport.Visible = false;

            this.labelSaveDisk.Visible = false;
            this.buttonSaveDiskSelectFolder.Visible = false;
            this.textBoxSaveDiskFolder.Visible = false;

            this.labelForwardEmail.Visible = false;
            this.textBoxForwardEmail.Visible = false;

            this.labelMoveJunk.Visible = false;
            this.pictureBoxMoveJunk.Visible = false;
        }

        private void buttonSaveDiskSelectFolder_Click(object sender, EventArgs e)
        {
            // The dialog opens at the folder currently typed; choosing Cancel leaves the text box
            // unchanged.
            FolderBrowserDialog folderdialog = new FolderBrowserDialog();

            // load the current working path
            folderdialog.SelectedPath = textBoxSaveDiskFolder.Text;

            DialogResult result = folderdialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                textBoxSaveDiskFolder.Text = folderdialog.SelectedPath;
            }
        }

        /// <summary>
        /// Each branch passes a flag number to set_actionflag and sets MoveToExchangeFolder, which
        /// only the DASAMOVEEXCHANGESUB branch sets to true; branches that need input cancel Next
        /// when that input is rejected. Afterwards NewPage is set to E2k7InstallationPage unless
        /// ModExch is 3 or more and MoveToExchangeFolder is true, so only that case goes on to the
        /// following page in order. For example, ModExch 2 with DASAMOVEEXCHANGESUB still jumps.
        /// </summary>
        private void DefaultASActionPage_WizardNext(object sender, WizardPageEventArgs e)
        {
            try
            {
                int idx = comboBoxDefaultAction.SelectedIndex;
                if (idx != -1)
                {
                    if (comboBoxDefaultAction.Items[idx].ToString() == resources.DASAQUARANTINE)
                    {
                        this.set_actionflag(2048, false);
                        this.LocalWizardGlobalData.MoveToExchangeFolder = false;
                        e2k7.hlp.SetIsUserQuarEnabled(this.checkBoxQuarantineReport.Checked);
                    }
                    else if (comboBoxDefaultAction.Items[idx].ToString() == resources.DASAFORWARDEMAIL)
                    {
                        // Whitespace is trimmed for both the check and the stored value, and
                        // validate_email runs only when the trimmed text is non-empty.
                        if ((this.textBoxForwardEmail.Text.Trim().Length > 0)
                            && validate_email(this.textBoxForwardEmail.Text.Trim()))
                        {
                            this.set_actionflag(8, false);
                            this.set_forward_to_email((this.textBoxForwardEmail.Text.Trim()));
                            this.LocalWizardGlobalData.MoveToExchangeFolder = false;
                        }
                        else
                        {
                            MessageBox.Show(resources.DASELECTVALIDEMAIL,
                                resources.WizardHeading,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);

                            e.Cancel = true;
                        }
                    }
                    else if (comboBoxDefaultAction.Items[idx].ToString() == resources.DASASAVEDISK)
                    {
                        // The DirectoryInfo constructor throws on an empty or malformed path. In
                        // that case di stays null, the message is shown once and the existence
                        // check below is skipped.
                        DirectoryInfo di = null;
                        try
                        {
                            di = new DirectoryInfo(this.textBoxSaveDiskFolder.Text.Trim());
                        }
                        catch (Exception)
                        {
                            MessageBox.Show(resources.DASELECTVALIDFOLDER,
                                resources.WizardHeading,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);

                            e.Cancel = true;
                        }

                        if (di != null)
                        {
                            // A well-formed path must also name a folder that already exists; the
                            // folder is not created.
                            if (di.Exists)
                            {
                                this.set_actionflag(2, false);
                                this.set_move_to_folder((this.textBoxSaveDiskFolder.Text.Trim()));
                                this.LocalWizardGlobalData.MoveToExchangeFolder = false;
                            }
                            else
                            {
                                MessageBox.Show(resources.DASELECTVALIDFOLDER, 
                                    resources.WizardHeading,
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Exclamation);

                                e.Cancel = true;
                            }
                        }
                    }
                    else if (comboBoxDefaultAction.Items[idx].ToString() == resources.DASAMOVEJUNK)
                    {
                        // Only this branch passes true, so the newsenders entry is left out of
                        // ApplyHlpAction for it.
                        this.set_actionflag(16, true);
                        this.LocalWizardGlobalData.MoveToExchangeFolder = false;
                    }
                    else if (comboBoxDefaultAction.Items[idx].ToString() == resources.DASAMOVEEXCHANGESUB)
                    {
                        this.set_actionflag(1028, false);
                        this.LocalWizardGlobalData.MoveToExchangeFolder = true;
                    }
                    else if (comboBoxDefaultAction.Items[idx].ToString() == resources.DASATAG)
                    {
                        this.set_actionflag(544, false);
                        this.LocalWizardGlobalData.MoveToExchangeFolder = false;
                    }

                    // optional pages on MB 2003 and higher...
                    if (!(this.LocalWizardGlobalData.ModExch == 3                // MB 2000
                       || this.LocalWizardGlobalData.ModExch == 4               // MB 2003
                       || this.LocalWizardGlobalData.ModExch >= 5)              // MB 2007
                       || !this.LocalWizardGlobalData.MoveToExchangeFolder)
                    {
                        // jump to the "Ready to install" page
                        e.NewPage = "E2k7InstallationPage";
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: DefaultASActionPage: " + ex.Message, CATEGORY);
            }
        }

        /// <summary>
        /// Applies the flag to every filter name in ApplyHlpAction; ignore_newsenders true drops
        /// the newsenders entry.
        /// </summary>
        private void set_actionflag(int flag, bool ignore_newsenders)
        {
            ApplyHlpAction(e2k7.hlp.SetActionFlag, flag, ignore_newsenders);
        }

        /// <summary>
        /// Applies the same folder path to every filter name in ApplyHlpAction, including
        /// newsenders.
        /// </summary>
        private void set_move_to_folder(string val)
        {
            ApplyHlpAction(e2k7.hlp.SetMoveToFolder, val);
        }

        /// <summary>
        /// Applies the same address to every filter name in ApplyHlpAction, including newsenders.
        /// </summary>
        private void set_forward_to_email(string val)
        {
            ApplyHlpAction(e2k7.hlp.SetForwardToEmail, val);
        }

        /// <summary>
        /// Calls the given setter once for each filter name with the same value: 13 calls normally,
        /// or 12 when ignoreNewSenders is true because newsenders is skipped. The string setters
        /// use the default false, so they always make all 13 calls.
        /// </summary>
        private static void ApplyHlpAction<T>(Action<string, T> hlpAction, T newValue, bool ignoreNewSenders = false) {
            
            hlpAction("antispam1", newValue);
            hlpAction("antispam2", newValue);
            hlpAction("blacklist", newValue);
            hlpAction("dnsbl", newValue);
            hlpAction("mailware", newValue);
            
            if (!ignoreNewSenders)
                hlpAction("newsenders", newValue);
            
            hlpAction("purbl", newValue);
            hlpAction("spamscore", newValue);
            hlpAction("spf", newValue);
            hlpAction("surbl", newValue);
            hlpAction("antispoofing", newValue);
            hlpAction("ipblocklist", newValue);
            hlpAction("languagedetection", newValue);
        }

        private void DefaultASActionPage_QueryCancel(object sender, CancelEventArgs e)
        {
            // The second button (No) is the default, so pressing Enter keeps the wizard open; only
            // an explicit Yes lets the cancel go ahead.
            if (DialogResult.Yes != MessageBox.Show(resources.WantToQuit, resources.WizardHeading, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2))
            {
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }

        /// <summary>
        /// Matches exactly one @ with at least one non-whitespace character on each side and
        /// nothing else: "a@b" passes, while "a@b@c" and "a b@c" fail. The regex is built once per
        /// page and compiled.
        /// </summary>
        readonly Regex emailRegex = new Regex(@"^[^@\s]+@[^@\s]+$", RegexOptions.Compiled);
        bool validate_email(string email)
        {
            return this.emailRegex.IsMatch(email);
        }

        /// <summary>
        /// In silent mode Next is clicked at once, so DefaultASActionPage_WizardNext runs with the
        /// entry set_default_action chose and applies it without user input.
        /// </summary>
        void DefaultASActionPage_SetActive(object sender, CancelEventArgs e)
        {
            if (LocalWizardGlobalData.IsWizardSilent)
            {
                GetWizard().NextButton.PerformClick();
            }
        }
    }
}
