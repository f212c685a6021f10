using System;

namespace SelraNix.ML.PS
{
	/// <summary>
	/// PATCHENTRY holds the data of a single patch returned by the patch check server.
	/// </summary>
	public struct PATCHENTRY
	{
		public string   patchlink;
		public string   patchnameid;
		public DateTime patchcreationdate;
		public string   kblink;
		public int      minbuildnumber;
		public int      maxbuildnumber;
		public string   instdesc;
		public string   productid;
		public string   patchurl;
	}
}
