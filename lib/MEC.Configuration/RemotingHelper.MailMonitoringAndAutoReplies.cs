using System;
using System.Collections.Generic;
using MEC.Configuration.Base;

namespace MEC.Configuration
{
	/// <summary>
	/// Mail monitoring rules and auto replies, kept as lists in settings files of the settings
	/// folder; items are found by their Id.
	/// </summary>
	public partial class RemotingHelper
	{
		private const string MailMonitoringFile = "MailMonitoring.xml";
		private const string AutoRepliesFile = "AutoReplies.xml";

		#region mail monitoring

		public List<MailMonitoringObj> GetMailMonitoringList()
		{
			return LoadSettings<List<MailMonitoringObj>>(MailMonitoringFile) ?? new List<MailMonitoringObj>();
		}

		public void SetMailMonitoringList(List<MailMonitoringObj> mailMonitoringList)
		{
			SaveSettings(MailMonitoringFile, mailMonitoringList ?? new List<MailMonitoringObj>());
		}

		/// <summary>The rule with the id; null when there is none.</summary>
		public MailMonitoringObj GetMailMonitoringInfo(int id)
		{
			return GetMailMonitoringList().Find(m => m.Id == id);
		}

		public int SetMailMonitoringInfo(MailMonitoringObj mailMonitoringInfo, bool isNew)
		{
			if (mailMonitoringInfo == null)
				throw new ArgumentNullException("mailMonitoringInfo");
			lock (_stateLock)
			{
				List<MailMonitoringObj> list = GetMailMonitoringList();
				int id = Put(list, mailMonitoringInfo, isNew, m => m.Id, (m, i) => m.Id = i);
				SetMailMonitoringList(list);
				return id;
			}
		}

		public void DeleteMailMonitoringInfo(int id)
		{
			lock (_stateLock)
			{
				List<MailMonitoringObj> list = GetMailMonitoringList();
				if (list.RemoveAll(m => m.Id == id) > 0)
					SetMailMonitoringList(list);
			}
		}

		#endregion

		#region auto replies

		public AutoRepliesObj GetAutoReplyList()
		{
			AutoRepliesObj replies = LoadSettings<AutoRepliesObj>(AutoRepliesFile) ?? new AutoRepliesObj();
			if (replies.AutoReplies == null)
				replies.AutoReplies = new List<AutoReplyObj>();
			return replies;
		}

		public void SetAutoReplyList(AutoRepliesObj autoReplies)
		{
			if (autoReplies == null)
				throw new ArgumentNullException("autoReplies");
			SaveSettings(AutoRepliesFile, autoReplies);
		}

		/// <summary>The auto reply with the id; null when there is none.</summary>
		public AutoReplyObj GetAutoReplyInfo(int id)
		{
			return GetAutoReplyList().AutoReplies.Find(a => a.Id == id);
		}

		public int SetAutoReplyInfo(AutoReplyObj autoReplyInfo, bool isNew)
		{
			if (autoReplyInfo == null)
				throw new ArgumentNullException("autoReplyInfo");
			lock (_stateLock)
			{
				AutoRepliesObj replies = GetAutoReplyList();
				int id = Put(replies.AutoReplies, autoReplyInfo, isNew, a => a.Id, (a, i) => a.Id = i);
				SetAutoReplyList(replies);
				return id;
			}
		}

		public void DeleteAutoReplyInfo(int id)
		{
			lock (_stateLock)
			{
				AutoRepliesObj replies = GetAutoReplyList();
				if (replies.AutoReplies.RemoveAll(a => a.Id == id) > 0)
					SetAutoReplyList(replies);
			}
		}

		#endregion

		/// <summary>
		/// Adds a new item under the next free id, or replaces the item with the same id; returns the
		/// item's id. Updating an id the list does not hold is refused.
		/// </summary>
		private static int Put<T>(List<T> list, T item, bool isNew, Func<T, int> getId, Action<T, int> setId)
		{
			if (isNew)
			{
				int max = 0;
				foreach (T existing in list)
					max = Math.Max(max, getId(existing));
				setId(item, max + 1);
				list.Add(item);
				return max + 1;
			}
			int index = list.FindIndex(x => getId(x) == getId(item));
			if (index < 0)
				throw new ArgumentException("No item with id " + getId(item));
			list[index] = item;
			return getId(item);
		}
	}
}
