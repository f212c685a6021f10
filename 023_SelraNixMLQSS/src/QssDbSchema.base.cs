/*
 * Defines, as public string constants, the names of the Quarantine Store's persistent tables and
 * columns. They fall into table names, item property columns, item part columns, threat columns
 * and a generic key/value column pair. Every member is a const string, so the class holds no
 * state, has no methods and never needs an instance.
 */
namespace SelraNix.ML.QSS
{
    /// <summary>
    /// This class defines the table and field names of the
    /// persistent storage for the Quarantine Store.
    /// </summary>
    public class QssDbSchema
    {

        // TABLE NAMES
        public const string QSSDB_TBL_QUARITEMS = "quaritems";
        /// <summary>
        /// Every table and column value is all lowercase. C# copies const literals into each
        /// referencing assembly at compile time, so changing a value here only takes effect in
        /// other assemblies after they are rebuilt.
        /// </summary>
        public const string QSSDB_TBL_QUARITEMPROPS = "quaritemprops";
        public const string QSSDB_TBL_QUARITEMPARTS = "quaritemparts";
        public const string QSSDB_TBL_QUARITEMTHREATPARTS = "quaritemthreatparts";
        public const string QSSDB_TBL_QUARITEMTHREATS = "quaritemthreats";
        public const string QSSDB_TBL_QUARDISCARDQUEUE = "quardiscardqueue";
        public const string QSSDB_TBL_QUARFILTERSINFO = "quarfiltersinfo";

        // QUARANTINE ITEM PROPERTY FIELD NAMES
        public const string QSSDB_FLD_ITEMPROPSID = "itempropsid";
        /// <summary>
        /// These column names describe one quarantined item: its storage location (server,
        /// database, mailbox, folder, URL), its sender and on-behalf-of sender, its recipients, its
        /// delivery and submit times, its scan result and direction, and its top threat.
        /// </summary>
        public const string QSSDB_FLD_ITEMSERVERNAME = "itemservername";
        public const string QSSDB_FLD_ITEMDATABASENAME = "itemdatabasename";
        public const string QSSDB_FLD_ITEMMAILBOXNAME = "itemmailboxname";
        public const string QSSDB_FLD_ITEMFOLDERNAME = "itemfoldername";
        public const string QSSDB_FLD_ITEMURLNAME = "itemurlname";
        public const string QSSDB_FLD_ITEMSUBJECT = "itemsubject";
        public const string QSSDB_FLD_ITEMSENDERNAME = "itemsendername";
        public const string QSSDB_FLD_ITEMSENDERADDRTYPE = "itemsenderaddrtype";
        public const string QSSDB_FLD_ITEMSENDEREMAILADDRESS = "itemsenderemailaddress";
        public const string QSSDB_FLD_ITEMSENTREPRESENTINGNAME = "itemsentrepresentingname";
        public const string QSSDB_FLD_ITEMSENTREPRESENTINGADDRTYPE = "itemsentrepresentingaddrtype";
        public const string QSSDB_FLD_ITEMSENTREPRESENTINGEMAILADDRESS = "itemsentrepresentingemailaddress";
        public const string QSSDB_FLD_ITEMDISPLAYSRCADDR = "itemdisplaysrcaddr";
        public const string QSSDB_FLD_ITEMRECEIVEDBYNAME = "itemreceivedbyname";
        public const string QSSDB_FLD_ITEMRECEIVEDBYADDRTYPE = "itemreceivedbyaddrtype";
        public const string QSSDB_FLD_ITEMRECEIVEDBYEMAILADDRESS = "itemreceivedbyemailaddress";
        public const string QSSDB_FLD_ITEMDISPLAYTO = "itemdisplayto";
        public const string QSSDB_FLD_ITEMADDRTO = "itemaddrto";
        public const string QSSDB_FLD_ITEMDISPLAYCC = "itemdisplaycc";
        public const string QSSDB_FLD_ITEMADDRCC = "itemaddrcc";
        public const string QSSDB_FLD_ITEMDISPLAYDSTADDR = "itemdisplaydstaddr";
        public const string QSSDB_FLD_ITEMDELIVERYTIME = "itemdeliverytime";
        public const string QSSDB_FLD_ITEMSUBMITTIME = "itemsubmittime";
        public const string QSSDB_FLD_ITEMSOURCECLASSID = "itemsourceclassid";
        public const string QSSDB_FLD_ITEMSOURCEID = "itemsourceid";
        public const string QSSDB_FLD_ITEMMULTIPARTTYPE = "itemmultiparttype";
        public const string QSSDB_FLD_ITEMSCANRESULT = "itemscanresult";
        public const string QSSDB_FLD_ITEMSCANDIRECTION = "itemscandirection";
        public const string QSSDB_FLD_ITEMTHREATREPORT = "itemthreatreport";
        /// <summary>
        /// Two raw file columns are named for an item, itemrawbagfile and itemrawdatafile, while a
        /// part has only partrawdatafile.
        /// </summary>
        public const string QSSDB_FLD_ITEMRAWBAGFILE = "itemrawbagfile";
        public const string QSSDB_FLD_ITEMRAWDATAFILE = "itemrawdatafile";
        /// <summary>
        /// itemidshort and itemid are separate column names, so each must be written and read on
        /// its own.
        /// </summary>
        public const string QSSDB_FLD_ITEMIDSHORT = "itemidshort";
        public const string QSSDB_FLD_ITEMID = "itemid";
        public const string QSSDB_FLD_ITEMPARTCOUNT = "itempartcount";
        /// <summary>
        /// The value places "parent" before "plugin", while the constant's name places PLUGIN
        /// first. A column name rebuilt from the constant's name would not match, so always refer
        /// to it through the constant.
        /// </summary>
        public const string QSSDB_FLD_ITEMTOPTHREATPLUGINPARENTID = "itemtopthreatparentpluginid";
        public const string QSSDB_FLD_ITEMTOPTHREATPLUGINID = "itemtopthreatpluginid";
        public const string QSSDB_FLD_ITEMTOPTHREATDETAIL = "itemtopthreatdetail";
        public const string QSSDB_FLD_ITEMTOPTHREATERROR = "itemtopthreaterror";
        public const string QSSDB_FLD_ITEMQUARSTORETIME = "itemquarstoretime";

        // QUARANTINE ITEM PART FIELD NAMES
        public const string QSSDB_FLD_PARTID = "partid";
        /// <summary>
        /// Part columns reuse the item pattern under a "part" prefix, including a raw data file and
        /// a top threat plugin id and detail. They add content length, type, code page, encoding,
        /// rendering and an index.
        /// </summary>
        public const string QSSDB_FLD_PARTDISPLAYNAME = "partdisplayname";
        public const string QSSDB_FLD_PARTFILENAME = "partfilename";
        public const string QSSDB_FLD_PARTCONTENTLENGTH = "partcontentlength";
        public const string QSSDB_FLD_PARTCONTENTTYPE = "partcontenttype";
        public const string QSSDB_FLD_PARTCONTENTCODEPAGE = "partcontentcodepage";
        public const string QSSDB_FLD_PARTRENDERING = "partrendering";
        public const string QSSDB_FLD_PARTRAWDATAFILE = "partrawdatafile";
        public const string QSSDB_FLD_PARTINDEX = "partindex";
        public const string QSSDB_FLD_PARTENCODING = "partencoding";
        public const string QSSDB_FLD_PARTTOPTHREATPLUGINID = "parttopthreatpluginid";
        public const string QSSDB_FLD_PARTTOPTHREATDETAIL = "parttopthreatdetail";

        // THREAT INFORMATION FIELD NAMES
        public const string QSSDB_FLD_THREATID = "threatid";
        /// <summary>
        /// As with the item column, the value reads "threatparentpluginid" although the constant's
        /// name orders it PLUGINPARENT. The mismatch is easy to miss when matching names by hand.
        /// </summary>
        public const string QSSDB_FLD_THREATPLUGINPARENTID = "threatparentpluginid";
        public const string QSSDB_FLD_THREATPLUGINID = "threatpluginid";
        public const string QSSDB_FLD_THREATPLUGINDISPLAYNAME = "threatplugindisplayname";
        public const string QSSDB_FLD_THREATPRIORITY = "threatpriority";
        public const string QSSDB_FLD_THREATINFRINGEDRULEID = "threatinfringedruleid";
        public const string QSSDB_FLD_THREATDETAIL = "threatdetail";
        public const string QSSDB_FLD_THREATERROR = "threaterror";

        // Key-Value pair fields
        public const string QSSDB_FLD_KEY = "key";
        /// <summary>
        /// The key/value pair uses the bare words "key" and "value" as column names, with no table
        /// prefix.
        /// </summary>
        public const string QSSDB_FLD_VALUE = "value";

    }
}
