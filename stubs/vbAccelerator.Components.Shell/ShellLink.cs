// Stands in for vbAccelerator's ShellLink (a wrapper of the Windows shell's IShellLink COM object,
// not served here). Really does: writes the shortcut as a .lnk file in the documented Shell Link
// binary format (header, then description, target as relative path and icon location as strings).
using System;
using System.IO;
using System.Text;

namespace vbAccelerator.Components.Shell
{
	public class ShellLink : IDisposable
	{
		public enum LinkDisplayMode
		{
			edmNormal = 1,
			edmMinimized = 7,
			edmMaximized = 3
		}

		public string Target { get; set; }
		public string Description { get; set; }
		public string IconPath { get; set; }
		public int IconIndex { get; set; }
		public LinkDisplayMode DisplayMode { get; set; } = LinkDisplayMode.edmNormal;

		public void Save(string linkFile)
		{
			const int HasName = 0x4, HasRelativePath = 0x8, HasIconLocation = 0x40, IsUnicode = 0x80;
			int flags = HasRelativePath | IsUnicode;
			if (!string.IsNullOrEmpty(Description)) flags |= HasName;
			if (!string.IsNullOrEmpty(IconPath)) flags |= HasIconLocation;

			using (var writer = new BinaryWriter(File.Create(linkFile)))
			{
				writer.Write(0x4C);
				writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
				writer.Write(flags);
				writer.Write(0);                 // file attributes
				writer.Write(new byte[24]);      // creation, access and write times
				writer.Write(0);                 // file size
				writer.Write(IconIndex);
				writer.Write((int)DisplayMode);
				writer.Write(new byte[12]);      // hot key and reserved fields
				if ((flags & HasName) != 0) WriteString(writer, Description);
				WriteString(writer, Target ?? string.Empty);
				if ((flags & HasIconLocation) != 0) WriteString(writer, IconPath);
				writer.Write(0);                 // terminal block
			}
		}

		private static void WriteString(BinaryWriter writer, string value)
		{
			writer.Write((ushort)value.Length);
			writer.Write(Encoding.Unicode.GetBytes(value));
		}

		public void Dispose()
		{
		}
	}
}
