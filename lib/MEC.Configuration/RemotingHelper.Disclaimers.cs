using System;
using System.Collections.Generic;
using System.Data.OleDb;
using MailEssentials.Configuration;
using MailEssentials.Configuration.Sections;
using MEC.Configuration.Base;
using BaseDisclaimerPosition = MEC.Configuration.Base.DisclaimerPosition;
using BaseDisclaimerType = MEC.Configuration.Base.DisclaimerType;
using SectionDisclaimerPosition = MailEssentials.Configuration.Sections.DisclaimerPosition;
using SectionDisclaimerType = MailEssentials.Configuration.Sections.DisclaimerType;

namespace MEC.Configuration
{
	/// <summary>
	/// Disclaimers, kept by the anti-spam configuration (MailEssentials.Configuration, tables
	/// disclaimers and disclaimers_exclusions) that the disclaimer agent reads.
	/// </summary>
	public partial class RemotingHelper
	{
		/// <summary>
		/// The encodings in the order of the disclaimer page's radio buttons, whose index the page sends and reads as
		/// DisclaimerEncoding (HTML: UTF-8, HTML encoding, the e-mail's character set; text: UTF-8, the e-mail's
		/// character set); a mode the page does not offer (placeholders) reads as UTF-8.
		/// </summary>
		private static readonly HtmlEncodingMode[] HtmlEncodings = { HtmlEncodingMode.ConvertToUtf8, HtmlEncodingMode.UseHtmlEncoding, HtmlEncodingMode.UseEmailCharacterSet };
		private static readonly TextEncodingMode[] TextEncodings = { TextEncodingMode.ConvertToUtf8, TextEncodingMode.UseEmailCharacterSet };

		public List<DisclaimerObj> GetDisclaimerList()
		{
			List<DisclaimerObj> result = new List<DisclaimerObj>();
			using (IConfiguration configuration = ConfigurationFactory.Open(SuitePath))
			{
				foreach (int id in DisclaimerIds(configuration))
					result.Add(ToDisclaimerObj(configuration.Disclaimers[id], configuration));
			}
			result.Sort((a, b) => a.Priority.CompareTo(b.Priority));
			return result;
		}

		/// <summary>The disclaimer with the id; null when there is none.</summary>
		public DisclaimerObj GetDisclaimerInfo(int id)
		{
			using (IConfiguration configuration = ConfigurationFactory.Open(SuitePath))
			{
				if (!DisclaimerIds(configuration).Contains(id))
					return null;
				return ToDisclaimerObj(configuration.Disclaimers[id], configuration);
			}
		}

		public int SetDisclaimerInfo(DisclaimerObj disclaimerInfo, bool isNew)
		{
			if (disclaimerInfo == null)
				throw new ArgumentNullException("disclaimerInfo");
			using (IConfiguration configuration = ConfigurationFactory.Open(SuitePath))
			{
				DisclaimerSettings disclaimers = configuration.Disclaimers;
				Disclaimer disclaimer;
				if (isNew)
				{
					disclaimer = disclaimers.Create(disclaimerInfo.Name);
				}
				else
				{
					if (!DisclaimerIds(configuration).Contains(disclaimerInfo.Id))
						throw new ArgumentException("No disclaimer with id " + disclaimerInfo.Id);
					disclaimer = disclaimers[disclaimerInfo.Id];
					disclaimer.Priority = disclaimerInfo.Priority;
				}
				disclaimer.DisplayName = disclaimerInfo.Name ?? string.Empty;
				disclaimer.Enabled = disclaimerInfo.IsEnabled;
				disclaimer.Type = disclaimerInfo.Type == BaseDisclaimerType.Domain ? SectionDisclaimerType.DomainDisclaimer : SectionDisclaimerType.UserDisclaimer;
				disclaimer.DisclaimerTarget = disclaimerInfo.UserOrGroupOrDomain ?? string.Empty;
				disclaimer.Position = disclaimerInfo.Position == BaseDisclaimerPosition.Top ? SectionDisclaimerPosition.Top : SectionDisclaimerPosition.Bottom;
				disclaimer.Html = disclaimerInfo.HTML ?? string.Empty;
				disclaimer.Text = disclaimerInfo.Text ?? string.Empty;
				disclaimer.HtmlEncoding = HtmlEncodings[(int)disclaimerInfo.HTMLEncoding];
				disclaimer.TextEncoding = TextEncodings[(int)disclaimerInfo.TextEncoding];

				DeleteDisclaimerExclusions(configuration, disclaimer.Id);
				foreach (DisclaimerExclusion exclusion in disclaimerInfo.Exclusions)
					disclaimer.ExclusionList.AddRaw(exclusion.Object);
				return disclaimer.Id;
			}
		}

		/// <summary>Stores the list: each disclaimer's settings and order; disclaimers not in the list are deleted.</summary>
		public void SetDisclaimerList(List<DisclaimerObj> disclaimers)
		{
			if (disclaimers == null)
				throw new ArgumentNullException("disclaimers");
			List<int> keep = new List<int>();
			foreach (DisclaimerObj disclaimer in disclaimers)
				keep.Add(disclaimer.Id);
			List<int> existing;
			using (IConfiguration configuration = ConfigurationFactory.Open(SuitePath))
				existing = DisclaimerIds(configuration);
			foreach (int id in existing)
			{
				if (!keep.Contains(id))
					DeleteDisclaimerInfo(id);
			}
			foreach (DisclaimerObj disclaimer in disclaimers)
				SetDisclaimerInfo(disclaimer, !existing.Contains(disclaimer.Id));
		}

		public void DeleteDisclaimerInfo(int id)
		{
			using (IConfiguration configuration = ConfigurationFactory.Open(SuitePath))
			{
				DeleteDisclaimerExclusions(configuration, id);
				using (OleDbCommand cmd = configuration.GetAntispamConfDb().CreateCommand())
				{
					cmd.CommandText = "DELETE FROM [disclaimers] WHERE [id]=?";
					cmd.Parameters.Add("?", OleDbType.Integer).Value = id;
					cmd.ExecuteNonQuery();
				}
			}
		}

		private static List<int> DisclaimerIds(IConfiguration configuration)
		{
			List<int> ids = new List<int>();
			using (OleDbCommand cmd = configuration.GetAntispamConfDb().CreateCommand())
			{
				cmd.CommandText = "SELECT [id] FROM [disclaimers]";
				using (OleDbDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
						ids.Add(reader.GetInt32(0));
				}
			}
			return ids;
		}

		private static void DeleteDisclaimerExclusions(IConfiguration configuration, int id)
		{
			using (OleDbCommand cmd = configuration.GetAntispamConfDb().CreateCommand())
			{
				cmd.CommandText = "DELETE FROM [disclaimers_exclusions] WHERE [disclaimerid]=?";
				cmd.Parameters.Add("?", OleDbType.Integer).Value = id;
				cmd.ExecuteNonQuery();
			}
		}

		private static DisclaimerObj ToDisclaimerObj(Disclaimer disclaimer, IConfiguration configuration)
		{
			DisclaimerObj obj = new DisclaimerObj
			{
				Id = disclaimer.Id,
				Name = disclaimer.DisplayName,
				IsEnabled = disclaimer.Enabled,
				Priority = disclaimer.Priority,
				Type = disclaimer.Type == SectionDisclaimerType.DomainDisclaimer ? BaseDisclaimerType.Domain : BaseDisclaimerType.UserGroup,
				UserOrGroupOrDomain = disclaimer.DisclaimerTarget,
				Position = disclaimer.Position == SectionDisclaimerPosition.Top ? BaseDisclaimerPosition.Top : BaseDisclaimerPosition.Bottom,
				HTML = disclaimer.Html,
				HTMLEncoding = (DisclaimerEncoding)Math.Max(0, Array.IndexOf(HtmlEncodings, disclaimer.HtmlEncoding)),
				Text = disclaimer.Text,
				TextEncoding = (DisclaimerEncoding)Math.Max(0, Array.IndexOf(TextEncodings, disclaimer.TextEncoding))
			};
			obj.TypeText = obj.Type.ToString();
			obj.PositionText = obj.Position.ToString();
			using (OleDbCommand cmd = configuration.GetAntispamConfDb().CreateCommand())
			{
				cmd.CommandText = "SELECT [object] FROM [disclaimers_exclusions] WHERE [disclaimerid]=?";
				cmd.Parameters.Add("?", OleDbType.Integer).Value = disclaimer.Id;
				using (OleDbDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
						obj.Exclusions.Add(new DisclaimerExclusion { DisclaimerId = disclaimer.Id, Object = Convert.ToString(reader[0]) });
				}
			}
			return obj;
		}
	}
}
