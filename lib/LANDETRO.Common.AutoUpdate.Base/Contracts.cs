using System;
using System.Collections;

namespace LANDETRO.Common.AutoUpdate.Base
{
	/// <summary>
	/// The update engine (landetro.common.autoupdate.aucore). DoUpdate takes the parameter table that the
	/// driver builds for one component, runs the licence check, the download, the component's updater and the
	/// plug-ins, and leaves the outcome in the table: DOWNLOADFINALSTATE, UPDATEFINALSTATE and, on failure,
	/// DOWNLOADFINALSTATEERROR / UPDATEFINALSTATEERROR.
	/// </summary>
	public interface IAUCore
	{
		bool Init();
		void Uninit();
		void DoUpdate(ref Hashtable parm);
	}

	/// <summary>The core as a plug-in sees it while it runs.</summary>
	public interface IAUCoreContext
	{
	}

	/// <summary>A stage of the core (licence check, publishing, notification): reads and writes the parameter table.</summary>
	public interface IAUPlugin
	{
		bool Init();
		void DoWork(Hashtable parm, IAUCoreContext aucore);
		void Uninit();
	}

	/// <summary>The driver, as the web pages and tools reach it: updates one component at once.</summary>
	public interface IAuDriver
	{
		int UpdateComponent(string strComponent);
	}

	/// <summary>Outcome of the download stage. E_DFS_COMPLETE is the driver's name for a successful download.</summary>
	public enum DOWNLOADFINALSTATE
	{
		DOWNLOADSUCCESSFUL_ISLATESTVERSION = 0,
		E_DFS_COMPLETE = DOWNLOADSUCCESSFUL_ISLATESTVERSION,
		DOWNLOADSUCCESSFUL_NOTLATESTVERSION,
		DOWNLOADUNSUCCESSFUL_ERRORNOTSTARTED,
		DOWNLOADUNSUCCESSFUL_ERRORONCONNECTION,
		DOWNLOADUNSUCCESSFUL_ERRORONDOWNLOAD,
		DOWNLOADUNSUCCESSFUL_KEYINVALID,
		DOWNLOADUNSUCCESSFUL_KEYEXPIRED,
		DOWNLOADUNSUCCESSFUL_LICDISABLED
	}

	/// <summary>Outcome of the update (publishing) stage; the names are those the driver and the plug-ins use.</summary>
	public enum UPDATEFINALSTATE
	{
		UPDATESUCCESSFUL = 0,
		E_UFS_COMPLETE = UPDATESUCCESSFUL,
		AU_UP_TO_DATE = UPDATESUCCESSFUL,
		AU_UPDATE_FAILED
	}

	/// <summary>Result of the licence plug-in.</summary>
	public enum LICENSEFINALSTATE
	{
		LICENSETRUE,
		LICENSEFALSE
	}

	/// <summary>Names of the parameter table's entries shared by the driver, the core and the plug-ins.</summary>
	public static class CommonDefines
	{
		public const string LICENSEKEY = "LICENSEKEY";
		public const string MSECPROPERTY_PRODUCTID = "MSECPROPERTY_PRODUCTID";
		public const string MSECPROPERTY_COMPONENTID = "MSECPROPERTY_COMPONENTID";
		public const string MSECPROPERTY_ENGINEFLAG = "MSECPROPERTY_ENGINEFLAG";
		public const string MSECPROPERTY_UPDATEDAYSLEFT = "MSECPROPERTY_UPDATEDAYSLEFT";
		public const string MSECPROPERTY_ABOUTTOEXPIRE = "MSECPROPERTY_ABOUTTOEXPIRE";
		public const string MSECPROPERTY_LICENSEVALIDKEY = "MSECPROPERTY_LICENSEVALIDKEY";
		public const string MSECPROPERTY_LICENSEENGINEENABLED = "MSECPROPERTY_LICENSEENGINEENABLED";
		public const string MSECPROPERTY_LICENSEEVALUATION = "MSECPROPERTY_LICENSEEVALUATION";
		public const string MSECPROPERTY_LICENSEEVALUATIONEXPIRED = "MSECPROPERTY_LICENSEEVALUATIONEXPIRED";
		public const string MSECPROPERTY_LICENSEONEYEARFREEUPDATE = "MSECPROPERTY_LICENSEONEYEARFREEUPDATE";
		public const string MSECPROPERTY_LICENSEAVUPDATECONTRACT = "MSECPROPERTY_LICENSEAVUPDATECONTRACT";
		public const string MSECPROPERTY_LICENSEAVEXPIRED = "MSECPROPERTY_LICENSEAVEXPIRED";
		public const string MSECPROPERTY_AVGSPECIALOFFER = "MSECPROPERTY_AVGSPECIALOFFER";
	}
}

namespace LANDETRO.Common.AutoUpdate
{
	/// <summary>What the core hands a component's own updater (meta.xml &lt;Updater&gt;): the component and the folder of its new files.</summary>
	[Serializable]
	public struct CONTEXT
	{
		public string ComponentId;
		public string UpdateDirectory;
	}
}

namespace MEC.AutoUpdate.AuBase
{
	/// <summary>The driver as the auto-update service runs it.</summary>
	public interface IAuUpdateComponent
	{
		void Run();
		void Stop();
	}
}
