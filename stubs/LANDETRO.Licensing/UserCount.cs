// Stands in for LANDETRO.Licensing.UserCount of the product's licence library, which is not
// available here. What it really does: keeps the count of the product's users for the licence check
// (when they were last counted and how many). This stand-in has no count store: nothing has been
// counted (time 0, 0 users) and the parameters set are only kept for the lifetime of the object.
using System;

namespace LANDETRO.Licensing
{
	public class UserCount : IDisposable
	{
		readonly uint productId;
		readonly string productPath;
		uint param1;
		uint param2;

		public UserCount(uint productId, string productPath)
		{
			this.productId = productId;
			this.productPath = productPath;
		}

		public void SetParams(uint dwParam1, ref uint dwParam2)
		{
			param1 = dwParam1;
			param2 = dwParam2;
		}

		public int LastCountedTime { get { return 0; } }
		public int LastCountedUsers { get { return 0; } }

		public void Dispose()
		{
		}
	}
}
