/*
 * Asks the patch-check component for patches that match the context's product id and build number.
 * It chooses one of three CheckPatchUpdates overloads from the proxy and proxy-authentication
 * settings, then copies each returned patch into Context.PatchList for Notification to report.
 * Check returns true only when initialization and the query both succeed, and it disposes the
 * component on every path.
 */
using System;
using System.Diagnostics;

using MEC.NotificationServices;

using LANDETRO.Common.Win.Localization;

namespace MEC.PatchService
{
	internal class Downloader
	{
		private const string CATEGORY = "PatchSvc";

		private Context m_ctx;

		public Downloader(Context ctx)
		{
			this.m_ctx = ctx;
		}

		/// <summary>
		/// Check for Patch
		/// </summary>
		public bool Check()
		{
			// CheckPatchUpdates sets this by reference; if it stays 0, the loop adds nothing and
			// Check still returns true.
			int lpdwNumberOfPatches = 0;
			AutoPatchCheck autoPatchCheck = null;

			try
			{
				autoPatchCheck = new AutoPatchCheck();
				
				uint initResult = autoPatchCheck.Init();
				// Any nonzero Init result counts as failure, and no query is made.
				if(initResult == 0)
				{
					Trace.WriteLine("m_ctx.ProductID: " + this.m_ctx.ProductID, CATEGORY);
					Trace.WriteLine("m_ctx.BuildNumber: " + this.m_ctx.BuildNumber, CATEGORY);

					if (!m_ctx.ProxyEnabled)
					{
						Trace.WriteLine("Proxy Not Enabled", CATEGORY);
						autoPatchCheck.CheckPatchUpdates(this.m_ctx.ProductID, this.m_ctx.BuildNumber, 
							ref lpdwNumberOfPatches);
					}
					else
					{
						Trace.WriteLine("Proxy Enabled", CATEGORY);
						if(!m_ctx.ProxyAuth)
						{
							Trace.WriteLine("Proxy Authentication Not Enabled", CATEGORY);
							autoPatchCheck.CheckPatchUpdates(this.m_ctx.ProductID, this.m_ctx.BuildNumber, 
								ref lpdwNumberOfPatches, this.m_ctx.ProxyServer, this.m_ctx.ProxyPort);
						}
						else
						{
							Trace.WriteLine("Proxy Authentication Enabled", CATEGORY);
							autoPatchCheck.CheckPatchUpdates(this.m_ctx.ProductID , this.m_ctx.BuildNumber, 
								ref lpdwNumberOfPatches, this.m_ctx.ProxyServer, this.m_ctx.ProxyPort,
								this.m_ctx.ProxyUser, this.m_ctx.ProxyPass);
						}
					}

					Trace.WriteLine("Number of patches: " + lpdwNumberOfPatches, CATEGORY);

					// Each field is read by index and name and then cast. A type mismatch throws,
					// and the catch returns false, yet entries already added stay in the list.
					for (uint i=0; i < lpdwNumberOfPatches; i++)
					{
						PATCHENTRY patchEntry = new PATCHENTRY();
						patchEntry.patchlink = (string) autoPatchCheck.GetPatchField(i, "patchlink");
						patchEntry.patchnameid = (string) autoPatchCheck.GetPatchField(i, "patchnameid");
						patchEntry.patchcreationdate = (DateTime) autoPatchCheck.GetPatchField(i, "patchcreationdate");
						patchEntry.kblink = (string) autoPatchCheck.GetPatchField(i, "kblink");
						patchEntry.minbuildnumber = (int) autoPatchCheck.GetPatchField(i, "minbuildnumber");
						patchEntry.maxbuildnumber = (int) autoPatchCheck.GetPatchField(i, "maxbuildnumber");
						patchEntry.instdesc = (string) autoPatchCheck.GetPatchField(i, "instdesc");
						patchEntry.productid = (string) autoPatchCheck.GetPatchField(i, "productid");
						patchEntry.patchurl = (string) autoPatchCheck.GetPatchField(i, "patchurl");

						// Appends to the context's list rather than replacing it.
						this.m_ctx.PatchList.Add(patchEntry);	
					}

					return true;
				}
				else
				{
					Trace.WriteLine("Failed to initialize patch checking component", CATEGORY);
					return false;
				}
			}
			catch (Exception exc)
			{
				Trace.WriteLine("Failed to check for new patches - (string): " + exc.ToString(), CATEGORY);
				return false;
			}
			finally 
			{
				// Runs after either return, so the component is disposed on success, on failure
				// and on exception.
				if (autoPatchCheck != null)
					autoPatchCheck.Dispose();
			}			
		}
	}
}
