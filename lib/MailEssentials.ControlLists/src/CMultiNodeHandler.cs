using System;
using System.IO;
using System.Xml.Serialization;
using MEC.Configuration.Base;

namespace MailEssentials.ControlLists
{
	/// <summary>
	/// The multi-node change log: each change a page saves on this node (an entry of a list or a
	/// rule, which part of the configuration, what was done) is kept in table MultiNodeLog of
	/// ControlLists.sdf in the product's Data folder, with its time, for the other nodes.
	/// </summary>
	public static class CMultiNodeHandler
	{
		public static void AddEntry(object entry, Module module, MultiNodeAction action)
		{
			string dataDir = CHelper.GetDefaultDataFolder();
			if (!CHelper.CreateControlListDB(dataDir, CHelper.Log))
			{
				throw new InvalidOperationException("The multi-node change log could not be opened in " + dataDir);
			}

			new ControlListDB(dataDir).Run((execute, scalar) =>
				execute("INSERT INTO [MultiNodeLog] ([Module], [Action], [EntryType], [Entry], [TimeStamp]) VALUES (?, ?, ?, ?, ?)",
				        new object[] { (int)module, (int)action, entry.GetType().FullName, Serialize(entry), DateTime.UtcNow }));
		}

		// The entry as XML; a type the serializer cannot write is kept as its text.
		private static string Serialize(object entry)
		{
			try
			{
				using (StringWriter writer = new StringWriter())
				{
					new XmlSerializer(entry.GetType()).Serialize(writer, entry);
					return writer.ToString();
				}
			}
			catch (InvalidOperationException)
			{
				return entry.ToString();
			}
		}
	}
}
