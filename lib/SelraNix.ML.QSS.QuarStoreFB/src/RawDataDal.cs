/*
 * Raw data DAL of the quarantine store (IRawDataDAL, RawDataDalClass SelraNix.ML.QSS.DAL.FB.RawDataDal): an item's
 * raw message is the file rawdata/<{ITEMID}>.eml of the store, written through the stream openRawData hands out;
 * closing with ABORT drops what was written.
 */
using System.IO;

namespace SelraNix.ML.QSS.DAL.FB
{
	public class RawDataDal : IRawDataDAL
	{
		public static IRawDataDAL CreateRawDataDalInstance()
		{
			return new RawDataDal();
		}

		public QSSRESULT initRawData()
		{
			Directory.CreateDirectory(Path.Combine(FbStore.QuarStorePath, "rawdata"));
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT uninitRawData()
		{
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT openRawData(string itemId, out RawDataStream stream)
		{
			stream = new RawDataStream(FbStore.RawDataFile(itemId));
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT closeRawData(string itemId, RawDataStream stream, STMCLOSEOPT closeOption)
		{
			stream.Close();
			if (closeOption == STMCLOSEOPT.ABORT)
				return deleteRawData(itemId);
			return File.Exists(FbStore.RawDataFile(itemId)) ? QSSRESULT.QSS_OK : QSSRESULT.QSS_FAIL;
		}

		public QSSRESULT deleteRawData(string itemId)
		{
			File.Delete(FbStore.RawDataFile(itemId));
			return QSSRESULT.QSS_OK;
		}
	}
}
