namespace SelraNix.ML.QSS
{
	/// <summary>
	/// Summary description for QssItemLockManager.
	/// </summary>
	/// 
	public class QssItemLockManager
	{
		public QssItemLockManager()
		{
		}
	}
}
