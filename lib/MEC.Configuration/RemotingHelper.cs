using System;
using System.Configuration;
using System.IO;
using System.Runtime.Serialization;
using MailEssentials.Logger;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using ML.Remoting;

namespace MEC.Configuration
{
	/// <summary>
	/// The configuration back end behind MEC.Configuration.Base.IRemotingHelper: a remoting
	/// component that the remoting host publishes. Settings that the plug-ins read as rules go
	/// through ConfigurationService under the same rule names and fields; settings of
	/// MailEssentials.Configuration through its sections; files through the product's paths;
	/// statuses that callers push are kept here. The members are grouped by area in the
	/// RemotingHelper.*.cs files.
	/// </summary>
	public partial class RemotingHelper : MarshalByRefObject, IRemotingHelper, IRemotingComponent
	{
		private static readonly ILoggerEx Log = LogManager.GetLogger("RemotingHelper");

		/// <summary>Settings folder the host handed to Init, with a trailing separator.</summary>
		private static string _configDir;

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public bool Init(string ConfigDir)
		{
			_configDir = string.IsNullOrEmpty(ConfigDir) ? AppDomain.CurrentDomain.BaseDirectory : ConfigDir;
			if (!_configDir.EndsWith("/") && !_configDir.EndsWith("\\"))
				_configDir += Path.DirectorySeparatorChar;
			Log.Info("Init: settings in {0}", _configDir);
			return true;
		}

		public void UnInit()
		{
		}

		/// <summary>
		/// Gives a helper working in the caller's own process, initialized on the program's folder,
		/// for callers that create the class directly instead of reaching the published one.
		/// </summary>
		public RemotingHelper CreateInstance()
		{
			if (_configDir == null)
				Init(AppDomain.CurrentDomain.BaseDirectory);
			return this;
		}

		/// <summary>Folder of the settings files.</summary>
		private static string ConfigDir
		{
			get { return _configDir ?? AppDomain.CurrentDomain.BaseDirectory; }
		}

		/// <summary>The rules database; the instance published in this process when there is one.</summary>
		private static ConfigurationService Rules
		{
			get { return ConfigurationService.CreateInstance(); }
		}

		/// <summary>The product folder (app setting ProductPath), else the program's folder.</summary>
		private static string ProductPath
		{
			get { return ConfigurationManager.AppSettings["ProductPath"] ?? AppDomain.CurrentDomain.BaseDirectory; }
		}

		private static readonly object SettingsLock = new object();

		/// <summary>A settings object kept as XML in the settings folder; null when there is none.</summary>
		private static T LoadSettings<T>(string fileName) where T : class
		{
			return LoadSettingsFrom<T>(Path.Combine(ConfigDir, fileName));
		}

		/// <summary>Writes a settings object as XML into the settings folder.</summary>
		private static void SaveSettings<T>(string fileName, T value) where T : class
		{
			if (value == null)
				throw new ArgumentNullException("value");
			SaveSettingsTo(Path.Combine(ConfigDir, fileName), value);
		}

		private static T LoadSettingsFrom<T>(string path) where T : class
		{
			lock (SettingsLock)
			{
				if (!File.Exists(path))
					return null;
				using (FileStream fs = File.OpenRead(path))
					return (T)SettingsSerializer(typeof(T)).ReadObject(fs);
			}
		}

		/// <summary>Writes through a temporary file, so that a reader never sees half a file.</summary>
		private static void SaveSettingsTo<T>(string path, T value)
		{
			lock (SettingsLock)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				string tmp = path + ".tmp";
				using (FileStream fs = File.Create(tmp))
					SettingsSerializer(typeof(T)).WriteObject(fs, value);
				if (File.Exists(path))
					File.Delete(path);
				File.Move(tmp, path);
			}
		}

		/// <summary>
		/// Serializer of the settings files. Enum values are written as numbers: the settings
		/// objects start with enum fields at 0 where their enums begin at 1.
		/// </summary>
		private static DataContractSerializer SettingsSerializer(Type type)
		{
			return new DataContractSerializer(type, null, int.MaxValue, false, false, new EnumAsNumber());
		}

		private sealed class EnumAsNumber : IDataContractSurrogate
		{
			public Type GetDataContractType(Type type)
			{
				return type.IsEnum ? Enum.GetUnderlyingType(type) : type;
			}

			public object GetObjectToSerialize(object obj, Type targetType)
			{
				return obj is Enum ? Convert.ChangeType(obj, Enum.GetUnderlyingType(obj.GetType())) : obj;
			}

			public object GetDeserializedObject(object obj, Type targetType)
			{
				return targetType.IsEnum && obj != null && !(obj is Enum) ? Enum.ToObject(targetType, obj) : obj;
			}

			public object GetCustomDataToExport(System.Reflection.MemberInfo memberInfo, Type dataContractType) { return null; }
			public object GetCustomDataToExport(Type clrType, Type dataContractType) { return null; }
			public void GetKnownCustomDataTypes(System.Collections.ObjectModel.Collection<Type> customDataTypes) { }
			public Type GetReferencedTypeOnImport(string typeName, string typeNamespace, object customData) { return null; }
			public System.CodeDom.CodeTypeDeclaration ProcessImportedType(System.CodeDom.CodeTypeDeclaration typeDeclaration, System.CodeDom.CodeCompileUnit compileUnit) { return typeDeclaration; }
		}
	}
}
