// The item model under the older name that the SelraNix.ML.QAS plug-ins (006, 007, 094) and their
// coordinator (005) write (SelraNix.ML.ItemSchema.*): the same property and state names as MEC's.
namespace SelraNix.ML
{
	public class ItemSchema : MEC.ItemSchema
	{
	}

	public class ItemStateSchema : MEC.ItemStateSchema
	{
	}
}
