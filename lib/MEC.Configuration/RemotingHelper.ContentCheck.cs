using System;
using System.Collections.Generic;
using System.Data.OleDb;
using MailEssentials.Configuration;

namespace MEC.Configuration
{
	/// <summary>
	/// Keyword lists of a content checking rule (tables tb_contcheck_body_list and
	/// tb_contcheck_subject_list of the anti-malware configuration), as "words~div~operand" lines.
	/// </summary>
	public partial class RemotingHelper
	{
		public List<string> GetContentCheckBodyList(string parentId)
		{
			return ContentCheckList("tb_contcheck_body_list", parentId);
		}

		public List<string> GetContentCheckSubjectList(string parentId)
		{
			return ContentCheckList("tb_contcheck_subject_list", parentId);
		}

		private List<string> ContentCheckList(string table, string parentId)
		{
			List<string> result = new List<string>();
			if (string.IsNullOrWhiteSpace(parentId))
				return result;
			using (IConfiguration configuration = ConfigurationFactory.Open(SuitePath))
			using (OleDbCommand cmd = configuration.GetMalwareConfDb().CreateCommand())
			{
				cmd.CommandText = "SELECT [words], [operand] FROM [" + table + "] WHERE [parent_id]=?";
				cmd.Parameters.Add("?", OleDbType.VarChar).Value = parentId;
				using (OleDbDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
						result.Add(Convert.ToString(reader[0]) + "~div~" + Convert.ToString(reader[1]));
				}
			}
			return result;
		}
	}
}
