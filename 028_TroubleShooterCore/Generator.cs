// The collector run that the log collector UI (049) starts through its GENERATOR and cancels when its window closes:
// loads the product's task lists (tsConfig.xml), runs the actions, event log exports, external processes and file
// copies into the target folder, compresses it with Compressor.exe and, when Archive.UPLOAD is set, uploads the
// archive (HTTP, then FTP). Statics.GLOBAL_STATUS tells the pages where the run is.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TroubleShooter.Core.Actions;
using TroubleShooter.Core.CustomTasks;
using TroubleShooter.Core.EventLogs;
using TroubleShooter.Core.ExternalProcesses;
using TroubleShooter.Core.FileCopying;

namespace TroubleShooter.Core
{
	public static class Statics
	{
		public static STATUS GLOBAL_STATUS = STATUS.Idle;
	}

	public static class Archive
	{
		/// <summary>Upload the archive once it is made (the customer page's check box).</summary>
		public static bool UPLOAD;
		/// <summary>The archive of the last run.</summary>
		public static string PATH;
	}

	public class Generator
	{
		private readonly Utilities utilities = new Utilities();
		private CancellationTokenSource cts = new CancellationTokenSource();

		/// <summary>What to collect; Init loads tsConfig.xml beside the library when none is set.</summary>
		public ProductModel Model { get; set; }

		public void Init()
		{
			if (Model == null)
				Model = utilities.LoadModel();
			if (Model == null)
				return;
			if (string.IsNullOrEmpty(Model.TargetFolder))
				Model.TargetFolder = utilities.GetSupportLocation();
			if (string.IsNullOrEmpty(Model.InstallPath) && !string.IsNullOrEmpty(Model.RegistryInstallPath))
				Model.InstallPath = utilities.GetInstallPath(Model.RegistryInstallPath, Model.RegistryInstallPathKey);
			cts = new CancellationTokenSource();
			Statics.GLOBAL_STATUS = STATUS.Idle;
		}

		/// <summary>Runs every task, then compresses and uploads; returns (and leaves in GLOBAL_STATUS) how it ended.</summary>
		public STATUS Generate()
		{
			CancellationToken ct = cts.Token;
			Statics.GLOBAL_STATUS = STATUS.InProgress;
			Directory.CreateDirectory(Model.TargetFolder);
			bool failed = false;

			foreach (Models.Action action in Tasks(Model.Actions))
			{
				Type type = typeof(IAction).Assembly.GetType(typeof(IAction).Namespace + "." + action.Name);
				if (type == null)
				{
					Log.Warn(string.Format("No action named {0}, skipping.", action.Name));
					continue;
				}
				((IAction)Activator.CreateInstance(type, true)).Execute(Model, action, ct);
			}
			foreach (Models.EventLog eventLog in Tasks(Model.EventLogs))
				new EventLogExport().Execute(Model, eventLog, ct);
			foreach (ExternalProcess process in Tasks(Model.ExternalProcesses))
			{
				// cmd /c redirects the output itself; any other command is run and its output captured.
				IExternalProcess runner = Path.GetFileNameWithoutExtension(process.Command).Equals("cmd", StringComparison.OrdinalIgnoreCase)
					? (IExternalProcess)new SystemCmd() : new ExternalProcRun();
				runner.Execute(Model, process, ct);
			}
			foreach (FileCopy copy in Tasks(Model.FileCopyProcesses))
			{
				// Setup logs are found under the temp folder of the user who ran the setup.
				IFileCopy copier = (copy.SourceFolder ?? "").StartsWith("%TEMP%", StringComparison.OrdinalIgnoreCase)
					? (IFileCopy)new InstallLogCopyProcess() : new FileCopyProcess();
				copier.Execute(Model, copy, ct);
			}
			foreach (CustomTask custom in Tasks(Model.CustomTasks))
			{
				Type type = FindCustomTask(custom.Name);
				if (type != null)
					((ICustomTask)Activator.CreateInstance(type)).Execute(Model, custom, ct);
			}

			foreach (Models.ModelBase task in AllTasks())
				failed |= task.Status == TASK_STATUS.Failed;
			if (ct.IsCancellationRequested)
				return Statics.GLOBAL_STATUS = STATUS.Cancelled;

			Statics.GLOBAL_STATUS = STATUS.Compressing;
			Archive.PATH = Model.TargetFolder.TrimEnd(Path.DirectorySeparatorChar, '\\') + ".zip";
			TASK_STATUS compressed = utilities.Compress(Archive.PATH, Model.TargetFolder, ct);
			if (compressed == TASK_STATUS.Cancelled || ct.IsCancellationRequested)
				return Statics.GLOBAL_STATUS = STATUS.Cancelled;
			if (compressed != TASK_STATUS.Done || !File.Exists(Archive.PATH))
				return Statics.GLOBAL_STATUS = STATUS.Failed;

			if (Archive.UPLOAD)
			{
				Statics.GLOBAL_STATUS = STATUS.Uploading;
				TASK_STATUS uploaded = TASK_STATUS.Failed;
				if (Model.HTTP != null)
					uploaded = UploadUtilities.HTTPUpload(Archive.PATH, ct, Model.HTTP);
				if (uploaded == TASK_STATUS.Failed && Model.FTP != null)
					uploaded = UploadUtilities.FTPUpload(Archive.PATH, ct, Model.FTP);
				if (uploaded == TASK_STATUS.Cancelled)
					return Statics.GLOBAL_STATUS = STATUS.Cancelled;
				failed |= uploaded != TASK_STATUS.Done;
			}
			return Statics.GLOBAL_STATUS = failed ? STATUS.Failed : STATUS.Completed;
		}

		/// <summary>Stops the running task and the compression.</summary>
		public void Cancel()
		{
			cts.Cancel();
			utilities.CompressCancel();
		}

		/// <summary>The tasks whose Message tells what went wrong (the warnings page).</summary>
		public IEnumerable<Models.ModelBase> Warnings()
		{
			foreach (Models.ModelBase task in AllTasks())
				if (!string.IsNullOrEmpty(task.Message))
					yield return task;
		}

		private IEnumerable<Models.ModelBase> AllTasks()
		{
			var lists = new System.Collections.IEnumerable[] { Model.Actions, Model.EventLogs, Model.ExternalProcesses, Model.FileCopyProcesses, Model.CustomTasks };
			foreach (System.Collections.IEnumerable list in lists)
				if (list != null)
					foreach (Models.ModelBase task in list)
						if (task.IsEnabled)
							yield return task;
		}

		/// <summary>The enabled tasks of a list, each marked in progress as it is handed out; none once cancelled.</summary>
		private IEnumerable<T> Tasks<T>(List<T> list) where T : Models.ModelBase
		{
			if (list == null)
				yield break;
			foreach (T task in list.ToArray())
			{
				if (task.IsEnabled && !cts.IsCancellationRequested)
				{
					task.Status = TASK_STATUS.InProgress;
					yield return task;
				}
			}
		}

		private static Type FindCustomTask(string name)
		{
			foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				foreach (Type type in assembly.GetTypes())
					if (type.Name == name && typeof(ICustomTask).IsAssignableFrom(type))
						return type;
			Log.Warn(string.Format("No custom task named {0}, skipping.", name));
			return null;
		}
	}
}
