namespace MEC.Sid
{
	/// <summary>A directory object found by GetSId.GetADItems, with the selected properties.</summary>
	public class ADItem
	{
		public string DisplayName { get; set; }
		public string PrimarySmtpEmail { get; set; }
	}
}
