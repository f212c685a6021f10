using System;
using System.Data;

namespace MailEssentials.ControlLists.SmtpUser
{
	/// <summary>
	/// The users of an SMTP (non-directory) install in ControlLists.sdf of a Data folder: a user's ID and e-mail
	/// address, so that rules name users by ID and show them by address.
	/// </summary>
	public class CSmtpUser_DBHandler : IDisposable
	{
		private ControlListDB mDB;

		public bool Init(string dataDir)
		{
			if (!CHelper.CreateControlListDB(dataDir, CHelper.Log))
			{
				return false;
			}
			mDB = new ControlListDB(dataDir);
			return true;
		}

		/// <summary>The ID of the user with this ID or e-mail address; null when there is none.</summary>
		public string GetUserID(string user)
		{
			DataTable dt = mDB.GetData("SELECT [UserID] FROM [SmtpUsers] WHERE [UserID] = ? OR [Email] = ?", user, user);
			return dt.Rows.Count == 0 ? null : (string)dt.Rows[0][0];
		}

		/// <summary>The e-mail address of the user with this ID; null when there is none.</summary>
		public string GetUserEmail(string userID)
		{
			DataTable dt = mDB.GetData("SELECT [Email] FROM [SmtpUsers] WHERE [UserID] = ?", userID);
			return dt.Rows.Count == 0 ? null : (string)dt.Rows[0][0];
		}

		public void Dispose()
		{
			mDB = null;
		}
	}
}
