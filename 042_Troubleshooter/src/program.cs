using System;
using System.Reflection;
using System.Resources;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Wizard.UI;
using LANDETRO.Common.Win.Localization;
using Microsoft.Win32;

using ProductSpecific;

namespace Troubleshooter
{
	public class program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();

			// Create some stuff to hold our variables
			GlobalData WizardGlobalData = new GlobalData();
			WizardGlobalData.MyAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			WizardGlobalData.MyManager = new System.Resources.ResourceManager("Troubleshooter.resources", WizardGlobalData.MyAssembly);
			WizardGlobalData.TroubleShooterPath = Environment.CurrentDirectory;
			WizardGlobalData.SupportFolderPath = WizardGlobalData.TroubleShooterPath + @"\support"; 

			// Variable to hold the results of the Support Folder Cleardown
			bool SupportFolderOK = false;

			// clear down and re-create the support folder

			try
			{
				if(System.IO.Directory.Exists(WizardGlobalData.SupportFolderPath))
				{

					// Remove hidden and readonly attribs for directory, sub-folders and contents
					try
					{
						System.Diagnostics.Process objProcess = new System.Diagnostics.Process();
						objProcess.StartInfo.CreateNoWindow = true;
						objProcess.StartInfo.FileName = "attrib";
						objProcess.StartInfo.Arguments = "-r -h \"" + WizardGlobalData.SupportFolderPath + @"\*.*"" /S /D";
						objProcess.StartInfo.UseShellExecute = false;
						objProcess.StartInfo.RedirectStandardOutput = true;
						objProcess.Start();
						objProcess.StandardOutput.ReadToEnd();
						objProcess.Close();
					}
					catch(System.Exception)
					{
					}

					System.IO.Directory.Delete(WizardGlobalData.SupportFolderPath, true);
				}

				System.IO.Directory.CreateDirectory(WizardGlobalData.SupportFolderPath);
				SupportFolderOK = true;
			}
			catch(System.Exception)
			{
				LANDETRO.Common.Win.Localization.MessageBox.Show((IWin32Window)null, WizardGlobalData.MyManager.GetString("Support Folder Not Free"), WizardGlobalData.MyManager.GetString("Wizard Heading"),MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// Variables to load the Troublecfg XML file into
			bool XMLConfigLoadedOK = false;
			string UseKey = "";
			string SuiteKey = "";

			try
			{
				XmlValidatingReader v = new XmlValidatingReader(new XmlTextReader("troublecfg.xml"));
				v.ValidationType = ValidationType.None;
				v.EntityHandling = EntityHandling.ExpandEntities;
				v.XmlResolver = null;

				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				try
				{
					doc.Load(v);
				}
				finally
				{
					v.Close();
				}

				UseKey = doc.SelectSingleNode("//Classes//usekey").InnerText;
				SuiteKey = doc.SelectSingleNode("//Classes//suitekey").InnerText;

				//if it is 64 bit OS

				if (IntPtr.Size.ToString()=="8")
				{
					UseKey = UseKey.Replace(@"SOFTWARE","SOFTWARE\\Wow6432Node");
					SuiteKey = SuiteKey.Replace(@"SOFTWARE","SOFTWARE\\Wow6432Node");
				}

				XMLConfigLoadedOK = true;
			}
			catch(System.Exception)
			{
				LANDETRO.Common.Win.Localization.MessageBox.Show((IWin32Window)null, WizardGlobalData.MyManager.GetString("XML Configuration Load Error"), WizardGlobalData.MyManager.GetString("Wizard Heading"),MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// Check for the product directory existance
			RegistryKey key;
			bool ProductExists = false;

			try
			{
				// Get the product path
				key = Registry.LocalMachine.OpenSubKey(UseKey);
				WizardGlobalData.ProductPath = key.GetValue("path").ToString();
				key.Close();
				if(!WizardGlobalData.ProductPath.EndsWith(@"\"))
				{
					WizardGlobalData.ProductPath += @"\";
				}


				// Get the suite path
				key = Registry.LocalMachine.OpenSubKey(SuiteKey);
				WizardGlobalData.SuitePath = key.GetValue("path").ToString();
				key.Close();
				if(!WizardGlobalData.SuitePath.EndsWith(@"\"))
				{
					WizardGlobalData.SuitePath += @"\";
				}

				ProductExists = true;
			}
				// Product does not exist so show a message
				// and then exit this application

			catch(System.Exception)
			{
				LANDETRO.Common.Win.Localization.MessageBox.Show((IWin32Window)null, WizardGlobalData.MyManager.GetString("Product Not Installed"), WizardGlobalData.MyManager.GetString("Wizard Heading"),MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// only continue if all initialisation is OK
			if (SupportFolderOK)
			{

				if (XMLConfigLoadedOK)
				{
					if (ProductExists)
					{

						string appLanguage = string.Empty;

						QuestionsManager.GetProductKey(ref WizardGlobalData);

						LocalizationProvider localization = new LocalizationProvider();
						#region the line can be disabled if you want to have only one language across your product
						localization.ApplyCulture("MailEssentials", "en-EN", LocalizationOrder.VariableFirst);
						#endregion

						//get language to use ini wizard sheet
						appLanguage = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
						if (args != null && args.Length > 0)
						{
							Dictionary<string, string> commandLine = new Dictionary<string, string>();
							string parameterValue = string.Empty;
							string parameterName;
							for (int i = 0; i < args.Length; i++)
							{
								if (args[i].StartsWith("/") || args[i].StartsWith("-"))
								{
									parameterName = args[i].TrimStart(new char[] { '/', '-' }).ToLower();
									if (i + 1 < args.Length)
									{
										if (args[i + 1].StartsWith("/") || args[i + 1].StartsWith("-"))
											parameterValue = string.Empty;
										else
										{
											parameterValue = args[i + 1];
											i++;
										}
									}
									commandLine[parameterName] = parameterValue;
								}
								else
								{
									throw new ArgumentException(string.Format("Invalid input parameter '{0}' in command line arguments.", args[i]));
								}
							}
						}
						// Create a new Wizard
						WizardSheet Wheel = new WizardSheet(appLanguage, WizardGlobalData.ProductRegKey);

						Wheel.Text = WizardGlobalData.MyManager.GetString("Wizard Heading");

						// Add a soft popup icon for the top left corner of the Wizard and the parent form
						Wheel.Icon = (System.Drawing.Icon) WizardGlobalData.MyManager.GetObject("Application Icon");
			
						// Create questions manager to load and manage the questions (pages)
						QuestionsManager QuestionCatalog = new QuestionsManager(ref WizardGlobalData);
			
						// Add pages in desired order:
						// 1. Welcome Page
						Wheel.Pages.Add(new WelcomePage(ref WizardGlobalData));
			
						// 2. Add question pages (from question class)
						foreach(InternalWizardPage QuestionPage in QuestionCatalog.QuestionPages)
						{
							Wheel.Pages.Add(QuestionPage);
						}
			
						// 3. System Information Collection Status Page (transparent background)
						Wheel.Pages.Add(new SystemInformation(ref WizardGlobalData));

						// 4. Complete Page (transparent background)
						Wheel.Pages.Add(new CompletePage(ref WizardGlobalData));
			
						// Overwrite the Button Text with the localized text
						Wheel.BackButton.Text = WizardGlobalData.MyManager.GetString("Back Button");
						Wheel.NextButton.Text = WizardGlobalData.MyManager.GetString("Next Button");
						Wheel.FinishButton.Text = WizardGlobalData.MyManager.GetString("Finish Button");
						Wheel.CancelButton.Text = WizardGlobalData.MyManager.GetString("Cancel Button");

						// Kick start this baby!
						Application.Run(Wheel);
					}
				}
			}
		}
	}
}
