// Stand-in for the wrapper over the native MIME library's exports (mimecom.dll: InitMimeCOMW,
// CreateMimeMessage, UninitMimeCOM) that callers reach as MailEssentials.Utilities.NativeWrappers.Mime.MimeFactory.
// What it really does: InitW makes a context for a temp folder that must exist, CreateMimeMessage makes an
// empty managed message (MimeEntityObject) in a live context, Uninit ends the context.
using System;
using System.IO;
using System.Runtime.InteropServices;
using LANDETRO.MimeCOM;

namespace MailEssentials.Utilities.NativeWrappers.Mime
{
	public static class MimeFactory
	{
		public static void InitW(string tempPath, ref IntPtr context)
		{
			if (!Directory.Exists(tempPath))
				throw new DirectoryNotFoundException("MIME library: temp folder not found: " + tempPath);
			context = GCHandle.ToIntPtr(GCHandle.Alloc(tempPath));
		}

		public static void Uninit(IntPtr context)
		{
			GCHandle.FromIntPtr(context).Free();
		}

		public static IMimeMessage CreateMimeMessage(IntPtr context)
		{
			if (context == IntPtr.Zero || !GCHandle.FromIntPtr(context).IsAllocated)
				throw new InvalidOperationException("MIME library: not initialized");
			return new MimeEntityObject();
		}
	}
}

namespace MailEssentials.Utilities.NativeWrappers.Mime.Analytics
{
	// The library's message analysis namespace: 044 imports it but calls nothing from it.
	internal static class NamespaceMarker
	{
	}
}
