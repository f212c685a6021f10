// The task models that the collector's actions, copies, processes and event logs take and
// fill (read from tsConfig.xml through XmlSerializer): what each task is, where its output goes, how it ended.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TroubleShooter.Core.Models
{
	[Serializable]
	public class ModelBase
	{
		[XmlAttribute] public string Name { get; set; }
		/// <summary>The output file, in the target folder.</summary>
		[XmlAttribute] public string File { get; set; }
		/// <summary>The subfolder of the target folder the task writes into.</summary>
		[XmlAttribute] public string Folder { get; set; }
		[XmlAttribute] public bool IsEnabled { get; set; }
		[XmlIgnore] public TASK_STATUS Status { get; set; }
		/// <summary>What went wrong, for the warnings the user sees.</summary>
		[XmlIgnore] public string Message { get; set; }
	}

	[Serializable]
	public class EventLog : ModelBase
	{
		[XmlAttribute] public string LogName { get; set; }
		/// <summary>Only the entries of the last so many days; 0: all.</summary>
		[XmlAttribute] public int FilterPeriodDays { get; set; }
	}

	[Serializable]
	public class ExternalProcess : ModelBase
	{
		[XmlAttribute] public string Command { get; set; }
		[XmlAttribute] public string Parameters { get; set; }
		/// <summary>The process's output is written into File.</summary>
		[XmlAttribute] public bool IsOutputStreamed { get; set; }
	}

	[Serializable]
	public class FileCopy : ModelBase
	{
		[XmlAttribute] public string SourceFolder { get; set; }
		[XmlArrayItem("Include")] public List<string> IncludeFiles { get; set; }
		[XmlArrayItem("Exclude")] public List<string> ExcludeFiles { get; set; }
		/// <summary>Largest file copied, in MB; 0: no limit.</summary>
		[XmlAttribute] public int FileSizeLimit { get; set; }
		[XmlAttribute] public bool Recursive { get; set; }
		[XmlAttribute] public bool CreateSourceFolderStructure { get; set; }
		/// <summary>SourceFolder is relative to the product's install path.</summary>
		[XmlAttribute] public bool IsProductFilesCopy { get; set; }
	}

	/// <summary>A task of a product's own (ICustomTask); Name names its class.</summary>
	[Serializable]
	public class CustomTask : ModelBase
	{
	}
}
