using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using LANDETRO.Common.AutoUpdate.Base;

namespace LANDETRO.Common.AutoUpdate
{
	/// <summary>
	/// The update engine. For one component (the driver's parameter table) it runs, in order:
	/// the licence plug-in (app setting AuLicensePlugin; without a licence nothing is downloaded),
	/// the download of the component's files from REMOTEPATH/&lt;COMPONENTID&gt;/ over HTTP(S), the component's own
	/// updater (meta.xml &lt;Updater&gt;: VENDORUPDATEASSEMBLY/VENDORUPDATECLASS), the publishing plug-in (AuUpdatePlugin)
	/// and the notification plug-in (AuNotifyPlugin); plug-in settings hold assembly-qualified type names.
	/// The server keeps beside the files the version file &lt;BASENAME&gt;_current_revision.txt:
	/// [versiononfo] revision=, erpcount= and [files] &lt;name&gt;=&lt;SHA-256 in hex&gt;. A component whose version file
	/// matches the one kept in WORKINGDIRECTORYBASE\&lt;ENGINEID&gt;\ is up to date and nothing else runs; a new one is
	/// laid there as .tmp before publishing and kept once publishing succeeded.
	/// </summary>
	public class AuCore : MarshalByRefObject, IAUCore, IAUCoreContext
	{
		private const string CATEGORY = "AutoUpdate";

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public bool Init()
		{
			Trace.WriteLine("AuCore::Init()", CATEGORY);
			return true;
		}

		public void Uninit()
		{
			Trace.WriteLine("AuCore::Uninit()", CATEGORY);
		}

		public void DoUpdate(ref Hashtable parm)
		{
			string engine = (string)parm["ENGINEID"];
			Trace.WriteLine("AuCore::DoUpdate(" + engine + ")", CATEGORY);
			parm["UPDATEFINALSTATE"] = UPDATEFINALSTATE.AU_UPDATE_FAILED;

			RunPlugin("AuLicensePlugin", parm);
			if (!(parm["LICENSEFINALSTATE"] is LICENSEFINALSTATE) || (LICENSEFINALSTATE)parm["LICENSEFINALSTATE"] != LICENSEFINALSTATE.LICENSETRUE)
			{
				parm["DOWNLOADFINALSTATE"] = LicenceState(parm);
				Trace.WriteLine("Not licensed: " + parm["DOWNLOADFINALSTATE"], CATEGORY);
			}
			else if (Download(parm))
			{
				if ((DOWNLOADFINALSTATE)parm["DOWNLOADFINALSTATE"] == DOWNLOADFINALSTATE.DOWNLOADSUCCESSFUL_ISLATESTVERSION && parm["DOWNLOADFINALUPDATEDIRECTORY"] == null)
				{
					Trace.WriteLine(engine + " is up to date", CATEGORY);
					parm["UPDATEFINALSTATE"] = UPDATEFINALSTATE.AU_UP_TO_DATE;
					return;
				}
				if ((DOWNLOADFINALSTATE)parm["DOWNLOADFINALSTATE"] == DOWNLOADFINALSTATE.DOWNLOADSUCCESSFUL_ISLATESTVERSION && RunUpdater(parm))
				{
					string kept = Path.Combine(ComponentFolder(parm), VersionFileName(parm));
					File.Copy(Path.Combine((string)parm["DOWNLOADFINALUPDATEDIRECTORY"], VersionFileName(parm)), kept + ".tmp", true);
					RunPlugin("AuUpdatePlugin", parm);
					if ((UPDATEFINALSTATE)parm["UPDATEFINALSTATE"] == UPDATEFINALSTATE.UPDATESUCCESSFUL)
						File.Copy(kept + ".tmp", kept, true);
				}
			}
			Trace.WriteLine(string.Format("{0}: download {1}, update {2}", engine, parm["DOWNLOADFINALSTATE"], parm["UPDATEFINALSTATE"]), CATEGORY);
			RunPlugin("AuNotifyPlugin", parm);
		}

		private static DOWNLOADFINALSTATE LicenceState(Hashtable parm)
		{
			if (true.Equals(parm[CommonDefines.MSECPROPERTY_LICENSEVALIDKEY]) && !true.Equals(parm[CommonDefines.MSECPROPERTY_LICENSEENGINEENABLED]))
				return DOWNLOADFINALSTATE.DOWNLOADUNSUCCESSFUL_LICDISABLED;
			if (true.Equals(parm[CommonDefines.MSECPROPERTY_LICENSEVALIDKEY])
				&& (true.Equals(parm[CommonDefines.MSECPROPERTY_LICENSEEVALUATIONEXPIRED]) || true.Equals(parm[CommonDefines.MSECPROPERTY_LICENSEAVEXPIRED])))
				return DOWNLOADFINALSTATE.DOWNLOADUNSUCCESSFUL_KEYEXPIRED;
			return DOWNLOADFINALSTATE.DOWNLOADUNSUCCESSFUL_KEYINVALID;
		}

		private void RunPlugin(string setting, Hashtable parm)
		{
			string typeName = ConfigurationManager.AppSettings[setting];
			if (string.IsNullOrEmpty(typeName))
			{
				Trace.WriteLine("error: no " + setting + " set", CATEGORY);
				return;
			}
			IAUPlugin plugin = (IAUPlugin)Activator.CreateInstance(Type.GetType(typeName, true));
			if (!plugin.Init())
			{
				Trace.WriteLine("error: " + typeName + " failed to initialize", CATEGORY);
				return;
			}
			try
			{
				plugin.DoWork(parm, this);
			}
			finally
			{
				plugin.Uninit();
			}
		}

		private static string ComponentFolder(Hashtable parm)
		{
			return Path.Combine((string)parm["WORKINGDIRECTORYBASE"], (string)parm["ENGINEID"]);
		}

		private static string VersionFileName(Hashtable parm)
		{
			return (string)parm["BASENAME"] + "_current_revision.txt";
		}

		/// <summary>Fetches the version file and, when it differs from the kept one, every file it lists; false when the download failed (state set).</summary>
		private bool Download(Hashtable parm)
		{
			parm["DOWNLOADFINALSTATE"] = DOWNLOADFINALSTATE.DOWNLOADUNSUCCESSFUL_ERRORNOTSTARTED;
			string remote = (string)parm["REMOTEPATH"];
			if (string.IsNullOrEmpty(remote))
			{
				parm["DOWNLOADFINALSTATEERROR"] = "No update location";
				return false;
			}
			string baseUrl = remote.TrimEnd('/') + "/" + (string)parm["MSECPROPERTY_COMPONENTID"] + "/";
			string folder = Path.Combine(ComponentFolder(parm), "update");
			try
			{
				using (WebClient client = CreateClient(parm))
				{
					byte[] version = Fetch(client, baseUrl + VersionFileName(parm), parm);
					string kept = Path.Combine(ComponentFolder(parm), VersionFileName(parm));
					if (File.Exists(kept) && Section(File.ReadAllLines(kept), "versiononfo")["revision"] == Section(Lines(version), "versiononfo")["revision"])
					{
						parm["DOWNLOADFINALSTATE"] = DOWNLOADFINALSTATE.DOWNLOADSUCCESSFUL_ISLATESTVERSION;
						return true;
					}
					if (true.Equals(parm["CHECKUPDATES"]))
					{
						parm["DOWNLOADFINALSTATE"] = DOWNLOADFINALSTATE.DOWNLOADSUCCESSFUL_NOTLATESTVERSION;
						return true;
					}
					if (Directory.Exists(folder))
						Directory.Delete(folder, true);
					Directory.CreateDirectory(folder);
					foreach (KeyValuePair<string, string> file in Section(Lines(version), "files"))
					{
						byte[] data = Fetch(client, baseUrl + file.Key, parm);
						string hash;
						using (SHA256 sha = SHA256.Create())
							hash = BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "");
						if (!hash.Equals(file.Value, StringComparison.OrdinalIgnoreCase))
							throw new InvalidDataException(file.Key + ": checksum does not match");
						File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(file.Key)), data);
						Trace.WriteLine("Downloaded " + file.Key, CATEGORY);
					}
					File.WriteAllBytes(Path.Combine(folder, VersionFileName(parm)), version);
				}
			}
			catch (WebException ex)
			{
				parm["DOWNLOADFINALSTATE"] = ex.Response == null ? DOWNLOADFINALSTATE.DOWNLOADUNSUCCESSFUL_ERRORONCONNECTION : DOWNLOADFINALSTATE.DOWNLOADUNSUCCESSFUL_ERRORONDOWNLOAD;
				parm["DOWNLOADFINALSTATEERROR"] = ex.Message;
				return false;
			}
			catch (Exception ex)
			{
				parm["DOWNLOADFINALSTATE"] = DOWNLOADFINALSTATE.DOWNLOADUNSUCCESSFUL_ERRORONDOWNLOAD;
				parm["DOWNLOADFINALSTATEERROR"] = ex.Message;
				return false;
			}
			parm["DOWNLOADFINALSTATE"] = DOWNLOADFINALSTATE.DOWNLOADSUCCESSFUL_ISLATESTVERSION;
			parm["DOWNLOADFINALUPDATEDIRECTORY"] = folder;
			return true;
		}

		private static WebClient CreateClient(Hashtable parm)
		{
			WebClient client = new WebClient();
			if (!string.IsNullOrEmpty((string)parm["USER"]))
				client.Credentials = new NetworkCredential((string)parm["USER"], (string)parm["PASSWORD"]);
			if (true.Equals(parm["PROXYENABLED"]))
			{
				WebProxy proxy = new WebProxy((string)parm["PROXYESERVER"], (int)parm["PROXYPORT"]);
				if (true.Equals(parm["PROXYAUTHENABLED"]))
					proxy.Credentials = new NetworkCredential((string)parm["PROXYUSER"], (string)parm["PROXYPW"]);
				client.Proxy = proxy;
			}
			return client;
		}

		/// <summary>Downloads one file, trying MAXTRIES times (once when unset) while the connection fails.</summary>
		private static byte[] Fetch(WebClient client, string url, Hashtable parm)
		{
			int tries = parm["MAXTRIES"] is int ? Math.Max(1, (int)parm["MAXTRIES"]) : 1;
			for (int i = 1; ; i++)
			{
				try
				{
					return client.DownloadData(url);
				}
				catch (WebException ex)
				{
					Trace.WriteLine("Download of " + url + " failed (" + i + "): " + ex.Message, CATEGORY);
					if (ex.Response != null || i >= tries)
						throw;
				}
			}
		}

		private static string[] Lines(byte[] data)
		{
			return new StreamReader(new MemoryStream(data)).ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
		}

		/// <summary>The name=value pairs of one [section] of an INI text.</summary>
		private static Dictionary<string, string> Section(string[] lines, string name)
		{
			Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			bool inside = false;
			foreach (string raw in lines)
			{
				string line = raw.Trim();
				if (line.StartsWith("["))
					inside = line.Equals("[" + name + "]", StringComparison.OrdinalIgnoreCase);
				else if (inside && line.IndexOf('=') > 0)
					values[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
			}
			if (!values.ContainsKey("revision") && name == "versiononfo")
				values["revision"] = "";
			return values;
		}

		/// <summary>Hands the new files to the component's own updater named by its meta.xml; false when it fails.</summary>
		private bool RunUpdater(Hashtable parm)
		{
			string assembly = (string)parm["VENDORUPDATEASSEMBLY"], cls = (string)parm["VENDORUPDATECLASS"];
			if (string.IsNullOrEmpty(assembly) || string.IsNullOrEmpty(cls))
				return true;
			try
			{
				object updater = Activator.CreateInstance(assembly, cls).Unwrap();
				Type type = updater.GetType();
				if (!(bool)type.GetMethod("Init").Invoke(updater, null))
					throw new InvalidOperationException(cls + " failed to initialize");
				CONTEXT ctx = new CONTEXT { ComponentId = (string)parm["MSECPROPERTY_COMPONENTID"], UpdateDirectory = (string)parm["DOWNLOADFINALUPDATEDIRECTORY"] };
				type.GetMethod("DoWork").Invoke(updater, new object[] { ctx });
				type.GetMethod("Uninit").Invoke(updater, null);
				return true;
			}
			catch (Exception ex)
			{
				Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
				parm["UPDATEFINALSTATEERROR"] = inner.Message;
				Trace.WriteLine("error: updater " + cls + ": " + inner.Message, CATEGORY);
				return false;
			}
		}
	}
}
