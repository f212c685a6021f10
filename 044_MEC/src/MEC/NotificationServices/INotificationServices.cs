namespace MEC.NotificationServices
{
	public interface INotificationServices
	{
		/// <summary>
		/// Get a reference to the Notification Mananager
		/// </summary>
		NotificationSubsystem GetNotifications();
		/// <summary>
		/// Get a reference to a messaging manager
		/// </summary>
		MessagingSubsystem GetMessaging();
	}

	public interface IAttManage
	{
		int AddAttachment(int iInstance,string sContentType, string sFileName);
		string GetAttHeader(int iInstance,string sHeader);
		void SetAttHeader(int iInstance,string sHeader,string sValue);
		void Flush(int iInstance);
		void Write(int iInstance,string sData);
		void Write(int iInstance,string sData,bool bWriteLine);
		void Write(int iInstance,byte[] byData);
		void FreeInstance(int iInstance);
	}
}
