// Stand-in for the COM interfaces of the product's native scan engine, as its two type libraries
// name them (GFISCANSLib for the SelraNix agents, CalnoNor for the MEC agent): the OLE property
// bag and its persistence (in LANDETRO.ML.MiddleMan, PropertyFaces.cs, below the property holders), the scan engine, and the mail-route (list server) wrapper.
using System;
using System.Runtime.InteropServices.ComTypes;

namespace GFISCANSLib
{
	public interface IScanEngine
	{
		void Init(IPropertyBag pBag, ref uint pContext);
		void Uninit(IPropertyBag pBag, uint ulContext);
		void Scan(IStream pProperties, IStream pRawData, uint ulContext, ref uint pFlags);
	}

	/// <summary>The list server's recipient processing (mail route) on hub servers.</summary>
	public interface IMailRouteWrapper
	{
		void Init(ref uint pContext);
		void Uninit(uint ulContext);
		void CreateMailRouteObject(uint ulContext);
		void DestroyMailRouteObject();
		void SetSender(string sender, uint flags);
		void AddRecipient(string recipient, uint flags);
		void ProcessRecipients(ref uint pFlags);
		void ProcessMessage(IStream pRawData, ref uint pFlags);
		void GetRecipientFlags(uint index, ref uint pFlags);
	}
}

namespace CalnoNor
{
	public interface IScanEngine
	{
		void Init(IPropertyBag pBag, ref uint pContext);
		void Uninit(IPropertyBag pBag, uint ulContext);
		void Scan(IStream pProperties, IStream pRawData, uint ulContext, ref uint pFlags);
	}

	/// <summary>The same engine under the MEC agent's type library.</summary>
	public class ScanEngineClass : GFISCANSLib.ScanEngineClass, IScanEngine
	{
		public void Init(IPropertyBag pBag, ref uint pContext)
		{
			base.Init(pBag, ref pContext);
		}

		public void Uninit(IPropertyBag pBag, uint ulContext)
		{
			base.Uninit(pBag, ulContext);
		}
	}
}

namespace GFISCANSLib
{
	/// <summary>The seek origins of IStream.Seek.</summary>
	public enum STREAM_SEEK
	{
		STREAM_SEEK_SET = 0,
		STREAM_SEEK_CUR = 1,
		STREAM_SEEK_END = 2,
	}
}
