using Microsoft.Win32;

namespace MailEssentials.Utilities
{
	public interface IRegistryServices
	{
		object GetValue(RegistryHive hive, string path, string name, RegistryView view);
		bool PathExists(RegistryHive hive, string path, RegistryView view);
		bool TryGetValue<T>(RegistryHive hive, string path, string name, out T value, RegistryView view);
		T GetValueFromHklm32<T>(string path, string name);
	}

	/// <summary>Reads the machine's registry in the view asked for.</summary>
	public class RegistryServices : IRegistryServices
	{
		/// <summary>The value, or null when the key or the value is missing.</summary>
		public object GetValue(RegistryHive hive, string path, string name, RegistryView view)
		{
			using (RegistryKey root = RegistryKey.OpenBaseKey(hive, view))
			using (RegistryKey key = root.OpenSubKey(path))
			{
				return key == null ? null : key.GetValue(name);
			}
		}

		public bool PathExists(RegistryHive hive, string path, RegistryView view)
		{
			using (RegistryKey root = RegistryKey.OpenBaseKey(hive, view))
			using (RegistryKey key = root.OpenSubKey(path))
			{
				return key != null;
			}
		}

		/// <summary>False when the value is missing or is not of type T.</summary>
		public bool TryGetValue<T>(RegistryHive hive, string path, string name, out T value, RegistryView view)
		{
			object raw = GetValue(hive, path, name, view);
			if (raw is T)
			{
				value = (T)raw;
				return true;
			}
			value = default(T);
			return false;
		}

		/// <summary>A value of HKLM in the 32-bit view; default(T) when it is missing.</summary>
		public T GetValueFromHklm32<T>(string path, string name)
		{
			T value;
			TryGetValue(RegistryHive.LocalMachine, path, name, out value, RegistryView.Registry32);
			return value;
		}
	}
}
