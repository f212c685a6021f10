// The parts of the imported product's settings classes (namespaces Ninja.*) that the importer's copies use:
// what its settings files hold (read through XmlSerializer), nothing of its behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Xml.Serialization;
using Ninja.Core.Policies;
using NinjaImporter.NinjaSettings;

namespace Ninja.Core
{
	/// <summary>The version of the product's settings class.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
	public class NinjaVersionAttribute : Attribute
	{
		public NinjaVersionAttribute(string version)
		{
			Version = new Version(version);
		}

		public Version Version { get; private set; }
	}

	public static class VersionUtils
	{
		/// <summary>The version a settings class declares (NinjaVersion); 1.0 when it declares none.</summary>
		public static Version GetVersion(Type type)
		{
			object[] attributes = type.GetCustomAttributes(typeof(NinjaVersionAttribute), false);
			return attributes.Length == 0 ? new Version(1, 0) : ((NinjaVersionAttribute)attributes[0]).Version;
		}
	}

	public static class NinjaConfigurationManager
	{
		/// <summary>The configuration section of that name in the running program's config file; null when it has none.</summary>
		public static object GetConfiguration(string sectionName)
		{
			return System.Configuration.ConfigurationManager.GetSection(sectionName);
		}
	}

	/// <summary>Marks what supplies settings (the importer's custom rule actions).</summary>
	public interface ISettingsProvider
	{
	}
}

// Imported by the copied settings classes; nothing of them is used here.
namespace Ninja.Core.ComponentModel { }
namespace Ninja.Core.Logging { }
namespace Ninja.Core.Connections { }
namespace Ninja.Core.GeneralSettings { }

namespace Ninja.Core.Collections
{
	/// <summary>Strings without repeats (compared without case).</summary>
	[Serializable]
	public class UniqueStringCollection : ICollection
	{
		private readonly List<string> items = new List<string>();

		public int Count { get { return items.Count; } }
		public bool IsSynchronized { get { return false; } }
		public object SyncRoot { get { return items; } }
		public string this[int index] { get { return items[index]; } }

		public void Add(string value)
		{
			if (!Contains(value))
				items.Add(value);
		}

		public bool Contains(string value)
		{
			return items.Exists(s => string.Equals(s, value, StringComparison.OrdinalIgnoreCase));
		}

		public void Remove(string value)
		{
			items.RemoveAll(s => string.Equals(s, value, StringComparison.OrdinalIgnoreCase));
		}

		public void Clear()
		{
			items.Clear();
		}

		public void CopyTo(Array array, int index)
		{
			((ICollection)items).CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}

namespace Ninja.Core.ConnectionFiltering
{
	/// <summary>An address, a range (start, end) or a subnet (address, mask); written as text in the settings file.</summary>
	[Serializable]
	public class IpRange
	{
		[XmlIgnore] public IPAddress StartIp { get; set; }
		[XmlIgnore] public IPAddress EndIp { get; set; }
		public IpRangeType Type { get; set; }

		[XmlElement("StartIp")]
		public string StartIpText
		{
			get { return StartIp == null ? null : StartIp.ToString(); }
			set { StartIp = string.IsNullOrEmpty(value) ? IPAddress.Any : IPAddress.Parse(value); }
		}

		[XmlElement("EndIp")]
		public string EndIpText
		{
			get { return EndIp == null ? null : EndIp.ToString(); }
			set { EndIp = string.IsNullOrEmpty(value) ? IPAddress.Any : IPAddress.Parse(value); }
		}
	}

	[Serializable]
	public class IpRangeCollection : List<IpRange>
	{
	}

	/// <summary>A DNS blocklist server.</summary>
	[Serializable]
	public class RBLServer
	{
		public string Name { get; set; }
	}

	[Serializable]
	public class RBLServerCollection : List<RBLServer>
	{
	}
}

namespace Ninja.Plugins.AntiSpamPlugin
{
	/// <summary>Hosts (addresses) whose mail the anti-spam checks trust.</summary>
	[Serializable]
	public class TrustedHostsCollection : Ninja.Core.Collections.UniqueStringCollection
	{
	}

	/// <summary>The automatic whitelist of the addresses users write to.</summary>
	[Serializable]
	[Ninja.Core.NinjaVersion("1.0")]
	public class AutoWhiteListRule : AntiSpamRuleBase
	{
		public override Version CurrentVersion
		{
			get { return new Version("1.0"); }
		}

		public override AntiSpamRuleActions Action
		{
			get { return AntiSpamRuleActions.Allow; }
			set { }
		}
	}
}

namespace Ninja.Plugins.AttachmentFilteringPlugin
{
	[Serializable]
	public class AttachmentFilteringRule
	{
		public string DisplayName { get; set; }
		public Action Action { get; set; }
		public Direction Direction { get; set; }
		/// <summary>Extensions; for a smart rule, the ids of the file type groups.</summary>
		[XmlArrayItem("FileType")]
		public List<string> FileTypes { get; set; }
		public bool IsSmart { get; set; }
		public bool UseRegularExpressions { get; set; }
	}

	[Serializable]
	public class AttachmentFilteringGlobalSettings
	{
		public bool EnableExtensionFiltering { get; set; }
		/// <summary>In KB.</summary>
		public double MaxUncompressedSize { get; set; }
		public MaxUncompressedSizeOrNestedFilesReachedAction MaxUncompressedSizeAction { get; set; }
		public int MaxNestedFiles { get; set; }
		public MaxUncompressedSizeOrNestedFilesReachedAction MaxNestedFilesAction { get; set; }
		public ProcessingOrder ProcessingOrder { get; set; }
		public List<AttachmentFilteringRule> Rules { get; set; }
	}

	[Serializable]
	[Ninja.Core.NinjaVersion("1.0")]
	public class AttachmentFilteringPolicy : Policy
	{
		public override Version CurrentVersion
		{
			get { return new Version("1.0"); }
		}

		public List<AttachmentFilteringRule> Rules { get; set; }
	}

	[Serializable]
	[XmlInclude(typeof(AttachmentFilteringPolicy))]
	public class AttachmentFilteringPluginSettings : INinjaSettings
	{
		public AttachmentFilteringPluginSettings()
		{
			GlobalSettings = new AttachmentFilteringGlobalSettings();
			Policies = new List<Policy>();
		}

		public AttachmentFilteringGlobalSettings GlobalSettings { get; set; }
		public List<Policy> Policies { get; set; }
	}
}

namespace Ninja.Plugins.Disclaimers
{
	/// <summary>A disclaimer text in its HTML and plain forms, and where it goes.</summary>
	[Serializable]
	public class Template
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public TemplatePosition TemplatePosition { get; set; }
		public string TextHtmlPart { get; set; }
		public string TextPlainPart { get; set; }
	}

	[Serializable]
	public class TemplatesCollection : List<Template>, INinjaSettings
	{
	}
}
