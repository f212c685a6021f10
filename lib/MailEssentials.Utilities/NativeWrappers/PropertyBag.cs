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
			/// <summary>The same values as the engine's property holder, which saves them and reads them back.</summary>
			GFISCANSLib.PropertyHolder Copy()
			{
				GFISCANSLib.PropertyHolder copy = new GFISCANSLib.PropertyHolder();
				Reset();
				while (true)
				{
					string name;
					object value;
					Next(out name, out value);
					if (string.IsNullOrEmpty(name))
						return copy;
					copy.Write(name, ref value);
				}
			}

			public void Read(string pszPropName, ref object pVar, GFISCANSLib.IErrorLog pErrorLog) { Copy().Read(pszPropName, ref pVar, pErrorLog); }
			public void Read(string pszPropName, out object pVar, object pErrorLog) { Copy().Read(pszPropName, out pVar, pErrorLog); }
			public void GetClassID(out System.Guid pClassID) { Copy().GetClassID(out pClassID); }
			public int IsDirty() { return 0; }
			public void Load(System.Runtime.InteropServices.ComTypes.IStream pStm) { throw new System.NotSupportedException(); }
			public void Save(System.Runtime.InteropServices.ComTypes.IStream pStm, bool fClearDirty) { Copy().Save(pStm, fClearDirty); }
			public void GetSizeMax(out long pcbSize) { Copy().GetSizeMax(out pcbSize); }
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
