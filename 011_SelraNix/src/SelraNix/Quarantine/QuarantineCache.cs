using System;
using System.Collections;
using System.Web;
using SelraNix.ML.QSS;

namespace SelraNix.Quarantine
{
	/// <summary>
	/// Marks a cached folder page as stale: the quarantine store at remotingURI fires QssEventDelta when items change
	/// (added, approved, deleted), that sets eventFired, and the list page then reads the folder from the store again.
	/// </summary>
	public class QuarantineCacheDependency
	{
		public bool eventFired;
		private QssEventDeltaProxy m_proxy = new QssEventDeltaProxy();

		public QuarantineCacheDependency(string key, string remotingURI)
		{
			m_proxy.QssEventDelta += new QssEventDeltaHandler(OnQssEventDelta);
			m_proxy.subscribeToServerEvent((IQuarantineStore)Activator.GetObject(typeof(IQuarantineStore), remotingURI));
		}

		private void OnQssEventDelta()
		{
			eventFired = true;
			m_proxy.unsubscribeFromServerEvent();
		}
	}

	/// <summary>Stores one folder page in the web cache: the items, the page count (key_int) and its staleness mark (key:LANDETRO:CacheDependency).</summary>
	public static class CacheHelper
	{
		public static void Insert(string key, ArrayList itemList, int numPages, QuarantineCacheDependency dependency)
		{
			HttpRuntime.Cache.Insert(key, itemList);
			HttpRuntime.Cache.Insert(key + "_int", numPages);
			HttpRuntime.Cache.Insert(key + ":LANDETRO:CacheDependency", dependency);
		}
	}
}
