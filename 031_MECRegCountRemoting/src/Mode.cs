/*
 * Names the running states that Regcount.SoftwareMode derives from licence checks.
 */
namespace MEC.RegCountRemoting
{
	/// <summary>
	/// Expired covers both invalid keys and passed grace periods.
	/// </summary>
	public enum Mode{ Full,Evaluation,Expired }; 
}
