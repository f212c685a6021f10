/*
 * Keeps a merged DataSet of users, emails, whitelist and blacklist pairs, plus two tables of pairs
 * waiting for deletion, and works on it through one shared DataView per table. The MergedData
 * setter must run first, because every other member reads the DataSet or the views that the setter
 * builds. The Add methods append rows, and Users and Emails get a new ID equal to the largest
 * existing ID plus one. The Exists and Get methods change a view's Sort or RowFilter under that
 * view's lock, then reset it. The two Remove methods delete the pending pairs from their lists and
 * share a flag, so the second call drops both delete tables.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Threading;

namespace NPWLBL_DBHandler
{
	/// <summary>
	/// Every table is read and written by column index. Users and Emails hold the ID in column 0
	/// and the value in column 1. The list tables hold EmailID and UserID in columns 0 and 1, so
	/// column order in the supplied DataSet matters.
	/// </summary>
	public class PWLBL_Data
	{
		//Merged data
		private DataSet m_dsMergedData;

		//DataViews
		private DataView m_dvUsers;
		/// <summary>
		/// The views are shared by all callers. The lookup methods change Sort or RowFilter only
		/// inside the matching lock and reset it to empty before leaving, so the next caller sees
		/// the whole table unsorted.
		/// </summary>
		private DataView m_dvEmails;
		private DataView m_dvWhitelist;
		private DataView m_dvBlacklist;
		private DataView m_dvWhitelistDelete;
		private DataView m_dvBlacklistDelete;

		//If ready for move data, set m_bReadyToDelete = true. If it is already true, delete data
		private bool m_bReadyToDelete;

		//Locks
		private object m_UserLock;
		/// <summary>
		/// There is one lock per view, so work on one table does not block another. m_DeleteLock
		/// guards only m_bReadyToDelete and the removal of the two delete tables.
		/// </summary>
		private object m_EmailLock;
		private object m_WhitelistLock;
		private object m_BlacklistLock;
		private object m_WhitelistDeleteLock;
		private object m_BlacklistDeleteLock;
		private object m_DeleteLock;
	
		//*****************************************************************
		#region Constructor
		public PWLBL_Data()
		{
			m_UserLock = new object();
			m_EmailLock = new object();
			m_WhitelistLock = new object();
			m_BlacklistLock = new object();
			m_WhitelistDeleteLock = new object();
			m_BlacklistDeleteLock = new object();
			m_DeleteLock = new object();

			// Starts false, so the first Remove call only sets the flag and the second removes the
			// delete tables.
			m_bReadyToDelete = false;
		}
		#endregion
		//************************************************************
		private static string EscapeFilterValue(string value)
		{
			// Doubles single quotes so the value stays inside a quoted RowFilter literal: O'Brien
			// becomes O''Brien. A null value returns null, which string concatenation turns into
			// an empty literal.
			return value == null ? null : value.Replace("'", "''");
		}
		//************************************************************
		#region Exists/Add Functions
		//************************************************************
		public void AddEmail(string email)
		{
			lock(m_EmailLock)
			{
				int emailID = 0;
				if(m_dvEmails.Count > 0)
				{
					// With IDs 3, 7 and 5, the descending sort puts 7 first and the new row gets
					// 8. On an empty table emailID stays 0 and the first row gets 1.
					m_dvEmails.Sort = "EmailID DESC";
					emailID = Convert.ToInt32(m_dvEmails[0][0]);
					m_dvEmails.Sort = "";
				}
				// AddNew followed by EndEdit commits the new row to the underlying Emails table.
				DataRowView row = m_dvEmails.AddNew();
				row.BeginEdit();
				row[0] = emailID + 1;
				row[1] = email;
				row.EndEdit();
			}
		}
		//*************************************************************
		public void AddUser(string sid)
		{
			lock(m_UserLock)
			{
				int sidID = 0;
				if(m_dvUsers.Count > 0)
				{
					// Uses the same largest-plus-one scheme as AddEmail, done under m_UserLock so
					// two AddUser calls cannot read the same largest ID.
					m_dvUsers.Sort = "UserID DESC";
					sidID = Convert.ToInt32(m_dvUsers[0][0]);
					m_dvUsers.Sort = "";
				}
				DataRowView row = m_dvUsers.AddNew();
				row.BeginEdit();
				row[0] = sidID + 1;
				row[1] = sid;
				row.EndEdit();
			}
		}
		//*************************************************************
		public void AddWhitelist(int EmailID, int UserID)
		{
			//lock whitelist
			lock(m_WhitelistLock)
			{
				// No duplicate check is made here; ExistsWhitelist is the separate test for a pair
				// already stored.
				DataRowView row = m_dvWhitelist.AddNew();
				row.BeginEdit();
				row[0] = EmailID;
				row[1] = UserID;
				row.EndEdit();
			}
		}		
		//*************************************************************
		public void AddWhitelistDelete(int EmailID, int UserID)
		{
			//lock whitelist
			lock(m_WhitelistDeleteLock)
			{
				DataRowView row = m_dvWhitelistDelete.AddNew();
				row.BeginEdit();
				row[0] = EmailID;
				row[1] = UserID;
				row.EndEdit();
			}
		}		
		//*************************************************************
		public void AddBlacklist(int EmailID, int UserID)
		{
			//lock blacklist
			lock(m_BlacklistLock)
			{
				DataRowView row = m_dvBlacklist.AddNew();
				row.BeginEdit();
				row[0] = EmailID;
				row[1] = UserID;
				row.EndEdit();
			}
		}
		//*************************************************************
		public void AddBlacklistDelete(int EmailID, int UserID)
		{
			//lock blacklist
			lock(m_BlacklistDeleteLock)
			{
				DataRowView row = m_dvBlacklistDelete.AddNew();
				row.BeginEdit();
				row[0] = EmailID;
				row[1] = UserID;
				row.EndEdit();
			}
		}
		//*************************************************************
		//Does the email exists in the merged data
		public bool ExistsEmail(string email)
		{
			bool exists = false;
			lock(m_EmailLock)
			{
				if(m_dvEmails.Count > 0)
				{
					// The filter is applied only when the table has rows, so an empty table
					// returns false without touching the view.
					m_dvEmails.RowFilter = "EmailAddress = '" + EscapeFilterValue(email) + "'";
					if(m_dvEmails.Count > 0)
						exists = true;
					m_dvEmails.RowFilter = "";
				}
			}
			//return result
			return exists;
		}
		//*************************************************************
		//Does the sid exists in the merged data
		public bool ExistsUser(string sid)
		{
			bool exists = false;
			lock(m_UserLock)
			{
				if(m_dvUsers.Count > 0)
				{
					m_dvUsers.RowFilter = "Sid = '" + EscapeFilterValue(sid) + "'";
					if(m_dvUsers.Count > 0)
						exists = true;
					m_dvUsers.RowFilter = "";
				}
			}
			//return result
			return exists;
		}
		//*************************************************************
		//Does the pair of EmailId and UserId exists in the whitelist
		public bool ExistsWhitelist(int EmailID, int UserID)
		{
			bool exists = false;
			lock(m_WhitelistLock)
			{
				// Find needs a sort on the key columns and takes one value per sort column in the
				// same order. It returns the row's index in the view, or -1 when there is no
				// match.
				m_dvWhitelist.Sort = "EmailId, UserId";
				if(m_dvWhitelist.Find(new Object[]{EmailID, UserID}) != -1)
					exists = true;
				m_dvWhitelist.Sort = "";
			}
			return exists;
		}
		//*************************************************************
		//Does the pair of EmailId and UserId exists in the whitelist
		public bool ExistsWhitelistDelete(int EmailID, int UserID)
		{
			bool exists = false;
			lock(m_WhitelistDeleteLock)
			{
				m_dvWhitelistDelete.Sort = "EmailId, UserId";
				if(m_dvWhitelistDelete.Find(new Object[]{EmailID, UserID}) != -1)
					exists = true;
				m_dvWhitelistDelete.Sort = "";
			}
			return exists;
		}
		//*************************************************************
		//Does the pair of EmailId and UserId exists in the blacklist
		public bool ExistsBlacklist(int EmailID, int UserID)
		{
			bool exists = false;
			lock(m_BlacklistLock)
			{
				m_dvBlacklist.Sort = "EmailId, UserId";
				if(m_dvBlacklist.Find(new Object[]{EmailID, UserID}) != -1)
					exists = true;
				m_dvBlacklist.Sort = "";
			}
			return exists;
		}
		//*************************************************************
		//Does the pair of EmailId and UserId exists in the blacklist
		public bool ExistsBlacklistDelete(int EmailID, int UserID)
		{
			bool exists = false;
			lock(m_BlacklistDeleteLock)
			{
				m_dvBlacklistDelete.Sort = "EmailId, UserId";
				if(m_dvBlacklistDelete.Find(new Object[]{EmailID, UserID}) != -1)
					exists = true;
				m_dvBlacklistDelete.Sort = "";
			}
			return exists;
		}
		#endregion
		//************************************************************
		#region ID from merged data
		//************************************************************
		public int GetEmailID(string email)
		{
			//consructor row filter string
			int emailID = 0;
			lock(m_EmailLock)
			{
				m_dvEmails.RowFilter = String.Format("EmailAddress = '{0}'", email.Replace("'", "''"));
	
				// Takes the ID from column 0 of the first matching row and returns 0 when nothing
				// matches.
				if(m_dvEmails.Count > 0)
					emailID = Convert.ToInt32(m_dvEmails[0][0]);
				else
					emailID = 0;

				m_dvEmails.RowFilter = "";
			}
			//return ID
			return emailID;
		}
		//*************************************************************
		public int GetUserID(string sid)
		{
			//consructor row filter string
			int userID = 0;
			lock(m_UserLock)
			{
				// A null sid becomes the filter Sid = '', which matches only an empty Sid.
				m_dvUsers.RowFilter = "Sid = '" + EscapeFilterValue(sid) + "'";
	
				if(m_dvUsers.Count > 0)
					userID = Convert.ToInt32(m_dvUsers[0][0]);
				m_dvUsers.RowFilter = "";
			}
			//return ID
			return userID;
		}
		#endregion
		//*************************************************************
		#region Write to Merged Data
		//*************************************************************
		public void RemoveDeleteWhitelist()
		{
			Trace.WriteLine("RemoveDeleteWhitelist() >>", "PWLBL-DBHandling");
			m_dvWhitelistDelete.RowFilter = "";
			m_dvWhitelistDelete.Sort = "";
			lock(m_WhitelistLock)
			{
			m_dvWhitelist.RowFilter = "";
			// Sorting the whitelist by the pair lets Find look up each pending-delete pair by its
			// two column values.
			m_dvWhitelist.Sort = "EmailId, UserId";
			/////
			//remove items
			/////
			int sleepCount = 0;
			for(int i=0; i<m_dvWhitelistDelete.Count; i++)
			{
				//let other threads have a chance
				sleepCount++;
				// Pauses one second after every 100 pending rows: 250 rows pause at the 100th and
				// 200th rows, two seconds in all.
				if(sleepCount == 100)
				{
					Thread.Sleep(1000);
					sleepCount = 0;
				}		
				//find row
				int row = m_dvWhitelist.Find(new Object[]{m_dvWhitelistDelete[i][0], m_dvWhitelistDelete[i][1]});
				if(row > -1)
				{
					m_dvWhitelist.Delete(row);
				}
			}
			m_dvWhitelist.Sort = "";
			}
			/////
			//If ready to delete, delete delete
			/////
			lock(m_DeleteLock)
			{
				// Whichever Remove method runs second removes both delete tables, so both lists
				// must be processed before either delete table is dropped.
				if(m_bReadyToDelete == true)
				{
					m_dsMergedData.Tables.Remove("Whitelist_Delete");
					m_dsMergedData.Tables.Remove("Blacklist_Delete");
				}
				else
				{
					m_bReadyToDelete = true;
				}
			}
		}
		//*************************************************************
		public void RemoveDeleteBlacklist()
		{
			// Mirrors RemoveDeleteWhitelist for the blacklist, including the pause every 100 rows
			// and the shared m_bReadyToDelete flag.
			m_dvBlacklistDelete.RowFilter = "";
			m_dvBlacklistDelete.Sort = "";
			lock(m_BlacklistLock)
			{
			m_dvBlacklist.RowFilter = "";
			m_dvBlacklist.Sort = "EmailId, UserId";
			/////
			//remove items
			/////
			int sleepCount = 0;
			for(int i=0; i<m_dvBlacklistDelete.Count; i++)
			{
				//let other threads have a chance
				sleepCount++;
				if(sleepCount == 100)
				{
					Thread.Sleep(1000);
					sleepCount = 0;
				}				
				//find row
				int row = m_dvBlacklist.Find(new Object[]{m_dvBlacklistDelete[i][0], m_dvBlacklistDelete[i][1]});
				if(row > -1)
				{
					m_dvBlacklist.Delete(row);
				}
			}
			m_dvBlacklist.Sort = "";
			}
			/////
			//If ready to delete, delete delete
			/////
			lock(m_DeleteLock)
			{
				if(m_bReadyToDelete == true)
				{
					m_dsMergedData.Tables.Remove("Whitelist_Delete");
					m_dsMergedData.Tables.Remove("Blacklist_Delete");
				}
				else
				{
					m_bReadyToDelete = true;
				}
			}
		}		
		#endregion
		//*************************************************************
		public void SaveXml(string path)
		{
			// Without a write mode, WriteXml writes the current row values, so rows deleted
			// through the views are left out.
			m_dsMergedData.WriteXml(path);
		}
		//*************************************************************
		public DataSet MergedData
		{
			set 
			{
				// Names the six tables every view is built on. Assigning a new DataSet rebuilds
				// all views but leaves m_bReadyToDelete unchanged.
				m_dsMergedData = value;
				m_dvUsers = new DataView(m_dsMergedData.Tables["Users"]);
				m_dvEmails = new DataView(m_dsMergedData.Tables["Emails"]);
				m_dvWhitelist = new DataView(m_dsMergedData.Tables["Whitelist"]);
				m_dvBlacklist = new DataView(m_dsMergedData.Tables["Blacklist"]);
				m_dvWhitelistDelete = new DataView(m_dsMergedData.Tables["Whitelist_Delete"]);
				m_dvBlacklistDelete = new DataView(m_dsMergedData.Tables["Blacklist_Delete"]);
			}
		}

	}
}
