/*
 * Contracts of the quarantine store's OleDb data-access layer (008, Dal : IQssDal): its public members, the filter
 * field map read from quarfiltersinfo (FilterFields XML: PropertyName, PropertyDbField, PropertyType), the compaction
 * job's events, and the data sets its inserts take, one table each with the columns its insert adapters map.
 */
using System;
using System.Collections;
using System.Data;
using System.Timers;

namespace SelraNix.ML.QSS.DAL.QuarItems
{
	public interface IQssDal
	{
		string strConnection { get; set; }
		QSSRESULT initQssDal(IDictionary dalProps);
		QSSRESULT uninitQssDal();
		QSSRESULT getDataReader(string strSelectQuery, out IDataReader dataReader);
		QSSRESULT getDataSetFromQuery(string strSelectQuery, out DataSet dataSet);
		QSSRESULT getDataSetFromCommand(IDbCommand command, out DataSet dataSet);
		QSSRESULT getAdapterForUpdate(string strSchemaQuery, out IDbDataAdapter dataAdapter);
		QSSRESULT updateFromDataSet(DataSet dataSet, IDbDataAdapter dataAdapter);
		QSSRESULT executeNonQuery(string strCommandText);
		QSSRESULT waitWriteClearance();
		QSSRESULT doQssTimeUpdate();
		QSSRESULT getQssTime(out int qssTime);
		void onQssTimeUpdateInterval(Object source, ElapsedEventArgs args);
		void doDatabaseCompaction();
		QSSRESULT doDatabaseMaintenance(IDictionary dalProps);
		void onMaintenanceInterval(Object source, ElapsedEventArgs args);
		QSSRESULT composeQuarFilterCondition(string strFilterField, FILTEROPERATORS FilterOperator, string FilterFieldValue, out string strCondition, ref ArrayList ParametersCollection, ref ArrayList JoinsCollection);
		QSSRESULT getDataSetQuarItems(out DataSet dsQuarItems);
		QSSRESULT getDataSetQuarItemProps(out DataSet dsQuarItemProps);
		QSSRESULT getDataSetQuarItemParts(out DataSet dsQuarItemParts);
		QSSRESULT getDataSetQuarItemThreatParts(out DataSet dsQuarItemThreatParts);
		QSSRESULT getDataSetQuarItemThreats(out DataSet dsQuarItemThreats);
		QSSRESULT getDataSetQuarDiscardQueue(out DataSet dsQuarDiscardQueue);
		QSSRESULT insertQuarItems(DataSet dsQuarItems);
		QSSRESULT insertQuarItemProps(DataSet dsQuarItemProps);
		QSSRESULT insertQuarItemParts(DataSet dsQuarItemParts);
		QSSRESULT insertQuarItemThreatParts(DataSet dsQuarItemThreatParts);
		QSSRESULT insertQuarItemThreats(DataSet dsQuarItemThreats);
		QSSRESULT insertQuarDiscardQueue(DataSet dsQuarDiscardQueue);
	}

	public enum FILTERFIELDTYPE
	{
		FIELD_INTEGER,
		FIELD_TEXT,
		FIELD_DATETIME,
		FIELD_TIME
	}

	public class FilterField
	{
		public readonly string PropertyName;
		public readonly string PropertyDbField;
		public readonly int PropertyType;

		public FilterField(string propertyName, string propertyDbField, int propertyType)
		{
			PropertyName = propertyName;
			PropertyDbField = propertyDbField;
			PropertyType = propertyType;
		}
	}

	/// <summary>The filter field map as XML: table FilterField (PropertyName, PropertyDbField, PropertyType as FILTERFIELDTYPE).</summary>
	public class FilterFields : DataSet
	{
		public FilterFields()
		{
			DataSetName = "FilterFields";
			DataTable t = Tables.Add("FilterField");
			t.Columns.Add("PropertyName", typeof(string));
			t.Columns.Add("PropertyDbField", typeof(string));
			t.Columns.Add("PropertyType", typeof(int));
		}
	}

	public class DataSetQuarItems : DataSet
	{
		public DataSetQuarItems()
		{
			DataTable t = Tables.Add("quaritems");
			t.Columns.Add("itemid", typeof(string));
			t.Columns.Add("itempropsid", typeof(string));
			t.Columns.Add("itemrawbagfile", typeof(string));
			t.Columns.Add("itemrawdatafile", typeof(string));
			t.Columns.Add("itemrawdataencodetype", typeof(int));
		}
	}

	public class DataSetQuarItemProps : DataSet
	{
		public DataSetQuarItemProps()
		{
			DataTable t = Tables.Add("quaritemprops");
			t.Columns.Add("itemaddrcc", typeof(string));
			t.Columns.Add("itemaddrto", typeof(string));
			t.Columns.Add("itemdatabasename", typeof(string));
			t.Columns.Add("itemdeliverytime", typeof(DateTime));
			t.Columns.Add("itemdeliverydatepart", typeof(DateTime));
			t.Columns.Add("itemdeliverytimepart", typeof(DateTime));
			t.Columns.Add("itemdisplaycc", typeof(string));
			t.Columns.Add("itemdisplayto", typeof(string));
			t.Columns.Add("itemfoldername", typeof(string));
			t.Columns.Add("itemid", typeof(string));
			t.Columns.Add("itemmailboxname", typeof(string));
			t.Columns.Add("itemmultiparttype", typeof(int));
			t.Columns.Add("itempartcount", typeof(int));
			t.Columns.Add("itempropsid", typeof(string));
			t.Columns.Add("itemreceivedbyaddrtype", typeof(string));
			t.Columns.Add("itemreceivedbyemailaddress", typeof(string));
			t.Columns.Add("itemreceivedbyname", typeof(string));
			t.Columns.Add("itemdisplaydstaddr", typeof(string));
			t.Columns.Add("itemscanresult", typeof(int));
			t.Columns.Add("itemscandirection", typeof(int));
			t.Columns.Add("itemsenderaddrType", typeof(string));
			t.Columns.Add("itemsenderemailaddress", typeof(string));
			t.Columns.Add("itemsendername", typeof(string));
			t.Columns.Add("itemsentrepresentingaddrtype", typeof(string));
			t.Columns.Add("itemsentrepresentingemailaddress", typeof(string));
			t.Columns.Add("itemsentrepresentingname", typeof(string));
			t.Columns.Add("itemdisplaysrcaddr", typeof(string));
			t.Columns.Add("itemservername", typeof(string));
			t.Columns.Add("itemsourceclassid", typeof(int));
			t.Columns.Add("itemsourceid", typeof(int));
			t.Columns.Add("itemsubject", typeof(string));
			t.Columns.Add("itemsubmittime", typeof(DateTime));
			t.Columns.Add("itemsubmitdatepart", typeof(DateTime));
			t.Columns.Add("itemsubmittimepart", typeof(DateTime));
			t.Columns.Add("itemthreatreport", typeof(string));
			t.Columns.Add("itemurlname", typeof(string));
			t.Columns.Add("itemtopthreatparentpluginid", typeof(int));
			t.Columns.Add("itemtopthreatpluginid", typeof(int));
			t.Columns.Add("itemtopthreaterror", typeof(string));
			t.Columns.Add("itemquarstoretime", typeof(int));
		}
	}

	public class DataSetQuarItemParts : DataSet
	{
		public DataSetQuarItemParts()
		{
			DataTable t = Tables.Add("quaritemparts");
			t.Columns.Add("itemid", typeof(string));
			t.Columns.Add("partcontentcodepage", typeof(int));
			t.Columns.Add("partcontentlength", typeof(int));
			t.Columns.Add("partcontenttype", typeof(string));
			t.Columns.Add("partdisplayname", typeof(string));
			t.Columns.Add("partfilename", typeof(string));
			t.Columns.Add("partid", typeof(string));
			t.Columns.Add("partindex", typeof(int));
			t.Columns.Add("partrawdatafile", typeof(string));
			t.Columns.Add("partrendering", typeof(byte[]));
		}
	}

	public class DataSetQuarItemThreatParts : DataSet
	{
		public DataSetQuarItemThreatParts()
		{
			DataTable t = Tables.Add("quaritemthreatparts");
			t.Columns.Add("itemid", typeof(string));
			t.Columns.Add("partid", typeof(string));
			t.Columns.Add("parttopthreatpluginid", typeof(int));
			t.Columns.Add("parttopthreatdetail", typeof(string));
		}
	}

	public class DataSetQuarItemThreats : DataSet
	{
		public DataSetQuarItemThreats()
		{
			DataTable t = Tables.Add("quaritemthreats");
			t.Columns.Add("itemid", typeof(string));
			t.Columns.Add("partid", typeof(string));
			t.Columns.Add("threatdetail", typeof(string));
			t.Columns.Add("threaterror", typeof(string));
			t.Columns.Add("threatid", typeof(string));
			t.Columns.Add("threatinfringedruleid", typeof(string));
			t.Columns.Add("threatparentpluginid", typeof(int));
			t.Columns.Add("threatpluginid", typeof(int));
			t.Columns.Add("threatpriority", typeof(int));
		}
	}

	public class DataSetQuarDiscardQueue : DataSet
	{
		public DataSetQuarDiscardQueue()
		{
			DataTable t = Tables.Add("quardiscardqueue");
			t.Columns.Add("itemid", typeof(string));
			t.Columns.Add("itempropsid", typeof(string));
			t.Columns.Add("itemrawbagfile", typeof(string));
			t.Columns.Add("itemrawdatafile", typeof(string));
		}
	}
}

namespace SelraNix.ML.QSS.DalOleDb
{
	public static class Job
	{
		/// <summary>Indexes of the events a long maintenance job and its control thread share.</summary>
		public enum enLongMaintJobEvents
		{
			kShutdownEventName = 0,
			kOnSuccessEventName = 1,
			kOnFailureEventName = 2,
			kCompleteEventName = 3
		}
	}
}
