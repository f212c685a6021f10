/*
 * The store server's own contracts that its classes implement and call: the core services handed to the
 * source-ID plug-ins (IQssCoreCtx and the managers it holds), the scan plug-in table entry, and the
 * streams an item's raw data is written through (SponsoredStream, the remote face of a DAL RawDataStream;
 * QssMonitoredStream, an open stream the discard queue watches) and read through (DataStream).
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using LANDETRO.Common.ModuleContext;

namespace SelraNix.ML.QSS
{
	public interface IQssContextManager
	{
		int SmtpSvcInstance { get; }
	}

	public interface IQssScanPlugInInfoManager
	{
		Hashtable ScanPlugInInfoTable { get; }
	}

	public interface IQssEventManager
	{
		void TriggerQssEventDelta();
	}

	public interface IQssDiscardQueueManager
	{
		string RawDataDir { get; }
		QSSRESULT queueDiscardItemRequest(string itemId);
		void purgeItemRecords(string itemId);
	}

	public interface IQssDirectoryServices
	{
		string composedisplaysrc(Hashtable itemProps);
		string composedisplaydst(Hashtable itemProps);
		string resolveLegacyExchangeDN(string strLegacyExchangeDN);
	}

	/// <summary>The store's services as the source-ID plug-ins receive them.</summary>
	public interface IQssCoreCtx
	{
		IQssContextManager QssContextManager { get; }
		IQssScanPlugInInfoManager QssScanPlugInInfoManager { get; }
		IQssEventManager QssEventManager { get; }
		DAL.IItemsDal ItemsDal { get; }
		DAL.IRawDataDAL RawDataDal { get; }
		IQssDiscardQueueManager QssDiscardQueueManager { get; }
		IQssDirectoryServices QssDirectoryServices { get; }
		MEC.TicketManager.Base.ITicketManager QuarTicketManager { get; }
	}

	/// <summary>A scan plug-in as the rule Rule://scanplugins/plugins lists it.</summary>
	[Serializable]
	public class ScanPlugInInfoEntry
	{
		public readonly int ScanPlugInId;
		public readonly string ScanPlugInDisplayName;
		public readonly int ScanPlugInThreatPriority;
		public readonly int ScanPlugInParentId;
		public readonly bool ScanPlugInUseParentPlugInId;
		public readonly bool ScanPlugInUseParentPlugInDisplayName;

		public ScanPlugInInfoEntry(int id, string displayName, int threatPriority, int parentId, bool useParentId, bool useParentDisplayName)
		{
			ScanPlugInId = id;
			ScanPlugInDisplayName = displayName;
			ScanPlugInThreatPriority = threatPriority;
			ScanPlugInParentId = parentId;
			ScanPlugInUseParentPlugInId = useParentId;
			ScanPlugInUseParentPlugInDisplayName = useParentDisplayName;
		}
	}

	/// <summary>An item's raw data stream handed to a remote caller: it lives until the caller closes it.</summary>
	public class SponsoredStream : Stream
	{
		private readonly IMcx m_mcx;
		private readonly Stream m_stream;
		private bool m_closed;

		public SponsoredStream(IMcx mcx, Stream stream)
		{
			m_mcx = mcx;
			m_stream = stream;
		}

		public Stream UnderlyingStream
		{
			get { return m_stream; }
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public override bool CanRead { get { return m_stream.CanRead; } }
		public override bool CanSeek { get { return m_stream.CanSeek; } }
		public override bool CanWrite { get { return m_stream.CanWrite; } }
		public override long Length { get { return m_stream.Length; } }
		public override long Position { get { return m_stream.Position; } set { m_stream.Position = value; } }
		public override void Flush() { m_stream.Flush(); }
		public override int Read(byte[] buffer, int offset, int count) { return m_stream.Read(buffer, offset, count); }
		public override long Seek(long offset, SeekOrigin origin) { return m_stream.Seek(offset, origin); }
		public override void SetLength(long value) { m_stream.SetLength(value); }
		public override void Write(byte[] buffer, int offset, int count) { m_stream.Write(buffer, offset, count); }

		protected override void Dispose(bool disposing)
		{
			if (disposing && !m_closed)
			{
				m_closed = true;
				try { RemotingServices.Disconnect(this); } catch (Exception) { }
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// An item's data handed to a remote caller (getItemData): it travels by value, so the caller reads a copy of
	/// its own (Mono's remoting does not hand a remote stream's Read buffer back to the caller); the copy travels by
	/// value too when the caller hands it in again (an out argument that still holds the last part's data).
	/// </summary>
	public class DataStream : MemoryStream
	{
		private readonly byte[] m_data;

		public DataStream(byte[] data) : base(data, false)
		{
			m_data = data;
		}

		public override ObjRef CreateObjRef(Type requestedType)
		{
			return new DataStreamRef(m_data);
		}

		[Serializable]
		private class DataStreamRef : ObjRef, ISerializable
		{
			private readonly byte[] m_data;

			public DataStreamRef(byte[] data)
			{
				m_data = data;
			}

			private DataStreamRef(SerializationInfo info, StreamingContext context)
			{
				m_data = (byte[])info.GetValue("data", typeof(byte[]));
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.SetType(typeof(DataStreamRef));
				info.AddValue("data", m_data);
			}

			public override object GetRealObject(StreamingContext context)
			{
				return new DataStream(m_data);
			}
		}
	}

	/// <summary>An open item stream that the discard queue closes after a minute without activity.</summary>
	public class QssMonitoredStream
	{
		public string itemId;
		public DateTime lastActivity = DateTime.Now;
		public bool isClosed;
		private readonly Stream m_stream;

		public QssMonitoredStream(string itemId, Stream stream)
		{
			this.itemId = itemId;
			m_stream = stream;
		}

		public void Close()
		{
			isClosed = true;
			if (m_stream != null)
				m_stream.Close();
		}
	}
}

namespace SelraNix.ML.QSS.DAL
{
	/// <summary>An item's raw data file as the raw data DAL opens it for writing.</summary>
	public class RawDataStream : FileStream
	{
		public RawDataStream(string path) : base(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read)
		{
		}

		public string ItemID { get; set; }
	}

	/// <summary>Item metadata: items, their properties, parts, threats, the discard queue (loaded by ItemsDalClass).</summary>
	public interface IItemsDal
	{
		QSSRESULT initQssDal();
		QSSRESULT uninitQssDal();
		/// <summary>The store's clock in hours (item store times and purge limits).</summary>
		QSSRESULT getQssTime(out int qssTime);
		QSSRESULT insertQuarItem(Hashtable item);
		QSSRESULT insertItemProps(Hashtable itemProps, int sourceId);
		QSSRESULT insertItemParts(ArrayList itemParts, int sourceId);
		QSSRESULT insertItemThreats(ArrayList itemThreats, int sourceId);
		QSSRESULT insertItemThreatParts(ArrayList itemThreatParts, int sourceId);
		/// <summary>ITEM_IN_STORE when the item is held (and not queued for discard), else QSS_FALSE.</summary>
		QSSRESULT isItemInStore(string itemId);
		System.Collections.Generic.List<string> loadServernames();
		QSSRESULT getItemProps(string itemId, out Hashtable itemProps);
		QSSRESULT getItemExtProps(string itemId, out Hashtable itemProps);
		QSSRESULT getItemPartProps(string itemId, int partIndex, out Hashtable partProps);
		QSSRESULT getItemFullThreatList(string itemId, out ArrayList threats);
		QSSRESULT getItemRootThreatList(string itemId, out ArrayList threats);
		QSSRESULT getItemPartThreatList(string itemId, int partIndex, out ArrayList threats);
		QSSRESULT getItemPartTopThreat(string itemId, int partIndex, out Hashtable topThreat);
		QSSRESULT getItemSourceID(string itemId, out int sourceId);
		string getFullFilename(string itemId);
		IQuarSnapShotFromFilter getSnapShotFromFilter(QssScanPlugInInfoManager scanPlugInInfo, QssDirectoryServices dirsvc, IQuarFilterDef filterDef, QuarSortPropsCollection sortPropsOverride, int itemsPerPage);
		QSSRESULT getQuarDiscardQueue(out ArrayList itemIds);
		QSSRESULT getQuarDiscardItem(string itemId, out Hashtable item);
		QSSRESULT insertDiscardItem(Hashtable item);
		QSSRESULT moveItemToDiscardQueue(string itemId);
		QSSRESULT doQuarDiscardItemMetaData(string itemId);
	}

	/// <summary>Items' raw data (loaded by RawDataDalClass).</summary>
	public interface IRawDataDAL
	{
		QSSRESULT initRawData();
		QSSRESULT uninitRawData();
		QSSRESULT openRawData(string itemId, out RawDataStream stream);
		/// <summary>NORMAL keeps the data written, ABORT drops it.</summary>
		QSSRESULT closeRawData(string itemId, RawDataStream stream, STMCLOSEOPT closeOption);
		QSSRESULT deleteRawData(string itemId);
	}
}

namespace SelraNix.ML.QSS.DAL.QuarFilters
{
	/// <summary>Saved filter definitions (search folders; loaded by FiltersDalClass).</summary>
	public interface IQssDalQuarFilters
	{
		QSSRESULT initDalQuarFilters(Hashtable data);
		QSSRESULT uninitDalQuarFilters();
		QSSRESULT createFilterDef(ref IQuarFilterDef filterDef);
		QSSRESULT createFilterDef(ref IQuarFilterDef filterDef, string filterId);
		QSSRESULT createFilterDefForMEC(ref IQuarFilterDef filterDef, string filterId);
		QSSRESULT loadFilterDef(string filterId, ref IQuarFilterDef filterDef);
		QSSRESULT saveFilterDef(IQuarFilterDef filterDef);
		QSSRESULT purgeFilterDef(string filterId);
		QSSRESULT getFilterIdList(ref ArrayList filterIdList);
		/// <summary>Mask bits: 1 system filter, 2 RSS feed enabled, 4 auto-purge enabled.</summary>
		QSSRESULT getFilterIdListByMask(ulong mask, ref ArrayList filterIdList);
		QSSRESULT getFilterDefList(ref Hashtable filterDefList);
		QSSRESULT getFilterDefListByMask(ulong mask, ref Hashtable filterDefList);
	}
}
