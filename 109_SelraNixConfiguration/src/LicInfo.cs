using System;
using System.Collections;

namespace SelraNix.Configuration
{
	public class LicInfo
	{
		public string licensekey;		// license key
		public Hashtable licstatus;    // license status (from enumerator)
		public bool kasperskyenabled;	// is kaspersky engine enabled
        public bool mcafeeenabled;      // is mcafee engine enabled
		public DateTime purchasedate;   // purchase date of eval/licensed version
		public DateTime maintenanceexpiration; // maintenance expiration date
		public int maintenancemonths;	// maintenance months included in license
		public bool maintenanceagreement; // yes = included in maintenance
					      // no = not included

		public int licusers;		// number of users. -1 means unlimited!!
        public int usercnt = -1;   // this is just a quick cache

		public int evalperiod;		// evaluation period if eval version
		public int lastcountedtime;	// from local time when last counted

		public string buyPath;		// path to buy product page
		public string evalPath;		// path to evaluate product page
		public string hostPath;		// path to host eval page

		public bool showNag;		// if we should show 'nagscreen'
		public DateTime expiryDate; 	// date when eval or license expires
		public int daysLeft;		// days left until expiration
		public bool isNfr;		// if it's an NFR license - should not run sqe

		public LicInfo() {}
	}
}
