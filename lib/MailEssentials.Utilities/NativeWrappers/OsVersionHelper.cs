using System;
using System.Runtime.InteropServices;

namespace MailEssentials.Utilities.NativeWrappers
{
	public static class OsVersionHelper
	{
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct OSVERSIONINFOEX
		{
			public int dwOSVersionInfoSize, dwMajorVersion, dwMinorVersion, dwBuildNumber, dwPlatformId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string szCSDVersion;
			public short wServicePackMajor, wServicePackMinor, wSuiteMask;
			public byte wProductType, wReserved;
		}

		[DllImport("ntdll.dll")]
		private static extern int RtlGetVersion(ref OSVERSIONINFOEX info);

		private const byte VER_NT_WORKSTATION = 1;

		/// <summary>True on a Windows server edition (product type other than workstation).</summary>
		public static bool IsWindowsServer()
		{
			if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
				return false;
			var info = new OSVERSIONINFOEX { dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX)) };
			return RtlGetVersion(ref info) == 0 && info.wProductType != VER_NT_WORKSTATION;
		}
	}
}
