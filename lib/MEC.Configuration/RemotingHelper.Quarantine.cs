using System;
using System.Configuration;
using System.IO;
using System.Threading;
using MEC.Configuration.Base;

namespace MEC.Configuration
{
	/// <summary>
	/// Quarantine settings (QuarantineSettings.xml in the settings folder: retention, spam store
	/// folder, user digest settings) with the live sizes of the quarantine stores and the free
	/// disk space.
	/// </summary>
	public partial class RemotingHelper
	{
		private const string QuarantineSettingsFile = "QuarantineSettings.xml";

		private static readonly object _quarLock = new object();
		private static string _malwareStoreSizeCache;
		private static bool _malwareStoreCounting;

		/// <summary>The quarantine store of the quarantine store server (app setting QuarStorePath, else QuarStoreFB in the product folder).</summary>
		private static string DefaultSpamQuarantineFolder
		{
			get { return ConfigurationManager.AppSettings["QuarStorePath"] ?? Path.Combine(ProductPath, "QuarStoreFB"); }
		}

		public QuarantineSettingsObj GetQuarantineSettings()
		{
			QuarantineSettingsObj qs;
			lock (_quarLock)
			{
				qs = LoadSettings<QuarantineSettingsObj>(QuarantineSettingsFile) ?? new QuarantineSettingsObj();
			}
			if (qs.GeneralSettings == null)
				qs.GeneralSettings = new QuarantineSettingsGeneralObj();
			if (qs.UserSettingsObj == null)
				qs.UserSettingsObj = new QuarantineSettingsUserSettingsObj();
			if (string.IsNullOrEmpty(qs.GeneralSettings.SpamQuarantineStoreFolder))
				qs.GeneralSettings.SpamQuarantineStoreFolder = DefaultSpamQuarantineFolder;
			qs.GeneralSettings.QuarntineStoreSize = FormatSize(FolderSize(qs.GeneralSettings.SpamQuarantineStoreFolder));
			qs.GeneralSettings.FreeDiskSpace = FreeBytes(qs.GeneralSettings.SpamQuarantineStoreFolder) / (1024m * 1024m);
			return qs;
		}

		public QuarantineSettingsGeneralObj GetQuarantineSettingsGeneral()
		{
			return GetQuarantineSettings().GeneralSettings;
		}

		public QuarantineSettingsUserSettingsObj GetQuarantineSettingsUserSettings()
		{
			return GetQuarantineSettings().UserSettingsObj;
		}

		/// <summary>Saves the settings; a spam store folder or quarantine URL left empty keeps the saved one; the user list without its Delete entries.</summary>
		public void SaveQuarantineSettings(QuarantineSettingsObj qs)
		{
			if (qs == null)
				throw new ArgumentNullException("qs");
			lock (_quarLock)
			{
				QuarantineSettingsObj saved = LoadSettings<QuarantineSettingsObj>(QuarantineSettingsFile);
				QuarantineSettingsObj toSave = new QuarantineSettingsObj();
				toSave.GeneralSettings = qs.GeneralSettings ?? new QuarantineSettingsGeneralObj();
				toSave.UserSettingsObj = qs.UserSettingsObj ?? new QuarantineSettingsUserSettingsObj();
				// an address the page removed comes as an entry marked Delete: it is no longer kept
				if (toSave.UserSettingsObj.Emails != null)
					toSave.UserSettingsObj.Emails.RemoveAll(e => e.ActionToDo == EmailAction.Delete);
				// the settings page has no field for the quarantine URL (setup and the wizard write it): left empty, the saved one stays
				if (string.IsNullOrEmpty(toSave.UserSettingsObj.QuarantineUrl) && saved != null && saved.UserSettingsObj != null)
					toSave.UserSettingsObj.QuarantineUrl = saved.UserSettingsObj.QuarantineUrl;
				string folder = toSave.GeneralSettings.SpamQuarantineStoreFolder;
				if (string.IsNullOrEmpty(folder) && saved != null && saved.GeneralSettings != null)
					folder = saved.GeneralSettings.SpamQuarantineStoreFolder;
				// sizes are measured when read, not kept
				toSave.GeneralSettings = new QuarantineSettingsGeneralObj
				{
					SpamQuarantineStoreFolder = folder,
					EmailRetention = toSave.GeneralSettings.EmailRetention
				};
				SaveSettings(QuarantineSettingsFile, toSave);
			}
			Log.Info("SaveQuarantineSettings: retention {0} days", qs.GeneralSettings == null ? 0 : qs.GeneralSettings.EmailRetention);
		}

		/// <summary>
		/// Size of the malware quarantine store. The folder is measured in the background; until a
		/// first measure exists "counting" is returned. isGetCached returns the last measure.
		/// </summary>
		public string GetMalwareQuarantineStoreSize(bool isGetCached)
		{
			string folder = Self.GetMSECQuarantineStorePath();
			if (!isGetCached)
			{
				string size = FormatSize(FolderSize(folder));
				lock (_quarLock)
					_malwareStoreSizeCache = size;
				return size;
			}
			lock (_quarLock)
			{
				if (!_malwareStoreCounting)
					StartMalwareCount(folder);
				return _malwareStoreSizeCache ?? "counting";
			}
		}

		private static void StartMalwareCount(string folder)
		{
			_malwareStoreCounting = true;
			ThreadPool.QueueUserWorkItem(delegate
			{
				string size = null;
				try
				{
					size = FormatSize(FolderSize(folder));
				}
				catch (Exception ex)
				{
					Log.Error("Measuring the malware quarantine: {0}", ex.Message);
				}
				lock (_quarLock)
				{
					if (size != null)
						_malwareStoreSizeCache = size;
					_malwareStoreCounting = false;
				}
			});
		}

		public string GetSpamQuarantineStoreSize()
		{
			return GetQuarantineSettings().GeneralSettings.QuarntineStoreSize;
		}

		/// <summary>Free space of the disk that holds the product.</summary>
		public string GetFreeDiskSpace()
		{
			return FormatSize(FreeBytes(ProductPath));
		}

		private static long FolderSize(string folder)
		{
			if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
				return 0;
			long total = 0;
			foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
			{
				try
				{
					total += new FileInfo(file).Length;
				}
				catch (IOException)
				{
					// removed while counting
				}
			}
			return total;
		}

		private static long FreeBytes(string path)
		{
			try
			{
				string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? ProductPath : path);
				while (!Directory.Exists(full) && Path.GetDirectoryName(full) != null)
					full = Path.GetDirectoryName(full);
				DriveInfo best = null;
				foreach (DriveInfo drive in DriveInfo.GetDrives())
				{
					if (drive.IsReady && full.StartsWith(drive.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase)
						&& (best == null || drive.RootDirectory.FullName.Length > best.RootDirectory.FullName.Length))
						best = drive;
				}
				return best == null ? 0 : best.AvailableFreeSpace;
			}
			catch (Exception ex)
			{
				Log.Error("Free disk space of {0}: {1}", path, ex.Message);
				return 0;
			}
		}

		private static string FormatSize(long bytes)
		{
			string[] units = { "bytes", "KB", "MB", "GB", "TB" };
			double value = bytes;
			int unit = 0;
			while (value >= 1024 && unit < units.Length - 1)
			{
				value /= 1024;
				unit++;
			}
			return unit == 0 ? string.Format("{0} {1}", bytes, units[0]) : string.Format("{0:F2} {1}", value, units[unit]);
		}
	}
}
