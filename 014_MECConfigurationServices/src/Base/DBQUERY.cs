namespace MEC.ConfigurationServices.Base
{
	// Ids of the values read with IRuleDb.GetDBValue.
	public struct DBQUERY
	{
		public const int CONFIG_USN = DBPROPERTIES.PROPERTY_USN;
	}
}
