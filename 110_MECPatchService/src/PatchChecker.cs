/*
 * The patch service's remoting face (IPatchChecker), published by the remoting host (073) for the dashboard and
 * the patch checking page: the patches that the patch check library lists for this product and build, each with
 * its state from the deployed-patch status list <ProductPath>/patches/PatchStatus.xml (the file the updating page
 * reads), and the download and run of one patch into that folder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Xml.Serialization;

using MEC.Configuration.Base;
using ML.Remoting;

namespace MEC.PatchService
{
	public class PatchChecker : MarshalByRefObject, IPatchChecker, IRemotingComponent
	{
		private const string CATEGORY = "PatchSvc";

		private static readonly object m_lock = new object();

		public bool Init(string configDir)
		{
			return true;
		}

		public void UnInit()
		{
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public List<PatchRelease> GetPatches()
		{
			List<PatchState> states = LoadDeployedPatchStatusList(Scope.Server);
			List<PatchRelease> releases = new List<PatchRelease>();
			foreach (PATCHENTRY patch in CheckPatches())
			{
				PatchState state = states.Find(s => string.Equals(s.PatchId, patch.patchnameid, StringComparison.OrdinalIgnoreCase));
				PatchRelease release = new PatchRelease();
				release.PatchId = patch.patchnameid;
				release.PatchStatus = state == null ? PatchStatus.Pending : state.Status;
				releases.Add(release);
			}
			return releases;
		}

		/// <summary>
		/// Asks the patch check library for this product's patches, as the patch service's Downloader does, reading
		/// the fields the list needs (the creation date is a VARIANT date, which Mono does not hand back).
		/// </summary>
		private List<PATCHENTRY> CheckPatches()
		{
			Context ctx = new Context(null, null);
			ctx.ReadProduct();

			List<PATCHENTRY> patches = new List<PATCHENTRY>();
			using (AutoPatchCheck autoPatchCheck = new AutoPatchCheck())
			{
				if (autoPatchCheck.Init() != 0)
					throw new InvalidOperationException("Failed to initialize patch checking component");

				int count = 0;
				try
				{
					autoPatchCheck.CheckPatchUpdates(ctx.ProductID, ctx.BuildNumber, ref count);
				}
				catch (Exception exc)
				{
					// no list to show: the check failed
					Trace.WriteLine("Failed to check for new patches: " + exc.Message, CATEGORY);
					count = 0;
				}
				for (uint i = 0; i < count; i++)
				{
					PATCHENTRY patchEntry = new PATCHENTRY();
					patchEntry.patchnameid = (string)autoPatchCheck.GetPatchField(i, AutoPatchCheck.APC_FIELD_PATCHNAMEID);
					patchEntry.patchurl = (string)autoPatchCheck.GetPatchField(i, AutoPatchCheck.APC_FIELD_PATCHURL);
					patches.Add(patchEntry);
				}
			}
			Trace.WriteLine("Number of patches: " + patches.Count, CATEGORY);
			return patches;
		}

		public void InstallPatch(string patchId)
		{
			PATCHENTRY patch = CheckPatches().Find(p => string.Equals(p.patchnameid, patchId, StringComparison.OrdinalIgnoreCase));
			try
			{
				if (patch.patchnameid == null)
					throw new ArgumentException("No such patch: " + patchId);

				SetStatus(patchId, PatchStatus.Downloading);
				string file = Path.Combine(PatchFolder, Path.GetFileName(new Uri(patch.patchurl).LocalPath));
				using (WebClient client = new WebClient())
					client.DownloadFile(patch.patchurl, file);

				SetStatus(patchId, PatchStatus.Installing);
				using (Process process = Process.Start(new ProcessStartInfo(file) { UseShellExecute = false }))
				{
					process.WaitForExit();
					Trace.WriteLine("Patch " + patchId + " exit code: " + process.ExitCode, CATEGORY);
					SetStatus(patchId, process.ExitCode == 0 ? PatchStatus.Installed : PatchStatus.Failed);
				}
			}
			catch (Exception exc)
			{
				Trace.WriteLine("Failed to install patch " + patchId + ": " + exc, CATEGORY);
				SetStatus(patchId, PatchStatus.Failed);
			}
		}

		private void SetStatus(string patchId, PatchStatus status)
		{
			lock (m_lock)
			{
				List<PatchState> states = LoadDeployedPatchStatusList(Scope.Server);
				PatchState state = states.Find(s => string.Equals(s.PatchId, patchId, StringComparison.OrdinalIgnoreCase));
				if (state == null)
				{
					state = new PatchState();
					state.PatchId = patchId;
					states.Add(state);
				}
				state.Status = status;
				SaveDeployedPatchStatusList(states, Scope.Server);
			}
		}

		private static string PatchFolder
		{
			get { return Path.Combine(ConfigurationManager.AppSettings["ProductPath"] ?? ".", "patches"); }
		}

		public List<PatchState> LoadDeployedPatchStatusList(Scope scope)
		{
			string file = Path.Combine(PatchFolder, "PatchStatus.xml");
			if (!File.Exists(file))
				return new List<PatchState>();
			using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				return (List<PatchState>)new XmlSerializer(typeof(List<PatchState>)).Deserialize(stream);
		}

		public void SaveDeployedPatchStatusList(List<PatchState> states, Scope scope)
		{
			Directory.CreateDirectory(PatchFolder);
			using (FileStream stream = new FileStream(Path.Combine(PatchFolder, "PatchStatus.xml"), FileMode.Create, FileAccess.Write, FileShare.Read))
				new XmlSerializer(typeof(List<PatchState>)).Serialize(stream, states);
		}
	}
}
