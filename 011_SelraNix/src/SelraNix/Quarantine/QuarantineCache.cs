using System;
using System.Collections;
using System.Web;

namespace SelraNix.Quarantine
{
	/// <summary>
	/// Marks a cached folder page as stale: pages that change items (approve, delete, filter edits) set eventFired,
	/// and the list page then reads the folder from the quarantine store again.
	/// </summary>
	public class QuarantineCacheDependency
	{
		public bool eventFired;

		public QuarantineCacheDependency(string key, string remotingURI)
		{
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
