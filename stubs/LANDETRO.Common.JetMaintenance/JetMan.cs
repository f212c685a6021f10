// Stand-in for the Jet maintenance COM library (JetMan: compacts a Jet database into <db>.new, in the background).
// There is no Jet engine here: init and uninit do nothing, and a compaction fails with that message.
using System;

namespace LANDETRO.Common.JetMaintenance
{
	public interface IJetMan
	{
		void init(string options);
		void uninit();
	}

	public interface IJetManAsynchCompact
	{
		void startCompact(string provider, string dataSource);
		void terminateCompact();
	}

	public class JetManClass : IJetMan, IJetManAsynchCompact
	{
		public void init(string options)
		{
		}

		public void uninit()
		{
		}

		public void startCompact(string provider, string dataSource)
		{
			throw new NotSupportedException("The Jet engine is not available on this machine: " + dataSource + " cannot be compacted");
		}

		public void terminateCompact()
		{
		}
	}
}
