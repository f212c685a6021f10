using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MailEssentials.Configuration;
using MEC.Configuration.Base;

namespace MEC.Configuration
{
	/// <summary>
	/// The Outlook add-in (client access): its feature switches (outlook_plugin_settings.xml in the
	/// data folder), its usage statistics, and spam/ham learning from the messages users mark.
	/// </summary>
	public partial class RemotingHelper
	{
		private const string OutlookSettingsFile = "outlook_plugin_settings.xml";
		private const string OutlookStatsFile = "OutlookPluginStats.xml";
		private static readonly Regex TokenSplit = new Regex(@"[^\p{L}\p{N}$'!-]+", RegexOptions.Compiled);
		private const int MinTokenLength = 3;
		private const int MaxTokenLength = 40;

		#region settings

		private string OutlookSettingsPath
		{
			get { return Path.Combine(EmailSecurityDataFolder, OutlookSettingsFile); }
		}

		/// <summary>The add-in's switches; the same for every user (user is who asks).</summary>
		public OutlookPluginConfigurationSettings GetOutlookPluginConfigSettings(string user)
		{
			OutlookPluginConfigurationSettings settings = LoadSettingsFrom<OutlookPluginConfigurationSettings>(OutlookSettingsPath)
				?? new OutlookPluginConfigurationSettings();
			return settings;
		}

		/// <summary>Changes counter of the add-in's settings: clients reload the settings when it moves.</summary>
		public int GetClientAccessContextValue()
		{
			return GetOutlookPluginConfigSettings(null).ContextValue;
		}

		public ClientAccessResult SaveOutlookPluginConfigSettings(OutlookPluginConfigurationSettings settings)
		{
			if (settings == null)
				return ClientAccessResult.Error;
			try
			{
				lock (_stateLock)
				{
					settings.ContextValue = GetClientAccessContextValue() + 1;
					SaveSettingsTo(OutlookSettingsPath, settings);
				}
				return ClientAccessResult.Success;
			}
			catch (Exception ex)
			{
				Log.Error("SaveOutlookPluginConfigSettings: {0}", ex);
				return ClientAccessResult.Error;
			}
		}

		#endregion

		#region statistics

		public OutlookPluginStats GetOutlookPluginStats()
		{
			return LoadSettings<OutlookPluginStats>(OutlookStatsFile) ?? new OutlookPluginStats();
		}

		public bool IncrementCount(ClientAccessCountIncrementer incrementer)
		{
			try
			{
				lock (_stateLock)
				{
					OutlookPluginStats stats = GetOutlookPluginStats();
					switch (incrementer)
					{
						case ClientAccessCountIncrementer.MarkAsSpam: stats.TotalSpam++; break;
						case ClientAccessCountIncrementer.MarkAsNotSpam: stats.TotalHam++; break;
						case ClientAccessCountIncrementer.WhitelistsGivenIndividually: stats.TotalWhitelist++; break;
						case ClientAccessCountIncrementer.BlocklistsGivenIndividually: stats.TotalBlocklist++; break;
						default: return false;
					}
					SaveSettings(OutlookStatsFile, stats);
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.Error("IncrementCount: {0}", ex);
				return false;
			}
		}

		public ClientAccessResult SaveEnvironmentData(string os, string outlookBitness, string outlookVersion)
		{
			try
			{
				lock (_stateLock)
				{
					OutlookPluginStats stats = GetOutlookPluginStats();
					Increment(stats.OSCount, os);
					Increment(stats.OutlookBitnessCount, outlookBitness);
					Increment(stats.OutlookVersionCount, outlookVersion);
					SaveSettings(OutlookStatsFile, stats);
				}
				return ClientAccessResult.Success;
			}
			catch (Exception ex)
			{
				Log.Error("SaveEnvironmentData: {0}", ex);
				return ClientAccessResult.Error;
			}
		}

		private static void Increment(Dictionary<string, int> counts, string key)
		{
			if (string.IsNullOrWhiteSpace(key))
				return;
			int n;
			counts.TryGetValue(key.Trim(), out n);
			counts[key.Trim()] = n + 1;
		}

		#endregion

		#region learning

		public void ExtractHAMTokens(string subject, string body, List<string> attachmentNames, List<long> attachmentSizes)
		{
			AppendTokens(false, Tokens(subject, body, attachmentNames, attachmentSizes));
		}

		public void ExtractSpamTokens(string subject, string body, List<string> attachmentNames, List<long> attachmentSizes)
		{
			AppendTokens(true, Tokens(subject, body, attachmentNames, attachmentSizes));
		}

		public void ExtractHAMTokens(byte[] streamArray)
		{
			AppendTokens(false, TokensOfMessage(streamArray));
		}

		public void ExtractSpamTokens(byte[] streamArray)
		{
			AppendTokens(true, TokensOfMessage(streamArray));
		}

		/// <summary>Words of the subject (marked as such) and body, attachment names and sizes.</summary>
		private static List<string> Tokens(string subject, string body, List<string> attachmentNames, List<long> attachmentSizes)
		{
			List<string> tokens = new List<string>();
			foreach (string word in Words(subject))
				tokens.Add("Subject*" + word);
			tokens.AddRange(Words(body));
			if (attachmentNames != null)
			{
				foreach (string name in attachmentNames)
				{
					if (!string.IsNullOrWhiteSpace(name))
						tokens.Add("Attachment*" + name.Trim().ToLowerInvariant());
				}
			}
			if (attachmentSizes != null)
			{
				foreach (long size in attachmentSizes)
					tokens.Add("AttachmentSize*" + size);
			}
			return tokens;
		}

		private static IEnumerable<string> Words(string text)
		{
			if (string.IsNullOrEmpty(text))
				yield break;
			foreach (string word in TokenSplit.Split(text))
			{
				if (word.Length >= MinTokenLength && word.Length <= MaxTokenLength)
					yield return word.ToLowerInvariant();
			}
		}

		/// <summary>Tokens of a whole message (RFC 822): its Subject header, its text and its attachments' file names.</summary>
		private static List<string> TokensOfMessage(byte[] message)
		{
			if (message == null || message.Length == 0)
				return new List<string>();
			string text = Encoding.UTF8.GetString(message);
			int split = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
			if (split < 0)
				split = text.IndexOf("\n\n", StringComparison.Ordinal);
			string headers = split < 0 ? text : text.Substring(0, split);
			string body = split < 0 ? string.Empty : text.Substring(split);
			Match subject = Regex.Match(headers, @"^Subject:[ \t]*(.*(?:\r?\n[ \t].*)*)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
			List<string> names = new List<string>();
			foreach (Match m in Regex.Matches(body, "(?:file)?name\\s*=\\s*\"?([^\"\\r\\n;]+)\"?", RegexOptions.IgnoreCase))
				names.Add(m.Groups[1].Value);
			return Tokens(subject.Success ? subject.Groups[1].Value : string.Empty, body, names, null);
		}

		/// <summary>Adds tokens, one a line, to the spam or ham token file that the Bayesian filter learns from.</summary>
		private void AppendTokens(bool spam, List<string> tokens)
		{
			if (tokens.Count == 0)
				return;
			string path;
			using (IConfiguration configuration = ConfigurationFactory.Open(SuitePath))
				path = spam ? configuration.Bayesian.SpamTokenFilePath : configuration.Bayesian.LegitimateTokenFilePath;
			lock (_stateLock)
				File.AppendAllLines(path, tokens, Encoding.UTF8);
		}

		#endregion
	}
}
