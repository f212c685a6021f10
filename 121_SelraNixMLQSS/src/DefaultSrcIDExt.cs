/*
 * Answers every call of the source-ID extension contract with a fixed outcome and does no work of
 * its own. init, uninit and addThreat report QSS_NOT_IMPLEMENTED, while addItemParts,
 * getThreatReportDS and addItemProps throw a plain Exception. The other methods report QSS_SUCCESS
 * without reading their inputs or changing any ref argument. No state is kept, so the calls may
 * come in any order.
 */
using System;
using System.Collections;
using System.IO;
using System.Data;

namespace SelraNix.ML.QSS
{
	internal class DefaultSrcIDExt: SrcIDPlugins.IQssSrcIDExt
	{
		
		public QSSRESULT init()
		{
			return QSSRESULT.QSS_NOT_IMPLEMENTED;
		}

		public QSSRESULT uninit()
		{
			return QSSRESULT.QSS_NOT_IMPLEMENTED;
		}

		#region ISrcIDExtBase Members

		/// <summary>
		/// Throws instead of returning a code, as getThreatReportDS and addItemProps also do, so a
		/// caller must be ready for an exception from these three.
		/// </summary>
		public QSSRESULT addItemParts(IQssCoreCtx qssCoreCtx, string itemId, string singlePartId, Hashtable itemProps, Stream itemData, ref ArrayList itemParts)
		{
			throw (new Exception("Method Not Implemented"));
		}

		public QSSRESULT getThreatReportDS(Hashtable itemProps, out DataSet  threatReportDS)
		{
			throw (new Exception("Method Not Implemented"));
		}

		public QSSRESULT addThreat(DataRow threatRow, ref Hashtable itemThreatRecord)
		{
			return QSSRESULT.QSS_NOT_IMPLEMENTED;
		}

		public QSSRESULT resubmitItem(IQuarManageItemBase manageItem, IQssCoreCtx qssCoreCtx, string itemId, Hashtable addparams)
		{
			return QSSRESULT.QSS_SUCCESS;
		}

		/// <summary>
		/// Reports success yet hands back a null stream, as getItemPartData also does, so callers
		/// must null-check the data before reading it.
		/// </summary>
		public QSSRESULT getItemData(IQuarManageItemBase manageItem, IQssCoreCtx qssCoreCtx, string itemId, out Stream itemData)
		{
			itemData = null;
			return QSSRESULT.QSS_SUCCESS;
		}

		public QSSRESULT addItemProps(IQssCoreCtx qssCoreCtx, string itemId, Hashtable itemProps, Stream itemData, ref Hashtable itemPropsRecord)
		{
			throw (new Exception("Method Not Implemented"));
		}

		public QSSRESULT getItemProps(Hashtable itemPropsRecord, ref Hashtable itemProps)
		{
			return QSSRESULT.QSS_SUCCESS;
		}

		public QSSRESULT getItemPartProps(Hashtable itemPartPropsRecord, ref Hashtable itemPartProps)
		{
			return QSSRESULT.QSS_SUCCESS;
		}

		public QSSRESULT getItemThreatProps(Hashtable threatPropsRecord, ref Hashtable threatProps)
		{
			return QSSRESULT.QSS_SUCCESS;
		}

		public QSSRESULT approveItem(IQuarManageItemBase manageItem, IQssCoreCtx qssCoreCtx, string itemId, Hashtable addparams)
		{
			return QSSRESULT.QSS_SUCCESS;
		}

		/// <summary>
		/// Returns null rather than an empty array, so code that walks the handled ids must guard
		/// against null.
		/// </summary>
		public Int32[] SourceIDHandled
		{
			get
			{
				return null;
			}
		}

		public QSSRESULT discardItemPart(IQuarManageItemBase manageItem, IQssCoreCtx 
			qssCoreCtx, string itemId, int partIndex)
		{
			return QSSRESULT.QSS_SUCCESS;
		}

		public QSSRESULT getItemPartData(IQuarManageItemBase manageItem, IQssCoreCtx qssCoreCtx, 
			string itemId, int partIndex, out Stream itemPartData)
		{
			itemPartData = null;
			return QSSRESULT.QSS_SUCCESS;
		}

		#endregion
	}
}
