/*
 * Answers every maintenance job request with FAILURE, whatever job id is passed.
 */
namespace SelraNix.ML.QSS
{
	public class QuarMaintenanceImpl : IQuarMaintenance
	{
		public QuarMaintenanceImpl()
		{
		}

		#region IQuarMaintenance Members

		public QSSRESULT quarPerformJob(JOB jobId)
		{
			return QSSRESULT.FAILURE;
		}
		#endregion
	}
}
