/*
 * Collects support diagnostics for a product folder into a subfolder named by supportFolder under
 * productRootPath. processProductInfoCollection is the entry point: it runs the steps in a fixed
 * order (directory listing, ipconfig output, msinfo32 report, file copies) and builds one text
 * summary as it goes. After each step it raises the progress bar by one and rewrites the status
 * text from the bar's value. At the end it writes the summary to "product information.txt". Each
 * step catches its own exceptions and records a success or failure line, so one failed step does
 * not stop the rest.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;

using productInfo;

namespace productInfo
{
	public class MainClass
	{
		/// <summary>
		/// Folder name, relative to productRootPath, that receives every output file; it is
		/// expected to exist already, since only its subfolders are created here.
		/// </summary>
		public string supportFolder;
		public string productRootPath;
		/// <summary>
		/// Stays null until processProductInfoCollection sets it, so getProductID returns null
		/// before that call.
		/// </summary>
		public string productID;
		public ProgressBar pB;
		public TextBox pBT;

		/// <summary>
		/// pB must be assigned before getProductDetailsToRetrieve runs, because that method reads
		/// pB.Value and sets pB.Maximum. The path fields are set after it, which works only because
		/// the status text does not use them.
		/// </summary>
		public MainClass(string supportFolder, string productRootPath, ref ProgressBar pB, ref TextBox pBT)
		{
			this.pB = pB;
			this.pBT = pBT;
			pBT.Text = getProductDetailsToRetrieve();

			this.supportFolder = supportFolder;
			this.productRootPath = productRootPath;
		}

		public string getProductID()
		{
			return productID;
		}

		/// <summary>
		/// Builds the four-line status text from the bar's value, which counts finished steps. A
		/// line is marked ready when the value is above its index: with Value 2, the listing and IP
		/// lines show ready, and the other two do not.
		/// </summary>
		public string getProductDetailsToRetrieve()
		{
			string returnString = "";

			returnString += "> Product directory listing ";
			if(pB.Value > 0)
			{
				returnString += " (ready) ";
			}

			returnString += "\r\n > IP Configuration ";
			if(pB.Value > 1)
			{
				returnString += " (ready) ";
			}

			returnString += "\r\n > MSInfo32 ( May take a few minutes.)";
			if(pB.Value > 2)
			{
				returnString += " (ready) ";
			}

			returnString += "\r\n > Copying important debug logs ";
			if(pB.Value > 3)
			{
				returnString += " (ready) ";
			}

			// Maximum 4 matches the four increments in processProductInfoCollection, so the bar is
			// full exactly when the last step ends.
			pB.Maximum = 4;
			return returnString;
		}

		public string getProductKey()
		{
			return "key";
		}

		/// <summary>
		/// Returns false only when starting the process or writing the file throws. A nonzero exit
		/// code still counts as success.
		/// </summary>
		public bool callCommandLine(string command, string arguments, string filename, string path)
		{
			string output = "";
			try
			{
				Process process = new Process( );

				process.StartInfo.CreateNoWindow = true;
				if(path.Length > 0)
				{
					process.StartInfo.WorkingDirectory = path;
				}
				process.StartInfo.FileName = command;
				process.StartInfo.Arguments = arguments;

				// With a filename, stdout is redirected, which requires UseShellExecute false.
				// ReadToEnd blocks until the process closes its output, and the text is then
				// written into the support folder.
				if(filename.Length > 0)
				{
					process.StartInfo.UseShellExecute = false;
					process.StartInfo.RedirectStandardOutput = true;
					process.Start();
					output = process.StandardOutput.ReadToEnd();

					using ( StreamWriter sw = File.CreateText(productRootPath + "\\" + supportFolder + "//" + filename) ) 
					{
						sw.Write(output);
					}
				}
				else
				{
					// Without a filename the call returns as soon as the process starts; nothing
					// waits for it to exit.
					process.Start();
				}
				process.Close();

			}
			catch(Exception ex)
			{
				return false;
			}
			
			return true;	
		}

		/// <summary>
		/// Never throws: any copy error becomes a "failed" line, so callers can append the result
		/// without their own handling.
		/// </summary>
		public string FileCopy(string s, string d, bool over)
		{
			string outputString = "";

			try
			{
				File.Copy(s, d, over);
				outputString = String.Format("{0} copied.\r\n", s);
			}
			catch(Exception e)
			{
				outputString = String.Format("{0} failed.\r\n", s);
			}

			return outputString;
		}

		/// <summary>
		/// msinfo32 is started with its working directory set to the support folder, so the
		/// relative "/nfo gfinfo.nfo" target lands there.
		/// </summary>
		public string generateAndCopyMSINFO32()
		{
			Process p;
			string outputString = "";

			string command = System.Environment.GetEnvironmentVariable("programfiles") + "\\Common Files\\Microsoft Shared\\MSInfo\\msinfo32";
			string arguments = "/nfo gfinfo.nfo";

			String dir = productRootPath + "\\" + supportFolder;
			bool successful = true;

			try
			{
				p = new Process( );

				p.StartInfo.CreateNoWindow = true;
				p.StartInfo.WorkingDirectory = dir;
				p.StartInfo.FileName = command;
				p.StartInfo.Arguments = arguments;

				p.Start();

				bool quitWhile = false;
				String GFINFO = productRootPath + "\\" + supportFolder + "\\gfinfo.nfo";
				int tries = 0;

				// Polls every 5 seconds until the report file exists and is non-empty. tries goes
				// up before each sleep and the loop stops once it exceeds 48, so the wait is at
				// most 49 × 5 = 245 seconds. When the limit is reached the step is still reported
				// as successful.
				while(!quitWhile)
				{
					tries++;

					Thread.Sleep(5000);
					FileInfo fi = new FileInfo(GFINFO);

					if(fi.Exists && fi.Length > 0)
					{
						quitWhile = true;
					}

					if(tries > 48)
					{
						quitWhile = true;
					}
				}
				p.Close();
			}
			catch(Exception ex)
			{
				successful = false;
				// On failure the "in {0}" text below shows the exception details in place of the
				// folder path.
				dir = ex.ToString();
			}

			if(successful)
			{
				outputString += "\r\n";

				outputString += "MSINFO\r\n";
				outputString += "\r\n";

				outputString += String.Format("Successfully created in {0}\r\n", dir);
				outputString += "\r\n";
				outputString += "\r\n";
			}
			else
			{
				outputString += "\r\n";

				outputString += "MSINFO\r\n";
				outputString += "\r\n";

				outputString += String.Format("Failed to create in {0}\r\n", dir);
				outputString += "\r\n";
				outputString += "\r\n";
			}

			return outputString;
		}

		/// <summary>
		/// Six independent sections, each with its own try block. A missing source folder makes
		/// GetFiles throw, and that section adds "File copying failed." while the others still run;
		/// single-file errors are reported per file by FileCopy.
		/// </summary>
		public string copyFiles(ref ProgressBar pB)
		{
			string outputString = "";

			#region Root folder configuration
			outputString += "\r\n";
			outputString += "MSEC Configuration files\r\n";
			outputString += "\r\n";
			try
			{
				Directory.CreateDirectory(productRootPath + "\\" + supportFolder + "\\LANDETRO MailSecurity Root");
				string[] files;
				int nIndex, mIndex;
				string file;

				//get all the txt files that are in the directory 
				files = Directory.GetFiles(productRootPath, "*.txt");

				//now copy the files to the new directory
				for(nIndex = 0; nIndex < files.Length; nIndex++)
				{
					// The slice starts at the last backslash, so the file name keeps it:
					// "C:\root\a.txt" gives "\a.txt".
					mIndex = files[nIndex].LastIndexOf("\\");
					file = files[nIndex].Substring(mIndex, files[nIndex].Length - mIndex);

					outputString += this.FileCopy(files[nIndex], productRootPath + "\\" + supportFolder + "\\LANDETRO MailSecurity Root\\" + file, true);
				}

				//get all the ini files that are in the directory 
				files = Directory.GetFiles(productRootPath, "*.ini");

				//now copy the files to the new directory
				for(nIndex = 0; nIndex < files.Length; nIndex++)
				{
					mIndex = files[nIndex].LastIndexOf("\\");
					file = files[nIndex].Substring(mIndex, files[nIndex].Length - mIndex);

					outputString += this.FileCopy(files[nIndex], productRootPath + "\\" + supportFolder + "\\LANDETRO MailSecurity Root\\" + file, true);
				}

				// config.mdb is copied by fixed name, so a missing file only adds a "failed" line.
				outputString += this.FileCopy(productRootPath + "\\config.mdb", productRootPath + "\\" + supportFolder + "\\LANDETRO MailSecurity Root\\config.mdb", true);

			}
			catch(Exception ex)
			{
				outputString += "File copying failed.\r\n";
				outputString += "\r\n";
			}
			#endregion

			#region DebugLogs folder configuration
			outputString += "\r\n";
			outputString += "MSEC Debug log files\r\n";
			outputString += "\r\n";
			// Copies every file in the DebugLogs folder, with no filter, into "msec debuglogs";
			// existing copies are overwritten.
			try
			{
				Directory.CreateDirectory(productRootPath + "\\" + supportFolder + "\\msec debuglogs");
				string[] files;
				int nIndex, mIndex;
				string file;

				//get all the files that are in the directory 
				files = Directory.GetFiles(productRootPath + "\\DebugLogs");

				//now copy the files to the new directory
				for(nIndex = 0; nIndex < files.Length; nIndex++)
				{
					mIndex = files[nIndex].LastIndexOf("\\");
					file = files[nIndex].Substring(mIndex, files[nIndex].Length - mIndex);

					outputString += this.FileCopy(files[nIndex], productRootPath + "\\" + supportFolder + "\\msec debuglogs\\" + file, true);
				}
			}
			catch(Exception ex)
			{
				outputString += "File copying failed.\r\n";
				outputString += "\r\n";
			}
			#endregion

			#region GFIMON folder configuration
			outputString += "\r\n";
			outputString += "MSEC Monitor files\r\n";
			outputString += "\r\n";
			// Copies every file in the gfimon folder into "msec gfimon", overwriting earlier
			// copies.
			try
			{
				Directory.CreateDirectory(productRootPath + "\\" + supportFolder + "\\msec gfimon");
				string[] files;
				int nIndex, mIndex;
				string file;

				//get all the files that are in the directory 
				files = Directory.GetFiles(productRootPath + "\\gfimon");

				//now copy the files to the new directory
				for(nIndex = 0; nIndex < files.Length; nIndex++)
				{
					mIndex = files[nIndex].LastIndexOf("\\");
					file = files[nIndex].Substring(mIndex, files[nIndex].Length - mIndex);

					outputString += this.FileCopy(files[nIndex], productRootPath + "\\" + supportFolder + "\\msec gfimon\\" + file, true);
				}
			}
			catch(Exception ex)
			{
				outputString += "File copying failed.\r\n";
				outputString += "\r\n";
			}
			#endregion

			#region Data folder configuration
			outputString += "\r\n";
			outputString += "MSEC Data files\r\n";
			outputString += "\r\n";
			try
			{
				Directory.CreateDirectory(productRootPath + "\\" + supportFolder + "\\msec data");
				string[] files;
				int nIndex, mIndex;
				string file;

				//get all the files that are in the directory 
				files = Directory.GetFiles(productRootPath + "\\data", "*.xml");

				//now copy the files to the new directory
				for(nIndex = 0; nIndex < files.Length; nIndex++)
				{
					mIndex = files[nIndex].LastIndexOf("\\");
					file = files[nIndex].Substring(mIndex, files[nIndex].Length - mIndex);

					outputString += this.FileCopy(files[nIndex], productRootPath + "\\" + supportFolder + "\\msec data\\" + file, true);
				}

				outputString += this.FileCopy(productRootPath + "\\data\\avapicfg.mdb", productRootPath + "\\" + supportFolder + "\\msec data\\avapicfg.mdb", true);
				outputString += this.FileCopy(productRootPath + "\\data\\product.config", productRootPath + "\\" + supportFolder + "\\msec data\\product.config", true);
			}
			catch(Exception ex)
			{
				outputString += "File copying failed.\r\n";
				outputString += "\r\n";
			}
			#endregion

			#region CoreSec DebugLogs folder configuration
			outputString += "\r\n";
			outputString += "CSEC Debug logs\r\n";
			outputString += "\r\n";
			// The second product's folder is taken from productRootPath: it is lowercased and
			// every "mailsecurity" is removed. For example, "C:\Apps\X\MailSecurity" becomes
			// "c:\apps\x\", which is then joined with "\debuglogs" and "\data".
			string CORESEC_PATH = productRootPath;
			CORESEC_PATH = CORESEC_PATH.ToLower();
			CORESEC_PATH = CORESEC_PATH.Replace("mailsecurity", "");

			outputString += String.Format("CSEC Path {0}\r\n", CORESEC_PATH);
			outputString += "\r\n";
			try
			{
				Directory.CreateDirectory(productRootPath + "\\" + supportFolder + "\\csec debuglogs");
				string[] files;
				int nIndex, mIndex;
				string file;

				//get all the files that are in the directory 
				files = Directory.GetFiles(CORESEC_PATH + "\\debuglogs");

				//now copy the files to the new directory
				for(nIndex = 0; nIndex < files.Length; nIndex++)
				{
					mIndex = files[nIndex].LastIndexOf("\\");
					file = files[nIndex].Substring(mIndex, files[nIndex].Length - mIndex);

					outputString += this.FileCopy(files[nIndex], productRootPath + "\\" + supportFolder + "\\csec debuglogs\\" + file, true);
				}
			}
			catch(Exception ex)
			{
				outputString += "File copying failed.\r\n";
				outputString += "\r\n";
			}
			#endregion

			#region CoreSec Data folder configuration
			outputString += "\r\n";
			outputString += "CSEC data files\r\n";
			outputString += "\r\n";
			// Copies every file in the data folder under the derived path into "csec data".
			try
			{
				Directory.CreateDirectory(productRootPath + "\\" + supportFolder + "\\csec data");
				string[] files;
				int nIndex, mIndex;
				string file;

				//get all the files that are in the directory 
				files = Directory.GetFiles(CORESEC_PATH + "\\data");

				//now copy the files to the new directory
				for(nIndex = 0; nIndex < files.Length; nIndex++)
				{
					mIndex = files[nIndex].LastIndexOf("\\");
					file = files[nIndex].Substring(mIndex, files[nIndex].Length - mIndex);

					outputString += this.FileCopy(files[nIndex], productRootPath + "\\" + supportFolder + "\\csec data\\" + file, true);
				}
			}
			catch(Exception ex)
			{
				outputString += "File copying failed.\r\n";
				outputString += "\r\n";
			}
			#endregion

			return outputString;
		}

		/// <summary>
		/// Runs on the calling thread and returns only after every step, including the msinfo32
		/// wait, is done. Returns false only if writing the summary file fails.
		/// </summary>
		public bool processProductInfoCollection()
		{
			productID = "MailSecurity";

			pB.Minimum = 0;
			// Resets the bar so that each run counts from zero toward the Maximum of 4.
			pB.Value = 0;
			String outputString = "";

			outputString += "Information\r\n";
			outputString += "\r\n";
			getProductKey();
			outputString += "\r\n";
			outputString += "Product\r\n";
			outputString += productID;
			outputString += "\r\n";
			outputString += "\r\n";

			// Same derivation as in copyFiles: removing "mailsecurity" from the lowercased root
			// points the listing at the parent folder, so the recursive dir also covers the second
			// product's folders.
			String dir = productRootPath;
			dir = dir.ToLower();
			dir = dir.Replace("mailsecurity", "");

			// Quotes are stripped from both paths because the command wraps each path in its own
			// quotes. The "/s /c" form lets cmd keep the quoted command line intact, and the ">
			// ... dirlist.txt" redirection is done by cmd itself, so no filename is passed to
			// callCommandLine.
			String listTarget = (productRootPath + "\\" + supportFolder).Replace("\"", "");
			if(callCommandLine("cmd", "/s /c dir \"" + dir.Replace("\"", "") + "\" /s > \"" + listTarget + "\\dirlist.txt\"", "", ""))
			{
				outputString += "\r\n";
				outputString += "Product Root Directory Listing\r\n";
				outputString += "\r\n";

				// On success the summary records the root path, not the folder that was listed.
				outputString += productRootPath;
				outputString += "\r\n";
				outputString += "\r\n";
			}
			else
			{
				outputString += "\r\n";
				outputString += "Product Root Directory Listing\r\n";
				outputString += "\r\n";

				outputString += "FAILED\r\n";
				outputString += "\r\n";
				outputString += "\r\n";
				//fail
			}

			pB.Value += 1;
			pBT.Text = getProductDetailsToRetrieve();

			// Passing a filename makes callCommandLine capture ipconfig's output into
			// ipconfig.txt.
			if(callCommandLine("ipconfig","/all", "ipconfig.txt",""))
			{
				outputString += "\r\n";
				outputString += "IPConfig check\r\n";
				outputString += "\r\n";

				outputString += "SUCCESSFUL\r\n";
				outputString += "\r\n";
				outputString += "\r\n";
			}
			else
			{
				outputString += "\r\n";
				outputString += "IPConfig check\r\n";
				outputString += "\r\n";

				outputString += "FAILED\r\n";
				outputString += "\r\n";
				outputString += "\r\n";
			}

			pB.Value += 1;
			pBT.Text = getProductDetailsToRetrieve();

			outputString += generateAndCopyMSINFO32();
			pB.Value += 1;
			pBT.Text = getProductDetailsToRetrieve();

			outputString += "\r\n";
			outputString += "Files\r\n";
			outputString += "\r\n";
			// Appended after the "Files" heading so that each section's results appear under it.
			outputString += copyFiles(ref pB);
			pB.Value += 1;
			pBT.Text = getProductDetailsToRetrieve();

			try
			{
				using ( StreamWriter sw = File.CreateText(productRootPath + "\\" + supportFolder + "//product information.txt") ) 
				{
					sw.Write(outputString);
				}
			}
			catch(Exception ex)
			{
				// The exception text is put in outputString but not returned; the caller only sees
				// false.
				outputString = ex.ToString();
				return false;
			}
			return true;
        }
	}
}
