namespace MailEssentials.Utilities
{
	public static class Environment
	{
		public static bool Is64BitOperatingSystem()
		{
			return System.Environment.Is64BitOperatingSystem;
		}
	}
}
