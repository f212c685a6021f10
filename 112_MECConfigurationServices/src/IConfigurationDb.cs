namespace MEC.ConfigurationServices
{
	/// <summary>The configuration database; ConfigurationDBValues are the ids of the values read with IRuleDb.GetDBValue.</summary>
	public interface IConfigurationDb
	{
		public enum ConfigurationDBValues
		{
			/// <summary>The update counter (USN), which the QAS coordinator reads to know when its rule cache is stale.</summary>
			qasUSN = DBPROPERTIES.PROPERTY_USN
		}
	}
}
