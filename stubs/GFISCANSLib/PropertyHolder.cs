// Stand-in for the property holder of the native propbag_x64.dll (CreatePropertyHolder): named
// values in write order that persist to an IStream (IPersistStream), in which form the agents hand
// an item's properties to the scan engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Serialization.Formatters.Binary;

namespace GFISCANSLib
{
	public class PropertyHolder : CalnoNor.IPropertyBag, CalnoNor.IPersistStream
	{
		readonly List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();

		/// <summary>What propbag_x64.dll's CreatePropertyHolder returns.</summary>
		public static CalnoNor.IPropertyBag CreatePropertyHolder()
		{
			return new PropertyHolder();
		}

		public void Read(string pszPropName, ref object pVar, IErrorLog pErrorLog)
		{
			int i = values.FindIndex(p => p.Key == pszPropName);
			if (i < 0)
				throw new COMException("The property is not in the bag: " + pszPropName, unchecked((int)0x80070057));
			pVar = values[i].Value;
		}

		public void Read(string pszPropName, out object pVar, object pErrorLog)
		{
			pVar = null;
			Read(pszPropName, ref pVar, (IErrorLog)null);
		}

		public void Write(string pszPropName, ref object pVar)
		{
			int i = values.FindIndex(p => p.Key == pszPropName);
			KeyValuePair<string, object> v = new KeyValuePair<string, object>(pszPropName, pVar);
			if (i < 0)
				values.Add(v);
			else
				values[i] = v;
		}

		public IEnumerable<KeyValuePair<string, object>> All
		{
			get { return values; }
		}

		public void GetClassID(out Guid pClassID)
		{
			pClassID = typeof(PropertyHolder).GUID;
		}

		public int IsDirty()
		{
			return 0;
		}

		public void Load(IStream pStm)
		{
			KeyValuePair<string, object>[] read = (KeyValuePair<string, object>[])new BinaryFormatter().Deserialize(new IStreamReader(pStm));
			values.Clear();
			values.AddRange(read);
		}

		public void Save(IStream pStm, bool fClearDirty)
		{
			MemoryStream ms = new MemoryStream();
			new BinaryFormatter().Serialize(ms, values.ToArray());
			byte[] bytes = ms.ToArray();
			pStm.Write(bytes, bytes.Length, IntPtr.Zero);
		}

		public void GetSizeMax(out long pcbSize)
		{
			MemoryStream ms = new MemoryStream();
			new BinaryFormatter().Serialize(ms, values.ToArray());
			pcbSize = ms.Length;
		}
	}

	/// <summary>Reads a COM stream from its start as a .NET stream.</summary>
	internal class IStreamReader : Stream
	{
		readonly IStream stm;
		readonly IntPtr count = Marshal.AllocHGlobal(8);

		internal IStreamReader(IStream stm)
		{
			this.stm = stm;
			stm.Seek(0, 0, IntPtr.Zero);
		}

		public override int Read(byte[] buffer, int offset, int n)
		{
			byte[] chunk = offset == 0 ? buffer : new byte[n];
			Marshal.WriteInt32(count, 0);
			stm.Read(chunk, n, count);
			int read = Marshal.ReadInt32(count);
			if (chunk != buffer)
				Array.Copy(chunk, 0, buffer, offset, read);
			return read;
		}

		protected override void Dispose(bool disposing)
		{
			Marshal.FreeHGlobal(count);
			base.Dispose(disposing);
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
	}
}
