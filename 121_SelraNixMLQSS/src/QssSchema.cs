/*
 * Holds the module tracer name and the keys under which the quarantine store's directories, file
 * names and settings are kept in the module context through IMcx setProp and getProp. The keys are
 * URI-shaped strings that serve only as lookup names. QuarantineStoreServices.Init sets the store,
 * metadata, filters, rawdata and tickets directory keys, and QssDiscardQueueManager reads the
 * rawdata directory back.
 */
namespace SelraNix.ML.QSS
{
	/// <summary>
	/// Summary description for QssSchema.
	/// </summary>
	public class QssSchema
	{
		public const string MCXCONST_MODULETRACERNAME          = "QSS";
		public const string MCXPROP_QSSQUARSTOREDIR        		= "http://mcx_prop/qss/quarstore/directory";
		public const string MCXPROP_QSSRAWDATADIR  				= "http://mcx_prop/qss/rawdata/directory";
		public const string MCXPROP_QSSMETADATADIR          = "http://mcx_prop/qss/metadata/directory";
		public const string MCXPROP_QSSMETADATAFILENAME        = "http://mcx_prop/qss/metadata/filename";
		public const string MCXPROP_QSSMETADATALOCKFILENAME    = "http://mcx_prop/qss/metadata/lockfilename";
		public const string MCXPROP_QSSMETADATAFILEPATH        = "http://mcx_prop/qss/metadata/filepath";
		public const string MCXPROP_QSSDALPROVIDER              = "http://mcx_prop/qss/dal/provider";
		public const string MCXPROP_QSSFILTERSDIR              = "http://mcx_prop/qss/quarfilters/directory";
		public const string MCXPROP_QSSFILTERSFILENAME         = "http://mcx_prop/qss/quarfilters/filename";
		public const string MCXPROP_QSSFILTERSLOCKFILENAME     = "http://mcx_prop/qss/quarfilters/lockfilename";
		public const string MCXPROP_QSSFILTERSFILEPATH         = "http://mcx_prop/qss/quarfilters/filepath";
		public const string MCXPROP_QSSTICKETSDIR              = "http://mcx_prop/qss/quartickets/directory";
		public const string MCXPROP_QSSTICKETSFILENAME         = "http://mcx_prop/qss/quartickets/filename";
		public const string MCXPROP_QSSTICKETSLOCKFILENAME     = "http://mcx_prop/qss/quartickets/lockfilename";
		public const string MCXPROP_QSSTICKETSFILEPATH         = "http://mcx_prop/qss/quartickets/filepath";

		/// <summary>
		/// The class holds only constants, so instances carry no state.
		/// </summary>
		public QssSchema()
		{
		}
	}
}
