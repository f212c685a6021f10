/*
 * Runs one auto-update step: it puts the downloaded update folder and, when one can be read, an
 * erp counter from a revision file into a property bag, publishes that bag to a repository, and
 * writes the outcome back into the caller's parameter table. The parm Hashtable carries both the
 * inputs and the results: UPDATEFINALSTATE, an optional erplevel and an error message. The bag is
 * created before the repository, and both are released as COM objects after the work whether it
 * succeeds or fails. Init and Uninit only write trace lines.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;

using MEC.Repository;
using LANDETRO.Common.AutoUpdate.Base;

namespace MEC.AutoUpdate
{
	public class AuUpdate : IAUPlugin
	{				
		 /// <summary>
		 /// Tag passed to every Trace.WriteLine call so this plugin's output can be grouped.
		 /// </summary>
		 const string CATEGORY = "AutoUpdate";
			
		public AuUpdate()
		{
			Trace.WriteLine("AuUpdate::AuUpdate()", CATEGORY);
			
		}		


		/// <summary>
		/// Does no setup and always reports success.
		/// </summary>
		public bool Init()
		{	
			Trace.WriteLine("AuUpdate::Init()", CATEGORY);			
			return true;
		}


		public void DoWork(Hashtable parm, IAUCoreContext aucore)
		{									
			Trace.WriteLine("AuUpdate::DoWork()", CATEGORY);
			Trace.WriteLine(string.Format("ENGINEID: {0}",
				parm["ENGINEID"] ),CATEGORY);
			Trace.WriteLine(string.Format("UPDATEFINALSTATE: {0}",
				parm["UPDATEFINALSTATE"])	,CATEGORY);
			
			
			IPropertyBag bag = null;			
			int hResult = CreatePropertyHolder(out bag);
			// A nonzero result marks the update failed before any repository exists, so there is
			// nothing to release on this early return.
			if (hResult != 0)
			{
				parm["UPDATEFINALSTATE"] = UPDATEFINALSTATE.AU_UPDATE_FAILED;
				return;
			}			
			string srcFolder = (string) parm["DOWNLOADFINALUPDATEDIRECTORY"];
			Trace.WriteLine("update dir=\""+srcFolder+"\"", CATEGORY);
			IRepository rep = null;
			
			
			try
			{
				rep = new RepositoryClass();			
				object value = srcFolder;
				bag.Write("http://schemas.landetro.com/selranix/repository/srcfolder",
					ref value);

				// Ensure the final version pointer file exists; if missing, try to restore from .tmp
				try {
					// Builds the same path that read_erp_counter reads, so a restored copy is
					// found by the counter read that follows; for example, base C:\w, engine E1
					// and basename app give C:\w\E1\app_current_revision.txt.
					string workingDir = (string)parm["WORKINGDIRECTORYBASE"] + "\\" + (string)parm["ENGINEID"] + "\\";
					string baseName = (string)parm["BASENAME"];
					string currentRevisionFilePath = Path.Combine(workingDir, baseName + "_current_revision.txt");
					string tmpBackup = currentRevisionFilePath + ".tmp";
					if (!File.Exists(currentRevisionFilePath) && File.Exists(tmpBackup)) {
						File.Copy(tmpBackup, currentRevisionFilePath, true);
						Trace.WriteLine("AuUpdate: restored missing version file from .tmp", CATEGORY);
					}
				} catch (Exception er) {
					Trace.WriteLine("AuUpdate: failed to ensure version file presence: " + er.Message, CATEGORY);
				}

				// read erpcount
				int counter = read_erp_counter(parm);
				Trace.WriteLine("AuUpdate: erp count " + counter, CATEGORY);
				// A result of -1 means neither file gave a counter; the erpcounter entry is then
				// left out, but Publish still runs.
				if(counter != -1)
				{
					value = counter;
					bag.Write("http://schemas.landetro.com/selranix/repository/erpcounter",
						ref value);

				}
				

				// An exception here sends control to the outer catch, so the state is set to up to
				// date only after Publish returns.
				rep.Publish((string)parm["MSECPROPERTY_REPID"], bag);

				parm["UPDATEFINALSTATE"] = UPDATEFINALSTATE.AU_UP_TO_DATE;


				// read optional erplevel
				try
				{						
					object erpLevel = null;

					bag.RemoteRead("http://schemas.landetro.com/selranix/repository/erplevel",
						ref erpLevel, null, 0, null);
					// If erplevel was never set, unboxing null to int throws; the catch below then
					// leaves the erplevel key out of parm.
					int iErp = (int) erpLevel;
					Trace.WriteLine( "AuUpdate: erplevel " + iErp, CATEGORY);
					parm["http://schemas.landetro.com/selranix/repository/erplevel"] = erpLevel;
				}
				catch(Exception)
				{
					Trace.WriteLine("AuUpdate: no erplevel", CATEGORY);
				}

				try
				{
					// Releases the repository on the success path; a failure here is only logged
					// and does not change the final state.
					Marshal.ReleaseComObject(rep);
				}
				catch(InvalidCastException)
				{
					Trace.WriteLine("error: repository not a COM object", CATEGORY);
				}
				catch(NullReferenceException)
				{
					Trace.WriteLine("error: repository is null", CATEGORY);
				}
				catch(Exception e)
				{
					Trace.WriteLine("error: repository exception: " + e.Message, CATEGORY);
				}
			}
			catch(Exception e)
			{
				// Failure path: releases the repository, still tries to pass erplevel back, then
				// records the failed state and the exception message.
				Trace.WriteLine("Error updating local files: " + e.Message, CATEGORY);

				if (rep != null)
				{
					try
					{
						Marshal.ReleaseComObject(rep);
					}
					catch(Exception re)
					{
						Trace.WriteLine("error: repository exception: " + re.Message, CATEGORY);
					}
				}

				// read optional erplevel
				try
				{						
					object erpLevel = null;

					bag.RemoteRead("http://schemas.landetro.com/selranix/repository/erplevel",
						ref erpLevel, null, 0, null);
					int iErp = (int) erpLevel;
					Trace.WriteLine( "AuUpdate: erplevel " + iErp, CATEGORY);
					parm["http://schemas.landetro.com/selranix/repository/erplevel"] = erpLevel;
				}
				catch(Exception)
				{
					Trace.WriteLine("AuUpdate: no erplevel", CATEGORY);
				}

				parm["UPDATEFINALSTATE"] = UPDATEFINALSTATE.AU_UPDATE_FAILED;
				parm["UPDATEFINALSTATEERROR"] = e.Message;
			}
			finally
			{
				// Runs on every path after the bag was created, so the bag is released whatever
				// the outcome.
				if (bag != null)
				{
					try
					{
						Marshal.ReleaseComObject(bag);
					}
					catch(InvalidCastException)
					{
						Trace.WriteLine("error: IPropertyBag not a COM object", CATEGORY);
					}
					catch(NullReferenceException)
					{
						Trace.WriteLine("error: IPropertyBag is null", CATEGORY);
					}
					catch(Exception e)
					{
						Trace.WriteLine("error: IPropertyBag exception: " + e.Message, CATEGORY);
					}
				}
			}			
		}
		
		
		public void Uninit()
		{		
			Trace.WriteLine("AuUpdate::Uninit()", CATEGORY);
		}



		/// <summary>
		/// Returns 0 so that DoWork's nonzero check treats creation as a success.
		/// </summary>
		private static int CreatePropertyHolder(out IPropertyBag bag) { bag = new LANDETRO.ML.MiddleMan.PropertyHolder(); return 0; }
		

		/// <summary>
		/// Casting to uint turns the default of -1 into 0xFFFFFFFF, the sentinel that
		/// read_erp_counter compares against.
		/// </summary>
		private static uint GetPrivateProfileInt(string lpAppName,
			string lpKeyName, int nDefault, string lpFileName) { return (uint)LANDETRO.Common.PrivateProfile.GetPrivateProfileInt(lpAppName, lpKeyName, nDefault, lpFileName); }



		/// <summary>
		/// Reads erpcount from the revision file and falls back to its .tmp copy; for example, a
		/// missing key gives 0xFFFFFFFF, and a .tmp holding erpcount=7 then yields 7.
		/// </summary>
		int read_erp_counter(Hashtable parm)
		{
			string file = (string) parm["WORKINGDIRECTORYBASE"] + "\\" + (string) parm["ENGINEID"];
			file = file + "\\" + (string) parm["BASENAME"] + "_current_revision.txt";
			Trace.WriteLine("AuUpdate: version file: " + file, CATEGORY);
			uint result = GetPrivateProfileInt("versiononfo", "erpcount", -1, file);
			if (result == 0xFFFFFFFF)
			{
				// try the .tmp backup file
				string tmpFile = file + ".tmp";
				try
				{
					if (File.Exists(tmpFile))
					{
						uint r2 = GetPrivateProfileInt("versiononfo", "erpcount", -1, tmpFile);
						if (r2 != 0xFFFFFFFF)
						{
							return Convert.ToInt32(r2);
						}
					}
				}
				catch
				{
				}

				return -1;
			}

			// A value above int.MaxValue, other than the sentinel, throws OverflowException, and
			// DoWork's outer catch handles it.
			return Convert.ToInt32(result);
		}


		
		
	}
}
