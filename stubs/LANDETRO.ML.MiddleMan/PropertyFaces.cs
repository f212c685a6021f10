// Stand-in for the OLE property bag and stream persistence interfaces as the scan engine's type
// libraries (GFISCANSLib, CalnoNor) name them; they sit here, below both the engine stand-in and the
// native wrappers' property bag, which implements them (MailEssentials.Utilities.NativeWrappers).
using System;
using System.Runtime.InteropServices.ComTypes;

namespace GFISCANSLib
{
	public interface IErrorLog
	{
		void AddError(string pszPropName, ref EXCEPINFO pExcepInfo);
	}

	public interface IPropertyBag
	{
		void Read(string pszPropName, ref object pVar, IErrorLog pErrorLog);
		void Read(string pszPropName, out object pVar, object pErrorLog);
		void Write(string pszPropName, ref object pVar);
	}

	public interface IPersistStream
	{
		void GetClassID(out Guid pClassID);
		int IsDirty();
		void Load(IStream pStm);
		void Save(IStream pStm, bool fClearDirty);
		void GetSizeMax(out long pcbSize);
	}
}

namespace CalnoNor
{
	public interface IPropertyBag : GFISCANSLib.IPropertyBag { }
	public interface IPersistStream : GFISCANSLib.IPersistStream { }
}
