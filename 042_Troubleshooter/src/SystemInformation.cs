using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using System.Text;
using System.Xml;
using System.DirectoryServices;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;
using ICSharpCode.SharpZipLib.Zip;
using LANDETRO.Common.Win.Localization;

using Wizard.UI;

using System.Management;
using System.Management.Automation;


namespace Troubleshooter
{
	/// <summary>
	/// Wizard page that collects system information into the support folder.
	/// </summary>
	public partial class SystemInformation : Wizard.UI.InternalWizardPage
	{
		private System.Windows.Forms.CheckedListBox DataCollectionList;
		private System.Windows.Forms.Label lblInformationToCollect;
		private System.Windows.Forms.Label lblMoreInformation;
		private System.Windows.Forms.TextBox txtMoreInformation;
		private System.Windows.Forms.ProgressBar progressBar1;
		private GlobalData LocalWizardGlobalData;
		private volatile bool WorkerThreadFinished;
		private volatile bool TroubleShooterQuiting;
		private volatile bool CollectingMSInfo;

		private delegate void myperformstepdelegate();
		private delegate void CheckStateChangeDelegate(int Count);
		private delegate void ScrollListboxDelegate(int count);

		private enum WinOSES
		{
			Win31 = 0,
			Win95,
			Win98,
			WinME,
			WinNT351,
			WinNT40,
			Win2K,
			WinXP,
			Win2K3,
			WinCE,
			Unknown
		}

		private string EI;
		private string OSI;
		private string RPI;
		private string SI;
		private string NI;
		private string CF;
		private string CRS;
		private string CEL;
		private string COI;
		private string PLI;
		private string IIS;
		private string DNFI;
		private string FLRLA;
		private string PSI;

		delegate void SetWizardButtonsDelegate();

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;


		#region Constructor & Dispose
		/// <summary>
		/// 
		/// </summary>
		public SystemInformation(ref GlobalData WizardGlobalData)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Store the global data object locally to use from within this page
			LocalWizardGlobalData = WizardGlobalData;

			// Set the page info from the languages file
			wizardBanner1.LogoGraphic = (Image) LocalWizardGlobalData.MyManager.GetObject("Logo Graphic");
			wizardBanner1.Title = LocalWizardGlobalData.MyManager.GetString("System Information Title");
			wizardBanner1.Subtitle= LocalWizardGlobalData.MyManager.GetString("System Information Subtitle");

			lblInformationToCollect.Text = LocalWizardGlobalData.MyManager.GetString("Information To Collect Note");
			lblMoreInformation.Text = LocalWizardGlobalData.MyManager.GetString("More Information");

			WorkerThreadFinished = false;
			TroubleShooterQuiting = false;
			CollectingMSInfo = false;
		}
		/// <summary>
		/// 
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.DataCollectionList = new System.Windows.Forms.CheckedListBox();
			this.lblInformationToCollect = new System.Windows.Forms.Label();
			this.lblMoreInformation = new System.Windows.Forms.Label();
			this.txtMoreInformation = new System.Windows.Forms.TextBox();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// wizardBanner1
			// 
			this.wizardBanner1.Name = "wizardBanner1";
			// 
			// DataCollectionList
			// 
			this.DataCollectionList.Location = new System.Drawing.Point(24, 88);
			this.DataCollectionList.Name = "DataCollectionList";
			this.DataCollectionList.SelectionMode = System.Windows.Forms.SelectionMode.None;
			this.DataCollectionList.Size = new System.Drawing.Size(448, 79);
			this.DataCollectionList.TabIndex = 2;
			this.DataCollectionList.TabStop = false;
			// 
			// lblInformationToCollect
			// 
			this.lblInformationToCollect.BackColor = System.Drawing.SystemColors.Control;
			this.lblInformationToCollect.Location = new System.Drawing.Point(24, 72);
			this.lblInformationToCollect.Name = "lblInformationToCollect";
			this.lblInformationToCollect.Size = new System.Drawing.Size(448, 16);
			this.lblInformationToCollect.TabIndex = 3;
			this.lblInformationToCollect.Text = "information collected";
			// 
			// lblMoreInformation
			// 
			this.lblMoreInformation.BackColor = System.Drawing.SystemColors.Control;
			this.lblMoreInformation.Location = new System.Drawing.Point(24, 200);
			this.lblMoreInformation.Name = "lblMoreInformation";
			this.lblMoreInformation.Size = new System.Drawing.Size(448, 32);
			this.lblMoreInformation.TabIndex = 4;
			this.lblMoreInformation.Text = "more configuration information";
			// 
			// txtMoreInformation
			// 
			this.txtMoreInformation.AcceptsReturn = true;
			this.txtMoreInformation.Location = new System.Drawing.Point(24, 232);
			this.txtMoreInformation.Multiline = true;
			this.txtMoreInformation.Name = "txtMoreInformation";
			this.txtMoreInformation.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtMoreInformation.Size = new System.Drawing.Size(448, 72);
			this.txtMoreInformation.TabIndex = 5;
			this.txtMoreInformation.Text = "";
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(24, 176);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(448, 12);
			this.progressBar1.TabIndex = 6;
			this.progressBar1.Value = 50;
			// 
			// SystemInformation
			// 
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.txtMoreInformation);
			this.Controls.Add(this.lblInformationToCollect);
			this.Controls.Add(this.DataCollectionList);
			this.Controls.Add(this.lblMoreInformation);
			this.Name = "SystemInformation";
			this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.SystemInformation_WizardNext);
			this.SetActive += new System.ComponentModel.CancelEventHandler(this.SystemInformation_SetActive);
			this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.SystemInformation_QueryCancel);
			this.Controls.SetChildIndex(this.wizardBanner1, 0);
			this.Controls.SetChildIndex(this.lblMoreInformation, 0);
			this.Controls.SetChildIndex(this.DataCollectionList, 0);
			this.Controls.SetChildIndex(this.lblInformationToCollect, 0);
			this.Controls.SetChildIndex(this.txtMoreInformation, 0);
			this.Controls.SetChildIndex(this.progressBar1, 0);
			this.ResumeLayout(false);

		}
		#endregion

		private void progressbar1_performstep()
		{
			this.progressBar1.PerformStep();
		}

		private void CheckStateChange(int Count)
		{
			this.DataCollectionList.SetItemCheckState(Count, CheckState.Checked);
		}

		private void ScrollListBox(int Count)
		{
			this.DataCollectionList.TopIndex = Count-3;
		}

		#region Wizard Events
		private void SetButtons()
		{
			base.SetWizardButtons(Wizard.UI.WizardButtons.Back | Wizard.UI.WizardButtons.Cancel | Wizard.UI.WizardButtons.Next);

			this.ParentForm.Cursor = Cursors.Arrow;

			WorkerThreadFinished = true;

			WizardSheet Work = (WizardSheet) this.ParentForm;
			
			Work.NextButton.Invoke(new MethodInvoker(this.ClickTheNextButton));
		}

		/// <summary>
		/// 
		/// </summary>
		private void SystemInformation_QueryCancel(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Show a exit confirm dialog
			if (DialogResult.Yes == LANDETRO.Common.Win.Localization.MessageBox.Show(null, LocalWizardGlobalData.MyManager.GetString("Want To Quit"), LocalWizardGlobalData.MyManager.GetString("Wizard Heading"), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) )
			{
				if (WorkerThreadFinished == false)
				{
					TroubleShooterQuiting = true;

					while (CollectingMSInfo == true)
					{
						// Keep handling messages so calls from the worker thread can complete
						Application.DoEvents();
						//sleep a bit
						System.Threading.Thread.Sleep(100);
					}
				}
					e.Cancel = false;
			}
			else
				e.Cancel = true;
		}

		/// <summary>
		/// 
		/// </summary>
		private void SystemInformation_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
		{
			base.SetWizardButtons(Wizard.UI.WizardButtons.Back | Wizard.UI.WizardButtons.Cancel | Wizard.UI.WizardButtons.Next);

			// Set the progress bar
			this.progressBar1.Visible = false;
			this.progressBar1.Value = 0;
			this.progressBar1.Step = 1;
			this.progressBar1.Minimum = 0;
			this.progressBar1.Maximum = 0;

			WorkerThreadFinished = false;
			TroubleShooterQuiting = false;
			CollectingMSInfo = false;

			// Add all the categories to the scrolling list and find out how many data collection steps there are
			this.DataCollectionList.Items.Clear();
			XmlDocument XmlDoc = ReadXmlFile("troublecfg.xml");
			foreach (XmlNode ClassElement in XmlDoc.SelectNodes("//Classes//Class"))
			{
				this.DataCollectionList.Items.Add(LocalWizardGlobalData.MyManager.GetString(ClassElement.SelectSingleNode("Heading").InnerText), CheckState.Unchecked);

				foreach (XmlNode ClassSubElement in ClassElement.SelectNodes("item"))
				{
					this.progressBar1.Maximum = this.progressBar1.Maximum + 1;
				}
			}

			// Clean out the output string variables
			OutputInformation = "";

			// Open up the output file and write the beginning of the file
			using (StreamWriter sw = File.CreateText(LocalWizardGlobalData.SupportFolderPath + @"\troubleshooter.txt"))
			{
				string OutputString;
				OutputString = String.Format("{0} - {1} {2}\r\n\r\n",
					LocalWizardGlobalData.MyManager.GetString("Wizard Heading"), 
					DateTime.Now.ToLongDateString(),
					DateTime.Now.ToShortTimeString()
					);

				// Write the heading and date/time to the file
				sw.Write(OutputString);
			
				// Write all the answers from the wizard to the file
				for(int i = 1; i < ((WizardSheet)this.ParentForm).Pages.Count - 1; i++)
				{
					sw.Write(((InternalWizardPage)((WizardSheet)this.ParentForm).Pages[i]).AnswersString);
				}
			
				sw.Flush();
				sw.Close();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		private void SystemInformation_WizardNext(object sender, Wizard.UI.WizardPageEventArgs e)
		{
			if(WorkerThreadFinished == false)
			{

				this.ParentForm.Cursor = Cursors.WaitCursor;

				// We dont want to have them go back
				base.SetWizardButtons(Wizard.UI.WizardButtons.Cancel);

				// Enable the Progress bar
				this.progressBar1.Visible = true;

				Thread OSThread = new Thread(new ThreadStart(GatherSystemInformation));
				OSThread.IsBackground = true; 
				OSThread.Start();

				e.Cancel = true;
			}
			else
			{
				FillTheOutputString();

				//create the zip so when we email, we have our internal zip already
				ZipFolder(LocalWizardGlobalData.SupportFolderPath, true);
			}
		}

		private void GatherSystemInformation()
		{
			try
			{
				WorkerThreadFinished = false;

				// Create file listing for building system
				try
				{
					GenerateFileList();
				}
				catch { }
				// Read in the class/data elements from the xml file

				XmlDocument XmlDoc = ReadXmlFile("troublecfg.xml");

				// Open up the output stream for writing
				using (StreamWriter sw = File.AppendText(LocalWizardGlobalData.SupportFolderPath + @"\troubleshooter.txt"))
				{

				
					sw.Write("\r\n"); 
					sw.Flush();

					int Count = 0;
					// Loop through all of the headings/data elements selecting the data typesclass/data elements from the class
					foreach (XmlNode ClassElement in XmlDoc.SelectNodes("//Classes//Class"))
					{
						string Heading = ClassElement.SelectSingleNode("Heading").InnerText;

						//Here we can add C# code to handle processing each section and sending it to the output string
						switch (Heading)
						{
							case "EI":
								CollectEI(ClassElement, sw);
								break;
							case "OSI":
								CollectOSI(ClassElement, sw);
								break;
							case "RPI":
								CollectRPI(ClassElement, sw);
								break;
							case "SI":
								CollectSI(ClassElement, sw);
								break;
							case "NI":
								CollectNI(ClassElement, sw);
								break;
							case "CF":
								CollectCF(ClassElement, sw);
								break;
							case "CRS":
								CollectCRS(ClassElement, sw);
								break;
							case "CEL":
								CollectCEL(ClassElement, sw);
								break;
							case "COI":
								CollectCOI(ClassElement, sw);
								break;
							case "IIS":
								CollectIIS(ClassElement, sw);
								break;
							case "DNFI":
								CollectDNFI(ClassElement, sw);
								break;
							case "FLRLA":
								CollectFLRLA(ClassElement, sw);
								break;
							case "PSI":
								try
								{
									CollectPSI(ClassElement, sw);
								}catch{}
								break;
								
						}

						if(Count > 3)
							this.Invoke(new ScrollListboxDelegate(ScrollListBox),Count); 

						this.Invoke(new CheckStateChangeDelegate(CheckStateChange),Count);

						Count++;
						
					}


					sw.Flush();
					sw.Close();

				}

					this.Invoke(new SetWizardButtonsDelegate(SetButtons));
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Error in GatherSystemInformation - " + ex);
			}
		}


		public void ZipFolder(string basePath, bool deleteAfter)
		{
			string path = "";

			bool foundVacantPath = false;
			string repeater = "";

			while(foundVacantPath == false)
			{
				path = string.Format("{0}{1}-{2}-{3}{4}.zip", basePath.ToLower().Replace("support", ""), LocalWizardGlobalData.GetVariable("CaseNumber"), LocalWizardGlobalData.GetVariable("Company"), DateTime.Now.ToString("yyyyMMdd-hhmm"), repeater);

				if(!System.IO.File.Exists(path))
				{
					foundVacantPath = true;
				}
				else
				{
					repeater += "_2";
				}
			}
			
			LocalWizardGlobalData.SetVariable("ZipPath", path);

			ICSharpCode.SharpZipLib.Zip.FastZip fz = new ICSharpCode.SharpZipLib.Zip.FastZip();
			fz.CreateZip(path, basePath, true, "");
		}

		#endregion

		#region Collection Methods

		private void CollectEI(XmlNode ClassSubElement, StreamWriter sw)
		{
			// Set the output string
			EI = "";
			// Set the headings

			EI += "\r\n";
			EI += "==============================================================================\r\n";
			EI += "Environment Information\r\n";
			EI += "==============================================================================\r\n";
			EI += "\r\n";

			foreach (XmlNode ClassSubSubElement in ClassSubElement.SelectNodes("item"))
			{
				foreach (XmlNode KeyElement in ClassSubSubElement.SelectNodes("key"))
				{
					string Heading = KeyElement.InnerText;
					int iClicked = Convert.ToInt32(KeyElement.Attributes["checked"].Value, 10);

					if (iClicked == 1)
					{
						// Need to do this since we have an exception while using it
						try
						{
							string Returned = Environment.GetEnvironmentVariable (Heading).ToString();
							EI += String.Format("[{0,-26}] :: [{1}]\r\n", Heading, Returned);
						}
						catch (Exception)
						{
							EI += String.Format("[{0,-26}] :: [Environment information lookup failed]\r\n", Heading);
						}

						// IF we are unable to even get "COMPUTERNAME" then this will be a best effort exception
					}
				}

				this.Invoke(new myperformstepdelegate(progressbar1_performstep));
			}

			// Carrage returns
			EI += "\r\n";
			EI += "\r\n";
			
			sw.Write(EI);
			sw.Flush();
		}


		private void CollectOSI(XmlNode ClassSubElement, StreamWriter sw)
		{
			// Set the output string
			OSI = "";
			// Set the headings

			OSI += "\r\n";
			OSI += "==============================================================================\r\n";
			OSI += "Operating System Information\r\n";
			OSI += "==============================================================================\r\n";
			OSI += "\r\n";

			foreach (XmlNode WMIElement in ClassSubElement.SelectNodes("item"))
			{
				// Pull out the displaylabel, namespace, key and the checked status
				string DisplayLabel = WMIElement.SelectSingleNode("displaylabel").InnerText.ToString();
				string Namespace = WMIElement.SelectSingleNode("namespace").InnerText.ToString();
				string Key = WMIElement.SelectSingleNode("key").InnerText.ToString();
				int bChecked = int.Parse(WMIElement.SelectSingleNode("checked").InnerText.ToString());
				int numRows = int.Parse(WMIElement.SelectSingleNode("numRows").InnerText.ToString());

				// Write the DisplayLabel to our output file
				OSI += DisplayLabel + "\r\n\r\n";

				if (bChecked == 1)
				{

					// Do the WMI query
					try
					{
						ManagementScope Scope = new ManagementScope();
						Scope.Path = new ManagementPath(Namespace);

						ObjectQuery Query = new ObjectQuery(Key);
						ManagementObjectSearcher OS_Searcher = new ManagementObjectSearcher(Scope, Query);
						OS_Searcher.Options.ReturnImmediately = true;

						ManagementObjectCollection RetObjects = OS_Searcher.Get();

						int TestCounter = 0;

						foreach(ManagementObject Res in RetObjects)
						{
							TestCounter++;
							if ((numRows > 0) && (TestCounter > numRows))
								break;
						
							// The WMI Object we were passed is <item> so we should have whatever number of properties to loop thru here
							try
							{
								foreach (XmlNode PropertyNode in WMIElement.SelectNodes("property"))
								{
									OSI += String.Format("[{0,-26}] :: ", PropertyNode.InnerText);


									try
									{
										object objTemp = Res[PropertyNode.InnerText];

										if(objTemp != null)
										{
											DateTime dtCompare = new DateTime(System.Convert.ToInt64(4545));
											if(objTemp.GetType()==dtCompare.GetType()) //then we know that the object is a DateTime
											{
												// Then this is InstallDate or TimeZone
												OSI += String.Format("[{0:F}]\r\n", objTemp.ToString());
											}
											else
											{
												OSI += String.Format("[{0}]\r\n", objTemp.ToString());
											}
										}
										else
										{
											OSI += String.Format("[Null value]\r\n");
										}
										
									}
									catch(Exception)
									{
										OSI += String.Format("[n/a]\r\n");
									}


								}
							}
							catch (Exception)
							{
								OSI += String.Format("[n/a]\r\n");
							}


							// Carrage return
							OSI += String.Format("\r\n");
						}

					}
					catch (Exception)
					{
						OSI += String.Format("WMI Query failed.");
					}
				}

				this.Invoke(new myperformstepdelegate(progressbar1_performstep));

				// END OF OSI DATA
				
				OSI += "==============================================================================\r\n\r\n";
			}

			// Carrage returns
			OSI += "\r\n";
			OSI += "\r\n";
			
			sw.Write(OSI);
			sw.Flush();
		}


		private void CollectRPI(XmlNode ClassSubElement, StreamWriter sw)
		{
			// Set the output string
			RPI = "";
			// Set the headings

			RPI += "\r\n";
			RPI += "==============================================================================\r\n";
			RPI += "Running Processes Information\r\n";
			RPI += "==============================================================================\r\n";
			RPI += "\r\n";

			foreach (XmlNode WMIElement in ClassSubElement.SelectNodes("item"))
			{

				// Pull out the displaylabel, namespace, key and the checked status
				string DisplayLabel = WMIElement.SelectSingleNode("displaylabel").InnerText.ToString();
				string Key = WMIElement.SelectSingleNode("key").InnerText.ToString();
				int bChecked = int.Parse(WMIElement.SelectSingleNode("checked").InnerText.ToString());
				int numRows = int.Parse(WMIElement.SelectSingleNode("numRows").InnerText.ToString());


				if (bChecked == 1)
				{
					// Do the WMI query
					try
					{
						ManagementScope Scope = new ManagementScope();
						ObjectQuery Query = new ObjectQuery(Key);
						ManagementObjectSearcher Process_Searcher = new ManagementObjectSearcher(Scope, Query);
						Process_Searcher.Options.ReturnImmediately = true;

						ManagementObjectCollection RetObjects = Process_Searcher.Get();

						int TestCounter = 0;

						string SHORTHEADERS="";
						string SHORTVALUES="";
						string LONGORWRAPVALUES="";

						foreach(ManagementObject Res in RetObjects)
						{
							TestCounter++;
							if ((numRows > 0) && (TestCounter > numRows))
								break;
						
							// The WMI Object we were passed is <item> so we should have whatever number of properties to loop thru here
							try
							{
								foreach (XmlNode PropertyNode in WMIElement.SelectNodes("property"))
								{
									// We need to test this here:
									// - If a property Key is either CommandLine or ExecutablePath then we want to move those to the end of the file
									// - We want to format similar to .NET Config Util as the output can mess up the format if left as is
									// If numRows==0, then format normally
									// If numRows>0 then we need to throw anything remaining over numRows away

									bool bExtraInfo = false;

									// Check to see if we have a command to move the extra data...
									if (((PropertyNode.InnerText == "CommandLine") || (PropertyNode.InnerText == "ExecutablePath")))
									{
										bExtraInfo = true;
									}

									// Setting up the headers for this data
									if ((TestCounter == 1) && (!bExtraInfo))
									{
										SHORTHEADERS += String.Format("{0,19}", PropertyNode.InnerText);
									}

									try
									{
										object objTemp = Res[PropertyNode.InnerText];


										if(objTemp != null)
										{
											DateTime dtCompare = new DateTime(System.Convert.ToInt64(4545));
											
											// For the object type, we want to check and find out if we have a command line output...
											if(objTemp.GetType()==dtCompare.GetType()) //then we know that the object is a DateTime
											{
												// Then this is InstallDate or TimeZone
												if (bExtraInfo)
												{
													LONGORWRAPVALUES += String.Format("{0,-21} :: {1:F}\r\n", PropertyNode.InnerText,  objTemp.ToString());
												}
												else
												{
													SHORTVALUES += String.Format("{0,19:F}", objTemp.ToString());
												}


											}
											else
											{
												// Check to see if this is a long string...
												if (bExtraInfo)
												{
													LONGORWRAPVALUES += String.Format("{0,-21} :: {1}\r\n",PropertyNode.InnerText,  objTemp.ToString());
												}
												else
												{
													SHORTVALUES += String.Format("{0,19}", objTemp.ToString());
												}
											}
										}
										else
										{
											if (bExtraInfo)
											{
												LONGORWRAPVALUES += String.Format("{0,-21} :: Null value\r\n",PropertyNode.InnerText);
											}
											else
											{
												SHORTVALUES += String.Format("{0,19}", "Null value");
											}
										}
										
									}
									catch(Exception)
									{
										if (bExtraInfo)
										{
											LONGORWRAPVALUES += String.Format("{0,-21} :: n/a\r\n",PropertyNode.InnerText);
										}
										else
										{
											SHORTVALUES += String.Format("{0,19}", "n/a");
										}
									
									}


								}
							}
							catch (Exception)
							{
								RPI += "[n/a]\r\n";
							}

							SHORTVALUES += "\r\n";

							
						}
						// We will put our data onto the output string here..
						
						//First the headers
						RPI += SHORTHEADERS + "\r\n";
						RPI += SHORTVALUES + "\r\n";
						RPI += LONGORWRAPVALUES+"\r\n";
					}
					catch (Exception)
					{
						RPI += "WMI Query failed.";
					}
				}
			

				this.Invoke(new myperformstepdelegate(progressbar1_performstep));



			}

			// Carrage returns
			RPI += "\r\n";
			RPI += "\r\n";
			
			sw.Write(RPI);
			sw.Flush();
		}


		private WinOSES WhatOS()
		{
			// Get which OS we are using
			switch (System.Environment.OSVersion.Platform)
			{
				case PlatformID.Win32S:
					return WinOSES.Win31;

				case PlatformID.Win32Windows:
					// Win95 is 4.0, MinorVersion .00
					// Win98 is 4.10
					// WinME is 4.90
					// Default to something we havent seen before
					switch (System.Environment.OSVersion.Version.Minor)
					{
						case 0:
							return WinOSES.Win95;

						case 10:
							return WinOSES.Win98;

						case 90:
							return WinOSES.WinME;

						default:
							return WinOSES.Unknown;
					}

				case PlatformID.Win32NT:
					switch (System.Environment.OSVersion.Version.Major)
					{
						// Win NT has a 3,4,or 5 for the major version # and the minor version # will also vary
						case 3:
							return WinOSES.WinNT351;
					         
						case 4:
							return WinOSES.WinNT40;
				
						case 5:
							switch (System.Environment.OSVersion.Version.Minor)
							{
								case 0:
									return WinOSES.Win2K;

								case 1:
									return WinOSES.WinXP;

								case 2:
									return WinOSES.Win2K3;
							}
							break;

						default:
							return WinOSES.Unknown;
					}
					break;

				case PlatformID.WinCE:
					return WinOSES.WinCE;

				default:
					return WinOSES.Unknown;
			}
			return WinOSES.Unknown;
		}


		private void CollectSI(XmlNode ClassSubElement, StreamWriter sw)
		{
			// Set the output string
			SI = "";
			// Set the headings

			SI += "\r\n";
			SI += "==============================================================================\r\n";
			SI += "Microsoft System Information\r\n";
			SI += "==============================================================================\r\n";
			SI += "\r\n";

			CollectingMSInfo = true;

			foreach (XmlNode MSInfoElement in ClassSubElement.SelectNodes("item"))
			{
				// Pull out the input and output params
				string OutputFile = MSInfoElement.SelectSingleNode("output").InnerText.ToString();
				string Params = MSInfoElement.SelectSingleNode("params").InnerText.ToString();
				
				// We need to see if the platform key exists before we look
				bool bPlatformCheck = true;
				try
				{
					string OSPlatform = MSInfoElement.SelectSingleNode("platform").InnerText.ToString();
					if (OSPlatform.CompareTo(WhatOS().ToString()) != 0)
					{
						bPlatformCheck = false;
					}
				}
				catch (Exception)
				{
					//If there is no key then we default to true for this item
					string OSPlatform = "";
				}

				bool iReturn = true;

				if (bPlatformCheck)
				{
					try
					{
						int TimeLimit = 480000;

						// Call the external program, Shut it down if we are exiting
						string Command = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles) + @"\Microsoft Shared\MSInfo\msinfo32";
						using (Process Program = new Process())
						{
							Program.StartInfo.CreateNoWindow = true;
							Program.StartInfo.WorkingDirectory = LocalWizardGlobalData.SupportFolderPath;
							Program.StartInfo.FileName = Command;
							Program.StartInfo.Arguments = Params;
							Program.Start();

							int Waited = 0;
							while (!Program.WaitForExit(1000) && !TroubleShooterQuiting && Waited < TimeLimit)
							{
								Waited += 1000;
							}
							if(!Program.HasExited)
							{
								Program.Kill();
								CollectingMSInfo = false;
							}
						}
					}
					catch (Exception)
					{
						iReturn = false;
					}
					
					if(TroubleShooterQuiting)
					{
						break;
					}
					else
					{
						if (iReturn)
						{
							SI += String.Format("\r\nSuccessfully executed [{0}]\r\nOutput file [{1}]\r\n",  Params, OutputFile);
						}
						else
						{
							SI += String.Format("\r\nFailed to execute [{0}]\r\nOutput file [{1}]\r\n",  Params, OutputFile);
						}
					}

				}
				this.Invoke(new myperformstepdelegate(progressbar1_performstep));
			}

			CollectingMSInfo = false;

			// Carrage returns
			SI += "\r\n";
			SI += "\r\n";

			sw.Write(SI);
			sw.Flush();
		}

		private void CollectNI(XmlNode ClassSubElement, StreamWriter sw)
		{
			// This subroutine will chase down information from Network Configuration side

			// Set the output string
			NI = "";
			// Set the headings

			NI += "\r\n";
			NI += "==============================================================================\r\n";
			NI += "Network Information\r\n";
			NI += "==============================================================================\r\n";
			NI += "\r\n";

			foreach (XmlNode NetStatElement in ClassSubElement.SelectNodes("item"))
			{
				// Pull out the input and output params
				string Command = NetStatElement.SelectSingleNode("app").InnerText.ToString();
				string Params = NetStatElement.SelectSingleNode("params").InnerText.ToString();
				
				NI += CallCommandLine(Command, Params);

				this.Invoke(new myperformstepdelegate(progressbar1_performstep));
			}

			// Carrage returns
			NI += "\r\n";
			NI += "\r\n";

			sw.Write(NI);
			sw.Flush();
		}


		private void CollectCF(XmlNode ClassSubElement, StreamWriter sw)
		{
			// Copies specific product files to the support folder
			//key : rootbase, prodroot, custroot
			//<path checked='1' filename='iisBk.exe' wildcard='*.exe' toSupport='1' fromRoot='prodRoot'>[$prodRoot$]\System</path>

			// Set the output string
			CF = "";
			// Set the headings

			CF += "\r\n";
			CF += "==============================================================================\r\n";
			CF += "Important Product Files Copied\r\n";
			CF += "==============================================================================\r\n";
			CF += "\r\n";

			foreach (XmlNode ClassSubSubElement in ClassSubElement.SelectNodes("item"))
			{
				XmlNode ElementPath = ClassSubSubElement.SelectSingleNode("path");
				if (ElementPath.Attributes["checked"].InnerText == "1") // We only want to concern ourselves with checked items
				{
					string fileName = ElementPath.Attributes["filename"].InnerText;
					string wildcard = ElementPath.Attributes["wildcard"].InnerText;
					string destination = ElementPath.Attributes["destination"].InnerText;
					
					// Check to see if we need to create the Support folder

					// First of all we turn the destination into the local support folder
					string supportLocation = LocalWizardGlobalData.SupportFolderPath + "\\" + destination;

					

					if (System.IO.Directory.Exists(supportLocation)==false)
					{
						// Then it doesnt exist, and we need to create it
						System.IO.Directory.CreateDirectory(supportLocation);
					}

					// The innertext should have the key we need to check for
					string innerText = ElementPath.InnerText;
					innerText = innerText.Replace("[$prodRoot$]", LocalWizardGlobalData.ProductPath);
					innerText = innerText.Replace("[$suiteRoot$]", LocalWizardGlobalData.SuitePath);

					

					// We need to see if we are doing a wildcard or not
					try
					{
						if (fileName.Length == 0)
						{
						
							CF += String.Format("Copying from {0} all {1} files to {2} folder.\r\n\r\n", innerText, wildcard, destination);
						


							// We need to look at the directory listing that matches the wildcard here...
							string[] FilesInPath = Directory.GetFiles(innerText, wildcard);
							
							for (int i = 0; i < FilesInPath.Length;i++)
							{
								// Need to strip out the filename so we can then drop it into the support folder
								int j = FilesInPath[i].LastIndexOf("\\");

								string newFilename = FilesInPath[i].Substring(j,FilesInPath[i].Length-j);

								// Do the file copy now
								CF += FileCopy(FilesInPath[i], supportLocation + "\\" + newFilename,true);
							}

							CF += "\r\n";
						}
						else
						{
							// if we are here, we need to do the file copy based on the filename not the wildcard
							CF += String.Format("Copying {0} file from {1} to {2} folder.\r\n\r\n", fileName, innerText, destination);

							CF += FileCopy(innerText + "\\" + fileName, supportLocation + "\\" + fileName, true);

							CF += "\r\n";
						}
					}
					catch (Exception e)
					{
						CF += String.Format("File copying failed\r\nException [{0}]\r\n", e);
					}
				}

				this.Invoke(new myperformstepdelegate(progressbar1_performstep));
			}
			// Carrage returns
			CF += "\r\n";
			CF += "\r\n";
			
			sw.Write(CF);
			sw.Flush();
		}


		private void CollectCRS(XmlNode ClassSubElement, StreamWriter sw)
		{
			// Lists specific product registry entries
			//<subKey checked='1' recursive='1' rootBase='usekey'>SOFTWARE\[$ProductName$]\</subKey>

			// Set the output string
			CRS = "";
			// Set the headings

			CRS += "\r\n";
			CRS += "==============================================================================\r\n";
			CRS += "Registry Settings\r\n";
			CRS += "==============================================================================\r\n";
			CRS += "\r\n";


			// For 64 bit processes
			string Hive64Bit_UseKey = ClassSubElement.ParentNode.SelectSingleNode("usekey").InnerText;
			string Hive64Bit_SuiteKey = ClassSubElement.ParentNode.SelectSingleNode("suitekey").InnerText;

			if(IntPtr.Size.ToString() == "8") // if its 64 bit
			{
				Hive64Bit_UseKey = Hive64Bit_UseKey.Replace("SOFTWARE", "SOFTWARE\\Wow6432Node");
				Hive64Bit_SuiteKey = Hive64Bit_SuiteKey.Replace("SOFTWARE", "SOFTWARE\\Wow6432Node");
			}

			foreach (XmlNode ClassSubSubElement in ClassSubElement.SelectNodes("item"))
			{
				XmlNode ElementKey = ClassSubSubElement.SelectSingleNode("subKey");
				
				if (ElementKey.Attributes["checked"].InnerText == "1") // We only want to concern ourselves with checked items
				{
					// Set the path
					bool bRecursive = false;
					if (ElementKey.Attributes["recursive"].InnerText == "1")
						bRecursive = true;


					// The innertext should have the key we need to check for
					string Key = ElementKey.InnerText;
					Key = Key.Replace("[$prodRoot$]", Hive64Bit_UseKey);
					Key = Key.Replace("[$suiteRoot$]", Hive64Bit_SuiteKey);

					CRS += String.Format("Listing registry entries for [{0}] Recursively [{1}]\r\n\r\n", Key, bRecursive);

					try
					{
						RegistryKey rk=null;

						switch (ElementKey.Attributes["rootKey"].InnerText)
						{
							case "HKEY_LOCAL_MACHINE":
								rk = Registry.LocalMachine.OpenSubKey(Key);
								break;
							case "HKEY_CLASSES_ROOT":
								rk = Registry.ClassesRoot.OpenSubKey(Key);
								break;
							case "HKEY_CURRENT_USER":
								rk = Registry.CurrentUser.OpenSubKey(Key);
								break;
							case "HKEY_USERS":
								rk = Registry.Users.OpenSubKey(Key);
								break;
							case "HKEY_CURRENT_CONFIG":
								rk = Registry.CurrentConfig.OpenSubKey(Key);
								break;
						}

						CRS += getKeyListing(rk,bRecursive);
						
						CRS += String.Format("\r\n");
					}
					catch (Exception e)
					{
						CRS += String.Format("Failed to enumerate.\r\n{0}\r\n", e);
					}

				}

				this.Invoke(new myperformstepdelegate(progressbar1_performstep));
			}
			// Carrage returns
			CRS += "\r\n";
			CRS += "\r\n";
			
			sw.Write(CRS);
			sw.Flush();
		}


		private void CollectCEL(XmlNode ClassSubElement, StreamWriter sw)
		{
			// This function will write the current event logs to disk

			// Set the output string
			CEL = "";
			// Set the headings

			CEL += "\r\n";
			CEL += "==============================================================================\r\n";
			CEL += "Event Log Information\r\n";
			CEL += "==============================================================================\r\n";
			CEL += "\r\n";

			foreach (XmlNode WMIElement in ClassSubElement.SelectNodes("item"))
			{
				// Pull out the displaylabel, namespace, key and the checked status
				string DisplayLabel = WMIElement.SelectSingleNode("displaylabel").InnerText;
				string Key = WMIElement.SelectSingleNode("key").InnerText;
				int numRows = int.Parse(WMIElement.SelectSingleNode("numRows").InnerText);

				// Write the DisplayLabel to our output file
				CEL += DisplayLabel + "\r\n";
				CEL += "------------------------------------------------------------------------------\r\n\r\n";
				
				if (WMIElement.SelectSingleNode("checked").InnerText=="1")
				{

					// Do the WMI query
					try
					{
						ManagementScope Scope = new ManagementScope();
						ObjectQuery Query = new ObjectQuery(Key);
						ManagementObjectSearcher EventLog_Searcher = new ManagementObjectSearcher(Scope, Query);
						EventLog_Searcher.Options.ReturnImmediately = true;

						ManagementObjectCollection RetObjects = EventLog_Searcher.Get();


						int TestCounter = 0;

						string HEADERS="";
						string VALUES="";

						foreach(ManagementObject Res in RetObjects)
						{
							TestCounter++;
							if ((numRows > 0) && (TestCounter > numRows))
								break;
						
							// The WMI Object we were passed is <item> so we should have whatever number of properties to loop thru here
							try
							{
								foreach (XmlNode PropertyNode in WMIElement.SelectNodes("property"))
								{
									// Setting up the headers for this data - SKIP THE MESSAGE BECAUSE IT IS THE MAIN OUTPUT
									if ((TestCounter == 1) && (PropertyNode.InnerText!="Message"))
									{
										HEADERS += String.Format("{0,-16}", PropertyNode.InnerText);
									}

									try
									{
										object objTemp = Res[PropertyNode.InnerText];

										if(objTemp != null)
										{
											if (PropertyNode.InnerText == "Message")
											{
												VALUES += String.Format("\r\n{0}", objTemp.ToString());
											}
											else
											{
												string Temp = objTemp.ToString();
												int RetVal = Temp.IndexOf(".");

												if (RetVal > 1)
												{
													Temp = Temp.Remove(RetVal, Temp.Length - RetVal);
												}
												VALUES += String.Format("{0,-16}", Temp);
											}
										}
										else
										{
											VALUES += String.Format("{0,-16}", "[Null value]");
										}
										
									}
									catch(Exception)
									{
										VALUES += String.Format("[n/a]");
									}
								}
								VALUES += "\r\n";
							}
							catch (Exception)
							{
								CEL += String.Format("[n/a]\r\n");
							}

						}
						// We will put our data onto the output string here..
						
						//First the headers
						CEL += HEADERS + "\r\n\r\n";
						CEL += VALUES + "\r\n";

					}
					catch (Exception)
					{
						CEL += String.Format("WMI Query failed.");
					}
				}
				this.Invoke(new myperformstepdelegate(progressbar1_performstep));
			}

			// Carrage returns
			CEL += "\r\n";
			CEL += "\r\n";
			
			sw.Write(CEL);
			sw.Flush();
		}


		private void CollectCOI(XmlNode ClassSubElement, StreamWriter sw)
		{
			// Lists which COM objects are registered

			// Set the output string
			COI = "";
			// Set the headings

			COI += "\r\n";
			COI += "==============================================================================\r\n";
			COI += "COM Object Information\r\n";
			COI += "==============================================================================\r\n";
			COI += "\r\n";

			foreach (XmlNode WMIElement in ClassSubElement.SelectNodes("item"))
			{

				// Pull out the query and the checked status
				string Key = WMIElement.SelectSingleNode("query").InnerText;
				Key = Key.Replace("[$prodRoot$]", LocalWizardGlobalData.ProductPath);
				Key = Key.Replace("[$suiteRoot$]", LocalWizardGlobalData.SuitePath);
				Key = Key.Replace("\\", @"\\");

				if (WMIElement.SelectSingleNode("checked").InnerText=="1")
				{
					// Do the WMI query
					try
					{

						ManagementScope Scope = new ManagementScope();
						ObjectQuery Query = new ObjectQuery(Key);
						ManagementObjectSearcher COM_Searcher = new ManagementObjectSearcher(Scope, Query);
						COM_Searcher.Options.ReturnImmediately = true;

						ManagementObjectCollection RetObjects = COM_Searcher.Get();
						int Counter = 0;

						string Headers = "";
						string Values = "";

						foreach(ManagementObject Res in RetObjects)
						{
							Counter++;
							string Temp = "";

							// The WMI Object we were passed is <item> so we should have whatever number of properties to loop thru here
							try
							{
								foreach (XmlNode PropertyNode in WMIElement.SelectNodes("property"))
								{
									// We want to format similar to .NET Config Util as the output can mess up the format if left as is

									if (PropertyNode.InnerText == "InprocServer32")
									{
										// Wider column for the server path
										Temp = "{0,-64}";
									}
									else
									{
										Temp = "{0,-40}";
									}

									if (Counter == 1)
									{
										Headers += String.Format(Temp, PropertyNode.InnerText);
									}

									try
									{
										object objTemp = Res[PropertyNode.InnerText];

										if(objTemp != null)
										{
											string Temp2 = objTemp.ToString();
											int RetVal = Temp2.IndexOf(".");
											// Only trim the fraction from numeric values
											long Whole;
											if (RetVal > 1 && !long.TryParse(Temp2.Substring(0, RetVal), out Whole))
												RetVal = -1;

											if (RetVal > 1)
											{
												Temp2 = Temp2.Remove(RetVal, Temp2.Length - RetVal);
											}
											Values += String.Format(Temp, Temp2);
										}
										else
										{
											Values += String.Format(Temp, "[Null value]");
										}
										
									}
									catch(Exception)
									{
										Values += String.Format("[n/a]");
									}
								}
								Values += "\r\n";
							}
							catch (Exception)
							{
								COI += String.Format("[n/a]\r\n");
							}


						}

						// Write it all out
						COI += Headers + "\r\n\r\n";
						COI += Values + "\r\n";

					}
					catch (Exception)
					{
						COI += String.Format("WMI Query failed.");
					}
				}
				this.Invoke(new myperformstepdelegate(progressbar1_performstep));
			}

			// Carrage returns
			COI += "\r\n";
			COI += "\r\n";
			
			sw.Write(COI);
			sw.Flush();
		}


		private void CollectPLI(XmlNode ClassSubElement, StreamWriter sw)
		{
			// Lists all files and directories from the product and suite root
			//<path checked="1" recursive="0">[$prodRoot$]</path>

			// Set the output string
			PLI = "";
			// Set the headings

			PLI += "\r\n";
			PLI += "==============================================================================\r\n";
			PLI += "Product listing information\r\n";
			PLI += "==============================================================================\r\n";
			PLI += "\r\n";

			foreach (XmlNode ClassSubSubElement in ClassSubElement.SelectNodes("item"))
			{
				XmlNode ElementPath = ClassSubSubElement.SelectSingleNode("path");

				if (ElementPath.Attributes["checked"].InnerText == "1") // We only want to concern ourselves with checked items
				{
					// Set the path
					bool bRecursive = false;
					if (ElementPath.Attributes["recursive"].InnerText == "1")
						bRecursive = true;

					// The innertext should have the key we need to check for
					string innerText = ElementPath.InnerText;
					innerText = innerText.Replace("[$prodRoot$]", LocalWizardGlobalData.ProductPath);
					innerText = innerText.Replace("[$suiteRoot$]", LocalWizardGlobalData.SuitePath);

					// And the other stuff...
						
					// CommonFiles folder ([$LANDETROCommon$])
					if (IntPtr.Size.ToString()=="8") // if its 64 bit
					{
						innerText = innerText.Replace("[$LANDETROCommon$]", Environment.GetEnvironmentVariable ("CommonProgramFiles(x86)") + "\\");
					}
					else
					{
						innerText = innerText.Replace("[$LANDETROCommon$]", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles) + "\\");
					}

					RecursiveFileListing(innerText, bRecursive, ref PLI);

				}

				this.Invoke(new myperformstepdelegate(progressbar1_performstep));
			}
			// Carrage returns
			PLI += "\r\n";
			PLI += "\r\n";
			
			sw.Write(PLI);
			sw.Flush();
		}


		private void CollectIIS(XmlNode ClassSubElement, StreamWriter sw)
		{
			// Dumps the IIS configuration tree
			//<path checked="1" recursive="1" displaylabel="..."> "[$WebsiteNum$]/ROOT/..."
			//<WebsiteNum location="[$prodRoot$]" value="InstallPath" />
			//<VirtualDir location="[$prodRoot$]" value="InstallPath" />

			// Set the output string
			IIS = "";
			// Set the headings

			IIS += "\r\n";
			IIS += "==============================================================================\r\n";
			IIS += "IIS Information\r\n";
			IIS += "==============================================================================\r\n";
			IIS += "\r\n";

			foreach (XmlNode ClassSubSubElement in ClassSubElement.SelectNodes("item"))
			{
				XmlNode ElementPath = ClassSubSubElement.SelectSingleNode("path");

				if (ElementPath.Attributes["checked"].InnerText == "1") // We only want to concern ourselves with checked items
				{
					// Get the DisplayLabel value
					string displayLabel = ElementPath.Attributes["displaylabel"].InnerText;
					

					// Set the path
					bool bRecursive = false;
					if (ElementPath.Attributes["recursive"].InnerText == "1")
						bRecursive = true;

					// The innertext should have the key we need to check for
					string innerText = ElementPath.InnerText;

					if (innerText.IndexOf("[$WebsiteNum$]") > -1)
					{
						// Get the information from the WebsiteNum & value keys and plug it in here

						XmlNode ElementWebsiteNum = ClassSubSubElement.SelectSingleNode("WebsiteNum");
						string WebsiteNum_location = ElementWebsiteNum.Attributes["location"].InnerText;
						string WebsiteNum_value = ElementWebsiteNum.Attributes["value"].InnerText;

						WebsiteNum_location = WebsiteNum_location.Replace("[$prodRoot$]", ClassSubElement.ParentNode.SelectSingleNode("usekey").InnerText);
						WebsiteNum_location = WebsiteNum_location.Replace("[$suiteRoot$]", ClassSubElement.ParentNode.SelectSingleNode("suitekey").InnerText);

						// We need to check for 64 bit here, and alter the location string as needed..

						if (System.IntPtr.Size.ToString() == "8") // if its 64 bit
						{
							WebsiteNum_location = WebsiteNum_location.Replace("SOFTWARE", "SOFTWARE\\Wow6432Node");
						}

						RegistryKey  rk = null;
						rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(WebsiteNum_location);
					    
						if (rk != null && rk.GetValue(WebsiteNum_value) != null)
							innerText = innerText.Replace("[$WebsiteNum$]", rk.GetValue(WebsiteNum_value).ToString());

						if (rk != null)
							rk.Close();
					}

					if (innerText.IndexOf("[$VirtualDir$]") > -1)
					{
						// Get the information from the VirtualDir & value keys and plug it in here

						XmlNode ElementVirtualDir = ClassSubSubElement.SelectSingleNode("VirtualDir");
						string VirtualDir_location = ElementVirtualDir.Attributes["location"].InnerText;
						string VirtualDir_value = ElementVirtualDir.Attributes["value"].InnerText;

						VirtualDir_location = VirtualDir_location.Replace("[$prodRoot$]", ClassSubElement.ParentNode.SelectSingleNode("usekey").InnerText);
						VirtualDir_location = VirtualDir_location.Replace("[$suiteRoot$]", ClassSubElement.ParentNode.SelectSingleNode("suitekey").InnerText);

						// We need to check for 64 bit here, and alter the location string as needed..

						if (System.IntPtr.Size.ToString() == "8") // if its 64 bit
						{
							VirtualDir_location = VirtualDir_location.Replace("SOFTWARE", "SOFTWARE\\Wow6432Node");
						}

						RegistryKey  rk = null;
						rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VirtualDir_location);
					    
						if (rk != null && rk.GetValue(VirtualDir_value) != null)
							innerText = innerText.Replace("[$VirtualDir$]", rk.GetValue(VirtualDir_value).ToString());

						if (rk != null)
							rk.Close();
					}

					IIS += displayLabel +" [" + innerText + "] \r\n\r\n";
					
					try
					{
						// Use Active directory object to dump the information out...
						DirectoryEntry iisroot = new DirectoryEntry(innerText);

						// We need to call our dump function here and dump everything out
						DumpADSIData(iisroot, ref IIS, 0, bRecursive);
					}
					catch(Exception )
					{
						IIS += "Error: n/a";
					}
					
					// Carrage return, extra
					IIS += "\r\n";

				}
				this.Invoke(new myperformstepdelegate(progressbar1_performstep));
			}
			// Carrage returns
			IIS += "\r\n";
			IIS += "\r\n";
			
			sw.Write(IIS);
			sw.Flush();
		}


		private void CollectDNFI(XmlNode ClassSubElement, StreamWriter sw)
		{
			// Gathers .NET framework information

			// Set the output string
			DNFI = "";
			// Set the headings

			DNFI += "\r\n";
			DNFI += "==============================================================================\r\n";
			DNFI += ".NET Framework Information\r\n";
			DNFI += "==============================================================================\r\n";
			DNFI += "\r\n";

/*
	Get this information from

	HKLM\SOFTWARE\Microsoft\.NETFramework   - InstallRoot = "c:\windows\Microsoft.Net\Framework\"
	then 
	HKLM\SOFTWARE\Microsoft\.NETFramework\policy 
	looking for SubKey v1.* (v2, v3, v4, etc)
	- that SubKey - take the first value   : 2.0.9999
	- that SubKey - take the whole string
	- then add to InstallRoot including the subkey.0.9999 + \config\machine.config

	[Installed .NET Frameworks]

	[c:\windows\Microsoft.Net\Framework\v1.0.3705\config\machine.config]
	[c:\windows\Microsoft.Net\Framework\v2.0.50727.4927\config\machine.config]
	[c:\windows\Microsoft.Net\Framework\v3.0.4506.2152\config\machine.config]
	[c:\windows\Microsoft.Net\Framework\v3.0.4506.4927\config\machine.config]
*/

			foreach (XmlNode DotNetElement in ClassSubElement.SelectNodes("item"))
			{
				try
				{
					RegistryKey  rk = null;
					rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework");
					string InstallRoot = rk.GetValue("InstallRoot").ToString();

					DNFI += String.Format("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\.NETFramework - InstallRoot [{0}]\r\n",InstallRoot);

					rk.Close();
					rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework\policy");

					string[] SubKeys = null;
					SubKeys = rk.GetSubKeyNames();
					rk.Close();

					for (int i=0;i<SubKeys.Length;i++)
					{
						if (SubKeys[i].StartsWith("v"))
						{
							rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework\policy\"+SubKeys[i]);
							string[] ValueNames = null;
							ValueNames = rk.GetValueNames();
							rk.Close();
							
							string TempString = InstallRoot + SubKeys[i] + "." + ValueNames[0] + "\\config\\machine.config";

							string CopyTheFile = LocalWizardGlobalData.SupportFolderPath + @"\"+SubKeys[i] + "." + ValueNames[0] + "\\config";

							if (System.IO.Directory.Exists(CopyTheFile)==false)
							{
								// Then it doesnt exist, and we need to create it
								System.IO.Directory.CreateDirectory(CopyTheFile);
							}

							// Need to copy this file over from the system as well..
							try
							{
								DNFI += String.Format("Copying {0} to {1}.\r\n", TempString, CopyTheFile);
								DNFI += FileCopy(TempString, CopyTheFile + "\\machine.config",true);
								DNFI += "\r\n";
							}
							catch ( Exception e)
							{
								CF += String.Format("File copying failed\r\nException [{0}]\r\n", e);
							}
						}
					}
					DNFI += String.Format("\r\n");

				}
				catch (Exception e)
				{
					DNFI += String.Format("Failed to enumerate.\r\n{0}\r\n", e);
				}
				this.Invoke(new myperformstepdelegate(progressbar1_performstep));
			}
			// Carrage returns
			DNFI += "\r\n";
			DNFI += "\r\n";
			
			sw.Write(DNFI);
			sw.Flush();
		}


		private void CollectFLRLA(XmlNode ClassSubElement, StreamWriter sw)
		{
			string FileName = "";

			// Reports version information for known product files
			//<filename pathkey='...' rootkey='HKEY_LOCAL_MACHINE'>jetdb.dll</filename>

			// Set the output string
			FLRLA = "";
			// Set the headings

			FLRLA += "\r\n";
			FLRLA += "==============================================================================\r\n";
			FLRLA += "File Versions\r\n";
			FLRLA += "==============================================================================\r\n";
			FLRLA += "\r\n";

			foreach (XmlNode FileListElement in ClassSubElement.SelectNodes("item"))
			{
				try
				{
					// For each of the FLRLA items, pull out the registry entry from which to retrieve the path
					// After pulling params, add the filename to the path and return the version info accordingly

					string FileNameKeyTest = FileListElement.SelectSingleNode("filename").InnerText;
					FileName = FileNameKeyTest;


					string pathkeyTest = FileListElement.SelectSingleNode("filename").Attributes["pathkey"].Value;
					string rootkeyTest = FileListElement.SelectSingleNode("filename").Attributes["rootkey"].Value;

					RegistryKey  rk = null;

					switch (rootkeyTest)
					{
						case "HKEY_LOCAL_MACHINE":
							rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(pathkeyTest);
							break;
						case "HKEY_CLASSES_ROOT":
							rk = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(pathkeyTest);
							break;
						case "HKEY_CURRENT_USER":
							rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(pathkeyTest);
							break;
						case "HKEY_USERS":
							rk = Microsoft.Win32.Registry.Users.OpenSubKey(pathkeyTest);
							break;
						case "HKEY_CURRENT_CONFIG":
							rk = Microsoft.Win32.Registry.CurrentConfig.OpenSubKey(pathkeyTest);
							break;
					}

					string Hive64BitTest="";
					Hive64BitTest = rk.GetValue("Path").ToString();

					FLRLA += FileNameKeyTest + "\t";
					FLRLA += getVersionInformation(Hive64BitTest + @"\" + FileNameKeyTest);
					this.Invoke(new myperformstepdelegate(progressbar1_performstep));
				}
				catch
				{
					FLRLA += "An Error occured when trying to obtain the version of file";
				}
			}
			// Carrage returns
			FLRLA += "\r\n";
			FLRLA += "\r\n";
			
			sw.Write(FLRLA);
			sw.Flush();
		}

		#endregion

		#region DumpADSIData

		private void DumpADSIData(DirectoryEntry direntry, ref string OutputInformation, int TabLevel, bool Recursive)
		{
			string TabX = String.Format("{{0,-{0}}}",TabLevel);

			OutputInformation += String.Format(TabX +"[{1}]\r\n", "", direntry.Name);
			
			try
			{
				// Iterate over the PropertyNames to dump info
				foreach (string strName in direntry.Properties.PropertyNames) 
				{

					OutputInformation += String.Format(TabX +"     {1,-32}", "", strName);
					foreach (object oValue in direntry.Properties[strName]) 
					{
						OutputInformation += String.Format(" - {0}", oValue.ToString());
					}

					OutputInformation += String.Format("\r\n");
				}
			}
			catch (Exception)
			{
				OutputInformation += String.Format(TabX +"     [n/a]\r\n");
			}

			if (Recursive) 
			{
				// Iterate over the object's children and dump data
				foreach (DirectoryEntry dirchild in direntry.Children) 
				{
					// Extra carrage
					OutputInformation += "\r\n";
					TabLevel = TabLevel + 5;
					DumpADSIData(dirchild, ref OutputInformation, TabLevel, Recursive);
					TabLevel = TabLevel - 5;

				}
			}

		}
		#endregion

		#region Utility Functions

		private void RecursiveFileListing(string SourcePath, bool Recursive, ref string OutputInformation)
		{
			try
			{
				OutputInformation += String.Format("{0}\r\n\r\n", SourcePath);

				DirectoryInfo SourceDirectory = new DirectoryInfo(SourcePath);
				DirectoryInfo[] SubDirectories = SourceDirectory.GetDirectories();
				FileInfo[] Files = SourceDirectory.GetFiles();

				// List the sub directories with their attributes and access rules
				foreach (DirectoryInfo SubDirectory in SubDirectories)
				{
					OutputInformation += String.Format("\t{0,-48} - {1,6} dirs {2,6} files - ", SubDirectory.Name, SubDirectory.GetDirectories().Length, SubDirectory.GetFiles().Length);
					OutputInformation += GetAttributeFlags(SubDirectory.Attributes);

					foreach (FileSystemAccessRule Rule in SubDirectory.GetAccessControl().GetAccessRules(true, true, typeof(NTAccount)))
					{
						OutputInformation += Rule.IdentityReference.Value + ": " + Rule.FileSystemRights.ToString() + " \n";
					}
					OutputInformation += "\r\n";
				}

				if (SubDirectories.Length > 0)
				{
					OutputInformation += "\r\n";
				}

				// List the files with size, attributes, date, version and access rules
				foreach (FileInfo FileItem in Files)
				{
					OutputInformation += String.Format("\t{0,-48} - {1,18} bytes - ", FileItem.Name, FileItem.Length);
					OutputInformation += GetAttributeFlags(FileItem.Attributes);
					OutputInformation += " - " + FileItem.LastWriteTime.ToShortDateString() + " " + FileItem.LastWriteTime.ToShortTimeString();
					OutputInformation += " - " + getVersionInformation(FileItem.FullName);

					foreach (FileSystemAccessRule Rule in FileItem.GetAccessControl().GetAccessRules(true, true, typeof(NTAccount)))
					{
						OutputInformation += Rule.IdentityReference.Value + ": " + Rule.FileSystemRights.ToString() + " \n";
					}
					OutputInformation += "\r\n";
					OutputInformation += "\r\n";
				}

				if (Files.Length > 0)
				{
					OutputInformation += "\r\n";
				}

				if (Recursive)
				{
					foreach (DirectoryInfo SubDirectory in SubDirectories)
					{
						// Only descend into directories that have something in them
						if (SubDirectory.GetDirectories().Length > 0 || SubDirectory.GetFiles().Length > 0)
						{
							RecursiveFileListing(SubDirectory.FullName, Recursive, ref OutputInformation);
						}
					}
				}
			}
			catch (Exception)
			{
				OutputInformation += String.Format("Failed to get file listing.\r\n");
			}
		}

		private string GetAttributeFlags(FileAttributes Attributes)
		{
			// One letter per attribute, blank when the attribute is not set
			FileAttributes[] Flags = new FileAttributes[] {
				FileAttributes.Archive, FileAttributes.Compressed, FileAttributes.Directory,
				FileAttributes.Encrypted, FileAttributes.Hidden, FileAttributes.Normal,
				FileAttributes.ReadOnly, FileAttributes.System, FileAttributes.Temporary };
			string Letters = "ACDEHNRST";

			string Result = "";
			for (int i = 0; i < Flags.Length; i++)
			{
				if ((Attributes & Flags[i]) == Flags[i])
					Result += Letters[i];
				else
					Result += " ";
			}
			return Result;
		}

		public string getVersionInformation(string FilePath)
		{
			try
			{
				FileVersionInfo VersionInfo = FileVersionInfo.GetVersionInfo(FilePath);
				return String.Format("{0,-22} - {1,-22} ", VersionInfo.ProductVersion, VersionInfo.FileVersion);
			}
			catch (Exception)
			{
				return String.Format("{0,-48}", "6");
			}
		}

		public string getKeyListing(RegistryKey rk, bool Recursively)
		{
			string Listing = "";
			Listing += String.Format("[{0}]\r\n\r\n", rk.Name);

			// List all values of this key
			string[] ValueNames = rk.GetValueNames();
			for (int i = 0; i < ValueNames.Length; i++)
			{
				string Value = "No Value";
				object RawValue = rk.GetValue(ValueNames[i]);
				if (RawValue != null)
				{
					Value = RawValue.ToString();
				}
				Listing += String.Format("{0,-32} :: {1}\r\n", ValueNames[i], Value);
			}
			Listing += "\r\n";

			if (Recursively)
			{
				string[] SubKeyNames = rk.GetSubKeyNames();
				for (int i = 0; i < SubKeyNames.Length; i++)
				{
					Listing += getKeyListing(rk.OpenSubKey(SubKeyNames[i]), Recursively);
				}
			}
			return Listing;
		}

		public string FileCopy(string s, string d, bool over)
		{
			string Result = "";
			try
			{
				File.Copy(s, d, over);
				Result = String.Format("{0} copied.\r\n", s);
			}
			catch (Exception e)
			{
				Result = String.Format("{0} failed. {1}\r\n", s, e);
			}
			return Result;
		}

		private void ClickTheNextButton()
		{
			WizardSheet Work = (WizardSheet) this.ParentForm;
			
			Work.NextButton.PerformClick();
		}

		private XmlDocument ReadXmlFile(string Filename)
		{
			// Create reader and point to the file, without resolving external resources
			XmlTextReader tr = new XmlTextReader(Filename);
			tr.XmlResolver = null;
			XmlValidatingReader vr = new XmlValidatingReader(tr);
			vr.XmlResolver = null;
			vr.ValidationType = ValidationType.None;
			// Need to set it to ExpandEntities to get rid of CDATA sections
			vr.EntityHandling = EntityHandling.ExpandEntities;   

			// Load the file
			XmlDocument myNewXmlDoc = new XmlDocument();
			myNewXmlDoc.XmlResolver = null;
			try
			{
				myNewXmlDoc.Load(vr);
			}
			finally
			{
				vr.Close();
				tr.Close();
			}
			
			// Return the file
			return myNewXmlDoc;
		}


		private string CallCommandLine(string Command, string Arguments)
		{
			string OSIstate = "";
			try
			{
				Process NetStat = new Process();
				NetStat.StartInfo.CreateNoWindow = true;
				NetStat.StartInfo.FileName = Command;
				NetStat.StartInfo.Arguments = Arguments;
				NetStat.StartInfo.UseShellExecute = false;

				NetStat.StartInfo.RedirectStandardOutput = true;
				NetStat.Start();

				// Capture the output of the command
				OSIstate = NetStat.StandardOutput.ReadToEnd();
				NetStat.Close();
			}
			catch(Exception)
			{
				// There was a failure essentially...

				OSIstate = "Command line failed to execute:" +  Environment.NewLine;
				OSIstate = OSIstate + "Command: " + Command + Environment.NewLine;
				OSIstate = OSIstate + "Arguments: " + Arguments + Environment.NewLine;
				OSIstate += Environment.NewLine;
			}
		
			return OSIstate;
		}


		private void FillTheOutputString()
		{
			// Open up the output file and append the user provided information
			using (StreamWriter sw = File.AppendText(LocalWizardGlobalData.SupportFolderPath + @"\troubleshooter.txt"))
			{
				string OutputString = "";

				OutputString += "\r\n";
				OutputString += "==============================================================================\r\n";
				OutputString += "User Provided Information\r\n";
				OutputString += "==============================================================================\r\n";
				OutputString += "\r\n";

				// Write the user's text to the file
				OutputString += this.txtMoreInformation.Text;

				// Printf newline
				OutputString += "\r\n";
				sw.Write(OutputString);
			
				sw.Flush();
				sw.Close();
			}
		}
		#endregion

		#region PowershellRelated

        public static string GetRemotePowershellURL()
        {
            // initializing the part of the final url that we'll get
            string strRetVal = string.Empty;
            
            // this is a simple way to get the site name of the computer that we're on.
            System.DirectoryServices.ActiveDirectory.ActiveDirectorySite site =
                System.DirectoryServices.ActiveDirectory.ActiveDirectorySite.GetComputerSite();
            
            // get the forest's name through a slightly more convoluted method.
            string strForestName = site.Domains[0].Forest.Name;
            System.DirectoryServices.DirectoryEntry de = site.GetDirectoryEntry();
            // get the service's site name
            string strSiteName = de.Path.Substring(de.Path.LastIndexOf('/') + 1);
            de.Dispose();
            site.Dispose();

            // get the configuration naming context
            DirectoryEntry d = new DirectoryEntry("LDAP://rootDSE");
            string strConfigurationNamingContext = d.Properties["configurationNamingContext"].Value.ToString();
            d.Dispose();

            // create a DirectorySearcher
            System.DirectoryServices.DirectoryEntry deConfig = new System.DirectoryServices.DirectoryEntry(
                "LDAP://" + strForestName + "/" + strConfigurationNamingContext);


            string strQueryString = "(&(objectClass=msExchExchangeServer)(versionNumber>=1937801568)(msExchServerSite=" + strSiteName + "))";
            using (System.DirectoryServices.DirectorySearcher ds = new System.DirectoryServices.DirectorySearcher(deConfig, strQueryString, new string[] { "msexchcurrentserverroles", "networkaddress", "serialnumber" }, System.DirectoryServices.SearchScope.Subtree))
            {
                ds.PageSize = 1000;

                // Loop thru the Exchange Servers looking for the first one w/the CAS role
                using (System.DirectoryServices.SearchResultCollection coll = ds.FindAll())
                {
                    foreach (SearchResult result in coll)
                    {
                        int nCASMask = 4;
                        int nRole = (int)result.Properties["msexchcurrentserverroles"][0];
                        if ((nRole & nCASMask) != 0) // Is CAS role
                        {
                            foreach (object objAddress in result.Properties["networkaddress"])
                            {
                                string strAddress = objAddress.ToString();
                                if (strAddress.StartsWith("ncacn_ip_tcp"))
                                {
                                    strRetVal = strAddress.Substring(13);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            deConfig.Dispose();

            if (string.IsNullOrEmpty(strRetVal))
            {
                throw new Exception("Failed to Locate CAS Exchange Server");
            }
            else
            {
                return "http://" + strRetVal + "/Powershell";
            }
        }

	
		/// <summary>
		/// Create text file of product file listing
		/// </summary>
		private void GenerateFileList()
		{
			string lastDirectory = String.Empty;
			string FileListingFile = System.IO.Path.Combine(LocalWizardGlobalData.SupportFolderPath,"Files.txt");
			int directoryFileCount = 0;

			System.Collections.Generic.List<string> SuiteFiles = new System.Collections.Generic.List<string>();

			// Build File List from Suite Folder
			SuiteFiles.AddRange(System.IO.Directory.GetFiles(LocalWizardGlobalData.SuitePath, "*.*", System.IO.SearchOption.AllDirectories));

			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(FileListingFile))
			{
				for(int i = 0; i < SuiteFiles.Count; i++)
				{
					try
					{
						System.IO.FileInfo fi = new System.IO.FileInfo(SuiteFiles[i]);

						if (fi.Directory.ToString().CompareTo(lastDirectory) != 0)
						{
							if (lastDirectory.Length > 0)
							{
								string directoryCount = String.Format("\t\t{0} Files in directory.", directoryFileCount.ToString());
								sw.WriteLine(directoryCount);
								sw.WriteLine(String.Empty);
								sw.WriteLine(String.Empty);
							}
							string directoryLine = String.Format("Directory of {0}", fi.Directory.ToString());
							lastDirectory = fi.Directory.ToString();
							directoryFileCount = 0;
							sw.WriteLine(directoryLine);
						}

						string fileName = String.Format("\tFILE:\t\t{0}\t{1}\t{2}", fi.Name, fi.CreationTime.ToString(), fi.Length);
						string fileAttributes = String.Format("\tAttributes:\t{0}", fi.Attributes.ToString());
						FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(fi.ToString());
						string fileVersion = String.Format("\tVersion:\t{0}", fvi.FileVersion);

						sw.WriteLine(fileName);
						sw.WriteLine(fileVersion);
						sw.WriteLine(fileAttributes);

						directoryFileCount++;

						// Get File Information
						System.Security.AccessControl.AuthorizationRuleCollection Acl = fi.GetAccessControl().GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));
						
						string fileAces = String.Empty;
						foreach (System.Security.AccessControl.FileSystemAccessRule ace in Acl)
						{
							fileAces += GetAceInformation(ace);
						}
						
						// Write ACE to File if not empty
						if (fileAces != String.Empty)
						{
							sw.WriteLine(fileAces);
						}

						
						if(i == SuiteFiles.Count-1)
						{
							// Write last count to file
							string directoryCount = String.Format("\t\t{0} Files in directory.", directoryFileCount.ToString());
							sw.WriteLine(directoryCount);
							sw.WriteLine(String.Empty);
							sw.WriteLine(String.Empty);
						}
					}
					catch { }


				}
			}
		}

		/// <summary>
		/// Formats String of Files ACE information
		/// </summary>
		/// <param name="ace"></param>
		/// <returns></returns>
		private string GetAceInformation(System.Security.AccessControl.FileSystemAccessRule ace)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			// Get Account Rights
			string accountRule = String.Format("\tAccount:\t{0}",ace.IdentityReference.Value);
			sb.AppendLine(accountRule);
			
			accountRule = String.Format("\tType:\t\t{0}", ace.AccessControlType);
			sb.AppendLine(accountRule);
			
			accountRule = String.Format("\tRights:\t\t{0}", ace.FileSystemRights);
			sb.AppendLine(accountRule);

			return sb.ToString();
		}
		#endregion
	}
}
