namespace MailEssentials.Utilities.NativeWrappers
{
	/// <summary>A property bag for the native libraries (the MiddleMan queues take it as theirs).</summary>
	public interface IPropertyBag
	{
		void Write(string pszPropName, ref object pVar);
	}

	/// <summary>The bag's persistence into a stream, in which form the scan engine takes an item's properties.</summary>
	public interface IPersistStream : CalnoNor.IPersistStream
	{
	}

	/// <summary>Creates the property holder of propbag.dll (CreatePropertyHolder).</summary>
	public static class PropertyBag
	{
		class Holder : LANDETRO.ML.MiddleMan.PropertyHolder, IPropertyBag, CalnoNor.IPropertyBag, IPersistStream
		{
			/// <summary>The values in write order.</summary>
			System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>> All()
			{
				var all = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>>();
				Reset();
				while (true)
				{
					string name;
					object value;
					Next(out name, out value);
					if (string.IsNullOrEmpty(name))
						break;
					all.Add(new System.Collections.Generic.KeyValuePair<string, object>(name, value));
				}
				return all;
			}

			/// <summary>The values as the engine's property holder saves and loads them.</summary>
			byte[] Saved()
			{
				var ms = new System.IO.MemoryStream();
				new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(ms, All().ToArray());
				return ms.ToArray();
			}

			public void Read(string pszPropName, ref object pVar, GFISCANSLib.IErrorLog pErrorLog)
			{
				int i = All().FindIndex(p => p.Key == pszPropName);
				if (i < 0)
					throw new System.Runtime.InteropServices.COMException("The property is not in the bag: " + pszPropName, unchecked((int)0x80070057));
				pVar = All()[i].Value;
			}

			public void Read(string pszPropName, out object pVar, object pErrorLog)
			{
				pVar = null;
				Read(pszPropName, ref pVar, (GFISCANSLib.IErrorLog)null);
			}

			public void GetClassID(out System.Guid pClassID) { pClassID = typeof(Holder).GUID; }
			public int IsDirty() { return 0; }
			public void Load(System.Runtime.InteropServices.ComTypes.IStream pStm) { throw new System.NotSupportedException(); }

			public void Save(System.Runtime.InteropServices.ComTypes.IStream pStm, bool fClearDirty)
			{
				byte[] bytes = Saved();
				pStm.Write(bytes, bytes.Length, System.IntPtr.Zero);
			}

			public void GetSizeMax(out long pcbSize) { pcbSize = Saved().Length; }
		}

		public static IPropertyBag CreatePropertyBag()
		{
			return new Holder();
		}
	}

	/// <summary>Write in the form callers use without ref.</summary>
	public static class PropertyBagExtensions
	{
		public static void Write(this IPropertyBag bag, string pszPropName, object pVar)
		{
			bag.Write(pszPropName, ref pVar);
		}
	}
}
