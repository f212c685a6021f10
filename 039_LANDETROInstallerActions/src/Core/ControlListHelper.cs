/*
 * Bulk-loads control-list entries into an IManagedDbHandler from comma-separated text or from a
 * database reader. Each overload builds entities through a caller-supplied factory, passes them to
 * handler.Add in batches of 1000, then flushes the remainder. For 2500 rows, Add receives 1000,
 * then 1000, then 500, and the method returns 2500. The same list is cleared after each Add, so
 * the handler must finish with it during the call.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Collections.Generic;
using MailEssentials.ControlLists;

namespace LANDETRO.Installer.Actions.Core
{
	public static class ControlListHelper
	{
		public static int InsertIntoControlList<T>(TextReader reader,
		                                           IManagedDbHandler<T> handler,
		                                           Func<string, int, T> entityFactory)
		{
			string readLine = null;
			int inserted = 0;
			var entities = new List<T>();
			while ((readLine = reader.ReadLine()) != null)
			{
				int index = readLine.LastIndexOf(',');
				if (index < 0)
					continue;
				string email = readLine.Substring(0, index).Trim('\"');
				int type = int.Parse(readLine.Substring(index + 1));
				entities.Add(entityFactory(email, type));
				inserted++;
				if (inserted % 1000 == 0)
				{
					handler.Add(entities);
					entities.Clear();
				}
			}

			if (entities.Count > 0)
			{
				handler.Add(entities);
				entities.Clear();
			}

			return inserted;
		}

		public static int InsertIntoControlList<T>(DbDataReader reader, 
		                                           IManagedDbHandler<T> handler,
		                                           Func<string, int, string, T> entityFactory)
		{
			int inserted = 0;
			List<T> entries = new List<T>();
			while (reader.Read())
			{
				string email = (string)reader["entry"];
				int type = (int)reader["type"];
				// Stays empty when the reader has no description column or its value is not a
				// string.
				string description = "";
				
				try
				{
					description = (string)reader["description"];
				}
				catch
				{
					//some products don't have descriptions, use default
				}

				entries.Add(entityFactory(email, type, description));
				inserted++;

				if (inserted % 1000 == 0)
				{
					handler.Add(entries);
					entries.Clear();
				}
			}

			if (entries.Count > 0)
			{
				handler.Add(entries);
				entries.Clear();
			}

			return inserted;
		}


		public static int InsertIntoControlList<T>(DbDataReader reader,
		                                           IManagedDbHandler<T> handler,
		                                           Func<DbDataReader, T> entityFactory)
		{
			int inserted = 0;
			List<T> entries = new List<T>();
			while (reader.Read())
			{
				entries.Add(entityFactory(reader));
				inserted++;
				if (inserted % 1000 == 0)
				{
					handler.Add(entries);
					entries.Clear();
				}
			}

			if (entries.Count > 0)
			{
				handler.Add(entries);
				entries.Clear();
			}

			return inserted;
		}
	}
}
