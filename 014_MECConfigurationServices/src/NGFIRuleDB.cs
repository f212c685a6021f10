using System.Data.OleDb;
namespace MEC.ConfigurationServices
{
	using Microsoft.CSharp;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.Text;
	using System.Xml;
	
	
	/// <summary>
	/// All members are static, so DBPath and the cached DatabaseSchema are shared by every caller
	/// in the process, and nothing here locks around them.
	/// </summary>
	public class NGFIRuleDB
	{
		
		#region Public Properties
		
		/// <summary>
		/// Trace category used for every error message this class writes; the static constructor
		/// sets it once.
		/// </summary>
		private static string logCategory;
		
		/// <summary>
		/// Schema cache that LoadSchema fills on first use and returns as-is afterwards; setting it
		/// to null makes the next LoadSchema read tb_system again.
		/// </summary>
		public static SchemaDatabase DatabaseSchema
		{
			get;
			set;
		}

		/// <summary>
		/// File path handed to the OLE DB provider as the data source; GetConnectionString reads it
		/// on each call, so it must be set first.
		/// </summary>
		public static string DBPath
		{
			get;
			set;
		}
		
		#endregion

		#region Constructors

		static NGFIRuleDB()
		{
			logCategory = "ConfigurationServices";
		}
		
		#endregion

		#region Public Methods

		public static void Delete(string bstrRuleid)
		{
			StringBuilder sb = new StringBuilder();
			
			try
			{
				// Builds a rule from the id and discards it; any exception its constructor raises
				// stops the delete before any SQL is built.
				new NGFIRule(bstrRuleid);
				
				string strTableAlias = GetPart(RulePart.TableAlias, bstrRuleid);
				// GetPart throws when the id has no second segment, so a bare alias never reaches
				// the DELETE.
				string strId = GetPart(RulePart.ID, bstrRuleid);

				SchemaDatabase schema = NGFIRuleDB.LoadSchema();
				SchemaTable table = schema.FindTableFromAlias(strTableAlias);
				
				// Only the table name comes from the schema, and the id goes in through the
				// placeholder; OLE DB binds '?' by position, so the name "@id" is not matched
				// against the text.
				sb.AppendFormat("DELETE FROM [{0}] WHERE [id] = ?", table.Name);
				
				// Each call opens its own connection; the using blocks dispose it even when the
				// command throws, so the explicit Close runs only on success.
				using (OleDbConnection conn = NGFIRuleDB.GetConnection())
				{
					using (OleDbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = sb.ToString();
						cmd.Parameters.AddWithValue("@id", strId);
						
						conn.Open();
						cmd.ExecuteNonQuery();
						conn.Close();
					}
				}
			}
			catch (Exception e)
			{
// sb is still empty if the failure came before the statement was built, so this line may show no
// SQL.
Trace.WriteLine("Error: Delete() - " + sb, NGFIRuleDB.logCategory);
Trace.WriteLine("Error: Delete() - " + e, NGFIRuleDB.logCategory);
				throw;
			}
		}

		public static NEnumGRules EnumRules(string bstrUserid, string bstrRuleType)
		{
			NEnumGRules rules = new NEnumGRules();
			
			try
			{
				string strTableAlias = GetPart(RulePart.TableAlias, bstrRuleType);
				
				SchemaDatabase schema = NGFIRuleDB.LoadSchema();
				SchemaTable table = schema.FindTableFromAlias(strTableAlias);
				
				StringBuilder sb = new StringBuilder();
				
				// The select list starts with [id] and adds each non-linked field; two plain
				// fields a and b give "SELECT [id] , [a] , [b] FROM [t] ".
				sb.AppendFormat("SELECT [id] ");
				
				foreach (SchemaField field in table.Fields)
				{
					if (field.Type != SchemaFieldType.LinkedTable)
					{
						sb.AppendFormat(", [{0}] ", field.Name);
					}
				}
				
				sb.AppendFormat("FROM [{0}] ", table.Name);
				
				using (OleDbConnection conn = NGFIRuleDB.GetConnection())
				{
					using (OleDbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = sb.ToString();
						
						conn.Open();
						
						using (OleDbDataReader reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{	
								// The rule id comes from the row, and the other columns go into
								// CachedSettings keyed by field alias, so callers look values up
								// by alias, not by column name.
								NGFIRule rule = new NGFIRule(string.Format("{0}{1}{2}{3}", "Rule://", bstrRuleType, "/", System.Convert.ToString(reader["id"])));
								
								// This loop must use the same LinkedTable filter as the select
								// list, so that every column name read from the reader exists in
								// the result.
								for (int i = 0; i < table.Fields.Count; i++)
								{
									if (table.Fields[i].Type != SchemaFieldType.LinkedTable)
									{
										rule.CachedSettings.Add(table.Fields[i].Alias, reader[table.Fields[i].Name]);
									}
								}
								
								rules.Rules.Add(rule);
							}
						}
						
						conn.Close();
					}
				}
			}
			catch (Exception e)
			{
Trace.WriteLine("Error: EnumRules() - " + e, NGFIRuleDB.logCategory);
			}
			
			return rules;
		}
		
		/// <summary>
		/// Builds an unsaved rule for bstrRuleType with a fresh GUID id and one CachedSettings
		/// entry per schema field: an empty NGFIListIndex for linked tables, the new GUID for the
		/// field aliased "id", and null for the rest. Nothing is written to the database; Write
		/// persists the rule. If any step throws, the error is logged and null is returned.
		/// </summary>
		public static NGFIRule GetNewRule(string bstrRuleType)
		{
			try
			{
				string strId = System.Guid.NewGuid().ToString();
			
				// Guid.ToString() without a format gives the hyphenated form without braces, so
				// braces are added here and the id becomes bstrRuleType + "/{" + guid + "}".
				if (!strId.StartsWith("{"))
				{
					strId = string.Format("{0}{1}{2}", '{', strId, '}');
				}
			
				strId = string.Format("{0}{1}{2}", bstrRuleType, "/", strId);
			
				NGFIRule rule = new NGFIRule(strId);
			
				string strTableAlias = NGFIRuleDB.GetPart(RulePart.TableAlias, strId);
			
				SchemaDatabase schema = NGFIRuleDB.LoadSchema();
				SchemaTable table = schema.FindTableFromAlias(strTableAlias);
			
				foreach (SchemaField field in table.Fields)
				{
					if (field.Type == SchemaFieldType.LinkedTable)
					{
						rule.CachedSettings.Add(field.Alias, new NGFIListIndex());
					}
					else
					{
						if (field.Alias == "id")
						{
							// Stores only the GUID segment, which is what Read and Write match
							// against the [id] column.
							rule.CachedSettings.Add("id", NGFIRuleDB.GetPart(RulePart.ID, strId));
						}
						else
						{
							// Write turns null entries into DBNull, so fields the caller never
							// sets are stored as database nulls.
							rule.CachedSettings.Add(field.Alias, null);
						}
					}
				}
			
				return rule;
			}
			catch (Exception e)
			{
Trace.WriteLine("Error: GetNewRule() - " + e, NGFIRuleDB.logCategory);
			}
			
			return null;
		}
		
		/// <summary>
		/// Loads one rule's plain fields into CachedSettings, keyed by alias. When no row matches,
		/// or when any step throws (the error is logged, not rethrown), the rule comes back with no
		/// settings added by this method.
		/// </summary>
		public static NGFIRule Read(string bstrRuleid)
		{
			NGFIRule rule = new NGFIRule(bstrRuleid);
			
			StringBuilder sb = new StringBuilder("SELECT ");
			
			try
			{
				string strTableAlias = GetPart(RulePart.TableAlias, bstrRuleid);
				string strId = GetPart(RulePart.ID, bstrRuleid);
				
				SchemaDatabase schema = NGFIRuleDB.LoadSchema();
				SchemaTable table = schema.FindTableFromAlias(strTableAlias);
				
				int iFieldCount = 0;
				int iCount = 0;
				
				// If the schema table has no field aliased "id", a VarChar one is appended to it,
				// so the id column is selected and cached like any other field.
				SchemaField id = table.FindFieldFromAlias("id");
				
				if (id == null)
				{
					id = new SchemaField();
					id.Type = SchemaFieldType.VarChar;
					id.Name = "id";
					id.Alias = "id";
					
					table.Fields.Add(id);
				}
				
				// Builds "SELECT [a] , [b] FROM [t] WHERE [id] = ?" from the plain fields; iCount
				// only decides where commas go, while iFieldCount counts every field, linked ones
				// included, and so equals table.Fields.Count in the read loop below.
				foreach (SchemaField field in table.Fields)
				{
					if (field.Type != SchemaFieldType.LinkedTable)
					{
						if (iCount == 0)
						{
							sb.AppendFormat("[{0}] ", field.Name);
						}
						else
						{
							sb.AppendFormat(", [{0}] ", field.Name);
						}
						
						iCount++;
					}
					
					iFieldCount++;
				}
				
				sb.AppendFormat("FROM [{0}] ", table.Name);
				sb.AppendFormat("WHERE [id] = ?");
				
				using (OleDbConnection conn = NGFIRuleDB.GetConnection())
				{
					using (OleDbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = sb.ToString();
						cmd.Parameters.AddWithValue("@id", strId);
						
						conn.Open();
						
						using (OleDbDataReader reader = cmd.ExecuteReader())
						{
							// Only the first matching row is used; if there is none, nothing is
							// added.
							if (reader.Read())
							{
								for (int i = 0; i < iFieldCount; i++)
								{
									if (table.Fields[i].Type != SchemaFieldType.LinkedTable)
									{
										rule.CachedSettings.Add(table.Fields[i].Alias, reader[table.Fields[i].Name]);
									}
								}
							}
						}
						
						conn.Close();
					}
				}
			}
			catch (Exception e)
			{
Trace.WriteLine("Error: Read() - " + e, NGFIRuleDB.logCategory);
Trace.WriteLine("Error: SQL - " + sb, NGFIRuleDB.logCategory);
			}
			
			return rule;
		}

		/// <summary>
		/// Saves a rule: a SELECT on [id] decides between updating the existing row and inserting a
		/// new one, and bFailExists turns an existing row into an error instead. Linked-table rows
		/// are written by separate statements on the same open connection before the main-table
		/// statement, with no transaction around them, so statements that already ran stay applied
		/// if a later one fails. Every error is logged and rethrown.
		/// </summary>
		public static void Write(NGFIRule lpRule, bool bFailExists)
		{
			try
			{
				string strRuleId = lpRule.RuleID;
				
				string strTableAlias = GetPart(RulePart.TableAlias, strRuleId);
				string strId = GetPart(RulePart.ID, strRuleId);
				
				SchemaDatabase schema = NGFIRuleDB.LoadSchema();
				SchemaTable table = schema.FindTableFromAlias(strTableAlias);
				
				SchemaField id = table.FindFieldFromAlias("id");
				
				if (id == null)
				{
					id = new SchemaField();
					id.Type = SchemaFieldType.VarChar;
					id.Name = "id";
					id.Alias = "id";
					table.Fields.Add(id);
					
					// The id is added to the settings only when the schema had to be patched;
					// otherwise CachedSettings is used as the caller filled it.
					lpRule.CachedSettings.Add("id", strId);
				}
				
				using (OleDbConnection conn = NGFIRuleDB.GetConnection())
				{
					conn.Open();
					
					bool bExists = false;
					
					using (OleDbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = string.Format("SELECT [id] FROM [{0}] WHERE id = ?", table.Name);
						cmd.Parameters.AddWithValue("@id", strId);
						
						object s = cmd.ExecuteScalar();
						
						// ExecuteScalar returns null when no row matches, and DBNull is treated as
						// absent too.
						if (s != null && s != DBNull.Value)
						{
							bExists = true;
						}
					}
					
					// With bFailExists set, an existing row stops the write before anything is
					// changed.
					if (bExists)
					{
						if (bFailExists)
						{
							throw new Exception("Rule already exists!");
						}
						
						StringBuilder sb = new StringBuilder();
						
						try
						{
							// The update uses only the aliases present in CachedSettings, so a
							// rule holding a subset of fields updates just those columns; "id" and
							// "RECORDID" are never written.
							List<SchemaField> fields = new List<SchemaField>();
							
							foreach (string key in lpRule.CachedSettings.Keys)
							{
								if (key != "id" && key != "RECORDID")
								{
									fields.Add(table.FindFieldFromAlias(key));
								}
							}
							
							// Becomes true once any chosen field is a plain column; if every key
							// names a linked table, only the child statements run and the main
							// UPDATE is skipped.
							bool bUpdateMainTable = false;
							
							foreach (SchemaField field in fields)
							{
								if (field.Type != SchemaFieldType.LinkedTable)
								{
									bUpdateMainTable = true;
									break;
								}
							}
							
							if (fields.Count > 0)
							{
								sb.AppendFormat("UPDATE [{0}] SET ", table.Name);
							
								int i = 0;
							
								foreach (SchemaField field in fields)
								{
									if (field.Type == SchemaFieldType.LinkedTable)
									{
										SchemaTable linkTable = table.FindLinkedTableFromAlias(field.Alias);
										// LoadSchema gives a linked table the same alias as its
										// field, so this fetches the list stored under that
										// field's alias, as GetNewRule sets it up.
										NGFIListIndex listIndex = (NGFIListIndex)lpRule.CachedSettings[linkTable.Alias];
									
										foreach (NGFIListItemRecord listRecord in listIndex.ValueList.Records)
										{
											// A record Id of -1 marks a new child row, which is
											// inserted; any other Id is an existing child row,
											// updated in place.
											if (listRecord.Id != -1)
											{
												StringBuilder sbLink = new StringBuilder();
												sbLink.AppendFormat("UPDATE [{0}] SET ", linkTable.Name);
												
												int iLinkCount = 0;
											
												foreach (NGFIListItemValue listValue in listRecord.ItemValues)
												{
													SchemaField linkField = linkTable.FindFieldFromAlias(listValue.FieldAlias);
													
													if (iLinkCount == 0)
													{
														// A record with two values and Id 7 gives "UPDATE
														// [child] SET [x] = ? , [y] = ? WHERE [id] = 7; ";
														// the Id is formatted into the text rather than
														// bound.
														sbLink.AppendFormat("[{0}] = ? ", linkField.Name);
													}
													else
													{
														sbLink.AppendFormat(", [{0}] = ? ", linkField.Name);
													}
												
													iLinkCount++;
												}
												
												sbLink.AppendFormat("WHERE [id] = {0}; ", listRecord.Id);
												
												using (OleDbCommand cmdLink = conn.CreateCommand())
												{
													cmdLink.CommandText = sbLink.ToString();
												
													// Parameters are added in the same ItemValues order
													// as the SET list, which positional binding
													// requires.
													foreach (NGFIListItemValue listValue in listRecord.ItemValues)
													{
														SchemaField linkField = linkTable.FindFieldFromAlias(listValue.FieldAlias);
													
														OleDbParameter opLink = cmdLink.CreateParameter();
													
														opLink.ParameterName = string.Format("@{0}", listValue.FieldAlias);
														opLink.Value = listValue.Value;
													
														// Maps the schema type to an OLE DB type; DataTable
														// and LinkedTable leave the type unset, so it is
														// inferred from the value.
														switch (linkField.Type)
														{
															case SchemaFieldType.Long:
															{
																opLink.OleDbType = System.Data.OleDb.OleDbType.BigInt;
																break;
															}
															
															case SchemaFieldType.DateTime:
															{
																opLink.OleDbType = System.Data.OleDb.OleDbType.Date;
																break;
															}
															
															case SchemaFieldType.VarChar:
															{
																opLink.OleDbType = System.Data.OleDb.OleDbType.VarChar;
																break;
															}
															
															case SchemaFieldType.Bit:
															{
																opLink.OleDbType = System.Data.OleDb.OleDbType.Boolean;
																break;
															}
															
															case SchemaFieldType.DataTable:
															case SchemaFieldType.LinkedTable:
															{
																break;						
															}
														}
													
														cmdLink.Parameters.Add(opLink);
													}
												
													cmdLink.ExecuteNonQuery();
												}
											}
											else
											{
												StringBuilder sbLink = new StringBuilder();
												
												// A new child row with two values gives "INSERT INTO
												// [child] ([parent_id] , [x] , [y] ) VALUES (? , ? ,
												// ? ) ": one placeholder for parent_id, plus one per
												// value.
												sbLink.AppendFormat("INSERT INTO [{0}] ([parent_id] ", linkTable.Name);
												
												int iLinkFields = 0;
											
												foreach (NGFIListItemValue listValue in listRecord.ItemValues)
												{
													SchemaField linkField = linkTable.FindFieldFromAlias(listValue.FieldAlias);
													
													sbLink.AppendFormat(", [{0}]  ", linkField.Name);
												
													iLinkFields++;
												}
												
												sbLink.AppendFormat(") VALUES (? ");
												
												for (int x = 0; x < iLinkFields; x++)
												{
													sbLink.AppendFormat(", ? ");
												}
												
												sbLink.Append(") ");
												
												using (OleDbCommand cmdLink = conn.CreateCommand())
												{
													cmdLink.CommandText = sbLink.ToString();
													// parent_id is bound first to match its leading
													// column, and it holds the GUID segment of the rule
													// id.
													cmdLink.Parameters.AddWithValue("@parent_id", strId);
												
													foreach (NGFIListItemValue listValue in listRecord.ItemValues)
													{
														SchemaField linkField = linkTable.FindFieldFromAlias(listValue.FieldAlias);
													
														OleDbParameter opLink = cmdLink.CreateParameter();
													
														opLink.ParameterName = string.Format("@{0}", listValue.FieldAlias);
														opLink.Value = listValue.Value;
													
														switch (linkField.Type)
														{
															case SchemaFieldType.Long:
															{
																opLink.OleDbType = System.Data.OleDb.OleDbType.BigInt;
																break;
															}
															
															case SchemaFieldType.DateTime:
															{
																opLink.OleDbType = System.Data.OleDb.OleDbType.Date;
																break;
															}
															
															case SchemaFieldType.VarChar:
															{
																opLink.OleDbType = System.Data.OleDb.OleDbType.VarChar;
																break;
															}
															
															case SchemaFieldType.Bit:
															{
																opLink.OleDbType = System.Data.OleDb.OleDbType.Boolean;
																break;
															}
															
															case SchemaFieldType.DataTable:
															case SchemaFieldType.LinkedTable:
															{
																break;						
															}
														}
													
														cmdLink.Parameters.Add(opLink);
													}
												
													cmdLink.ExecuteNonQuery();
												}
											}
										}
									
										// Rows the list marks as deleted are removed by their own
										// Id after this linked table's inserts and updates have
										// run.
										foreach (NGFIListItemRecord listRecord in listIndex.ValueList.DeletedRecords)
										{
											string strDeleteSQL = string.Format("DELETE FROM [{0}] WHERE [id] = ?", linkTable.Name);
											
											using (OleDbCommand cmdLink = conn.CreateCommand())
											{
												cmdLink.CommandText = strDeleteSQL;
												
												OleDbParameter opLink = cmdLink.CreateParameter();
												
												opLink.ParameterName = "@id";
												opLink.Value = listRecord.Id;
												opLink.OleDbType = OleDbType.BigInt;
												
												cmdLink.Parameters.Add(opLink);
											
												cmdLink.ExecuteNonQuery();
											}
										}
									}
									else
									{
										// Plain fields go into the main UPDATE, and i decides
										// where the commas go.
										if (i == 0)
										{
											sb.AppendFormat("[{0}] = ? ", field.Name);
										}
										else
										{
											sb.AppendFormat(", [{0}] = ? ", field.Name);
										}
										i++;
									}
								}
								
								// Appended even when no plain field was added; the text is then
								// unused, because bUpdateMainTable is false.
								sb.AppendFormat("WHERE [id] = ?");
								
								if (bUpdateMainTable)
								{
									using (OleDbCommand cmd = conn.CreateCommand())
									{
										cmd.CommandText = sb.ToString();
											
										// Uses the same filter and order as the SET clause and
										// binds the id last, for the WHERE placeholder.
										foreach (SchemaField field in fields)
										{
											if (field.Type != SchemaFieldType.LinkedTable)
											{
												OleDbParameter opLink = cmd.CreateParameter();
											
												opLink.ParameterName = string.Format("@{0}", field.Alias);
												opLink.Value = lpRule.CachedSettings[field.Alias];
												
												// A null setting becomes DBNull, so the column is
												// set to a database null.
												if (opLink.Value == null)
												{
													opLink.Value = DBNull.Value;
												}
											
												// Same schema-to-OLE DB type mapping as for the
												// child rows.
												switch (field.Type)
												{
													case SchemaFieldType.Long:
													{
														opLink.OleDbType = System.Data.OleDb.OleDbType.BigInt;
														break;
													}
												
													case SchemaFieldType.DateTime:
													{
														opLink.OleDbType = System.Data.OleDb.OleDbType.Date;
														break;
													}
												
													case SchemaFieldType.VarChar:
													{
														opLink.OleDbType = System.Data.OleDb.OleDbType.VarChar;
														break;
													}
												
													case SchemaFieldType.Bit:
													{
														opLink.OleDbType = System.Data.OleDb.OleDbType.Boolean;
														break;
													}
												
													case SchemaFieldType.DataTable:
													case SchemaFieldType.LinkedTable:
													{
														break;						
													}
												}
											
												cmd.Parameters.Add(opLink);
											}
										}
										
										cmd.Parameters.AddWithValue("@id", strId);
									
										cmd.ExecuteNonQuery();
									}
								}
							}
						}
						catch (Exception e)
						{
Trace.WriteLine("Error: Write() - " + sb, NGFIRuleDB.logCategory);
							throw e;
						}
					}
					else
					{
						// No row with this id exists, so the rule is inserted whole.
						StringBuilder sb = new StringBuilder();
						
						try
						{
							// The insert covers every plain schema field, not just the cached
							// ones; for fields a and b it is "INSERT INTO [t] ([a] , [b] ) VALUES
							// (? , ? ) ".
							sb.AppendFormat("INSERT INTO [{0}] (", table.Name);
							
							int i = 0;
							
							foreach (SchemaField field in table.Fields)
							{
								if (field.Type != SchemaFieldType.LinkedTable)
								{
									if (i == 0)
									{
										sb.AppendFormat("[{0}] ", field.Name);
									}
									else
									{
										sb.AppendFormat(", [{0}] ", field.Name);
									}
									i++;
								}
							}
							
							i = 0;
							
							sb.AppendFormat(") VALUES (");
							
							foreach (SchemaField field in table.Fields)
							{
								if (field.Type != SchemaFieldType.LinkedTable)
								{
									if (i == 0)
									{
										sb.Append("? ");
									}
									else
									{
										sb.Append(", ? ");
									}
									i++;
								}
							}
							
							sb.Append(") ");
							
							using (OleDbCommand cmd = conn.CreateCommand())
							{
								cmd.CommandText = sb.ToString();
								
								// Parameters come from the same filtered walk over table.Fields,
								// so their count and order match the placeholders.
								foreach (SchemaField field in table.Fields)
								{
									// Child rows are inserted while the fields are walked, so they
									// reach the database before the parent row's INSERT runs.
									if (field.Type == SchemaFieldType.LinkedTable)
									{
										SchemaTable linkTable = table.FindLinkedTableFromAlias(field.Alias);
										NGFIListIndex listIndex = (NGFIListIndex)lpRule.CachedSettings[linkTable.Alias];
									
										// For a new rule every record is inserted, whatever its
										// Id.
										foreach (NGFIListItemRecord listRecord in listIndex.ValueList.Records)
										{
											StringBuilder sbLink = new StringBuilder();
										
											sbLink.AppendFormat("INSERT INTO [{0}] ([parent_id] ", linkTable.Name);
										
											int iLinkFields = 0;
										
											foreach (NGFIListItemValue listValue in listRecord.ItemValues)
											{
												SchemaField linkField = linkTable.FindFieldFromAlias(listValue.FieldAlias);
											
												sbLink.AppendFormat(", [{0}]  ", linkField.Name);
											
												iLinkFields++;
											}
										
											sbLink.AppendFormat(") VALUES (? ");
										
											for (int x = 0; x < iLinkFields; x++)
											{
												sbLink.AppendFormat(", ? ");
											}
										
											sbLink.Append(") ");
										
											using (OleDbCommand cmdLink = conn.CreateCommand())
											{
												cmdLink.CommandText = sbLink.ToString();
												cmdLink.Parameters.AddWithValue("@parent_id", strId);
											
												foreach (NGFIListItemValue listValue in listRecord.ItemValues)
												{
													SchemaField linkField = linkTable.FindFieldFromAlias(listValue.FieldAlias);
												
													OleDbParameter opLink = cmdLink.CreateParameter();
												
													opLink.ParameterName = string.Format("@{0}", listValue.FieldAlias);
													opLink.Value = listValue.Value;
												
													switch (linkField.Type)
													{
														case SchemaFieldType.Long:
														{
															opLink.OleDbType = System.Data.OleDb.OleDbType.BigInt;
															break;
														}
													
														case SchemaFieldType.DateTime:
														{
															opLink.OleDbType = System.Data.OleDb.OleDbType.Date;
															break;
														}
													
														case SchemaFieldType.VarChar:
														{
															opLink.OleDbType = System.Data.OleDb.OleDbType.VarChar;
															break;
														}
													
														case SchemaFieldType.Bit:
														{
															opLink.OleDbType = System.Data.OleDb.OleDbType.Boolean;
															break;
														}
													
														case SchemaFieldType.DataTable:
														case SchemaFieldType.LinkedTable:
														{
															break;						
														}
													}
												
													cmdLink.Parameters.Add(opLink);
												}
											
												cmdLink.ExecuteNonQuery();
											}
										}
									}
									else
									{
										OleDbParameter op = cmd.CreateParameter();
									
										op.ParameterName = string.Format("@{0}", field.Alias);
										// Each plain field is read by alias; GetNewRule creates an
										// entry for every alias.
										op.Value = lpRule.CachedSettings[field.Alias];
										
										if (op.Value == null)
										{
											op.Value = DBNull.Value;
										}
									
										switch (field.Type)
										{
											case SchemaFieldType.Long:
											{
												op.OleDbType = System.Data.OleDb.OleDbType.BigInt;
												break;
											}
										
											case SchemaFieldType.DateTime:
											{
												op.OleDbType = System.Data.OleDb.OleDbType.Date;
												break;
											}
										
											case SchemaFieldType.VarChar:
											{
												op.OleDbType = System.Data.OleDb.OleDbType.VarChar;
												break;
											}
										
											case SchemaFieldType.Bit:
											{
												op.OleDbType = System.Data.OleDb.OleDbType.Boolean;
												break;
											}
										
											case SchemaFieldType.DataTable:
											case SchemaFieldType.LinkedTable:
											{
												break;						
											}
										}
									
										cmd.Parameters.Add(op);
									}
								}
								
								cmd.ExecuteNonQuery();
							}
						}
						catch (Exception e)
						{
Trace.WriteLine(string.Format("Error: Write() - {0} - {1}", sb, e.ToString()), NGFIRuleDB.logCategory);
							throw e;
						}
					}
				
					conn.Close();
				}
			}
			catch (Exception e)
			{
Trace.WriteLine("Error: Write() - " + e, NGFIRuleDB.logCategory);
				throw;
			}
		}

		/// <summary>
		/// Lists the user ids in tb_ruleusers linked to one rule, matching the alias and id
		/// segments separately. An empty alias skips the query. An id without a second segment
		/// makes GetPart throw; the error is logged and an empty list is returned.
		/// </summary>
		public static NEnumGUsers GetUsersFromRuleId(string ruleId)
		{
			NEnumGUsers users = new NEnumGUsers();
			
			try
			{
				string strRuleType = GetPart(RulePart.TableAlias, ruleId);
				string strRuleInstance = GetPart(RulePart.ID, ruleId);
				
				List<string> userIds = new List<string>();
				
				if (!string.IsNullOrEmpty(strRuleType))
				{
					using (OleDbConnection conn = NGFIRuleDB.GetConnection())
					{
						string strSQL = "SELECT [userid] from [tb_ruleusers] WHERE [ruletype] = ? AND ruleid = ?";
				
						conn.Open();
					
						using (OleDbCommand cmd = new OleDbCommand(strSQL, conn))
						{
							cmd.Parameters.AddWithValue("@ruletype", strRuleType);
							cmd.Parameters.AddWithValue("@ruleid", strRuleInstance);
							
							using (OleDbDataReader reader = cmd.ExecuteReader())
							{
								while (reader.Read())
								{
									string strUserId = System.Convert.ToString(reader["userid"]);
									users.UserIds.Add(strUserId);
								}
							}
						}
					
						conn.Close();
					}
				}
			}
			catch (Exception e)
			{
Trace.WriteLine("Error: GetUsersFromRuleId() - " + e, NGFIRuleDB.logCategory);
			}
			
			return users;
		}

		/// <summary>
		/// Links a user to a rule by inserting one tb_ruleusers row, with no check for an existing
		/// link first. Errors are logged and swallowed, so the caller is not told when the insert
		/// fails.
		/// </summary>
		public static void AddUsers(string ruleId, string userId)
		{
			try
			{
				NEnumGUsers users = new NEnumGUsers();
				string strRuleType = GetPart(RulePart.TableAlias, ruleId);
				string strRuleInstance = GetPart(RulePart.ID, ruleId);
				
				if (!string.IsNullOrEmpty(strRuleType))
				{
					using (OleDbConnection conn = NGFIRuleDB.GetConnection())
					{
						string strSQL = "INSERT INTO [tb_ruleusers] ([userid], [ruletype], [ruleid]) VALUES (?, ?, ?);";
					
						conn.Open();
					
						using (OleDbCommand cmd = new OleDbCommand(strSQL, conn))
						{
							cmd.Parameters.AddWithValue("@userid", userId);
							cmd.Parameters.AddWithValue("@ruletype", strRuleType);
							cmd.Parameters.AddWithValue("@ruleid", strRuleInstance);
							cmd.ExecuteNonQuery();
						}
					
						conn.Close();
					}
				}
			}
			catch (Exception e)
			{
Trace.WriteLine("Error: AddUsers() - " + e, NGFIRuleDB.logCategory);
			}
		}

		/// <summary>
		/// Deletes the tb_ruleusers rows matching all three of user, rule type and rule id; when
		/// none match, nothing is removed and no error is raised. Errors are logged and swallowed.
		/// </summary>
		public static void DeleteUser(string ruleId, string userId)
		{
			try
			{
				NEnumGUsers users = new NEnumGUsers();
				
				string strRuleType = GetPart(RulePart.TableAlias, ruleId);
				string strRuleInstance = GetPart(RulePart.ID, ruleId);
				
				if (!string.IsNullOrEmpty(strRuleType))
				{
					using (OleDbConnection conn = NGFIRuleDB.GetConnection())
					{
						string strSQL = "DELETE FROM [tb_ruleusers] WHERE [userid] = ? AND [ruletype] = ? AND [ruleid] = ?;";
					
						conn.Open();
					
						using (OleDbCommand cmd = new OleDbCommand(strSQL, conn))
						{
							cmd.Parameters.AddWithValue("@userid", userId);
							cmd.Parameters.AddWithValue("@ruletype", strRuleType);
							cmd.Parameters.AddWithValue("@ruleid", strRuleInstance);
							cmd.ExecuteNonQuery();
						}
					
						conn.Close();
					}
				}
			}
			catch (Exception e)
			{
Trace.WriteLine("Error: DeleteUser() - " + e, NGFIRuleDB.logCategory);
			}
		}
		
		/// <summary>
		/// Loads the child rows of one linked table for a rule into a new NGFIListIndex;
		/// bstrValueID is the linked field's alias. The result is an NGFIListIndex typed as object,
		/// and on error it holds the rows loaded before the failure.
		/// </summary>
		public static object GetValueEx(string bstrValueID, string ruleId)
		{
			NGFIListIndex listSetting = new NGFIListIndex();
			
			try
			{
				string strComponentAlias = GetPart(RulePart.TableAlias, ruleId);
				string strInstanceName = GetPart(RulePart.ID, ruleId);

				SchemaDatabase schema = NGFIRuleDB.LoadSchema();
				SchemaTable component = schema.FindTableFromAlias(strComponentAlias);
				SchemaTable tableSetting = component.FindLinkedTableFromAlias(bstrValueID);

				StringBuilder sb = new StringBuilder();

				sb.Append("SELECT [id], ");

				int iCount = 0;

				// tableSetting.Fields starts with the parent_id field that LoadSchema puts there,
				// so sub-fields a and b give "SELECT [id], [parent_id] , [a] , [b] FROM [child]
				// WHERE [parent_id] = ? ", with iCount 3.
				foreach (SchemaField icFieldSetting in tableSetting.Fields)
				{
					if (iCount == 0)
					{
						sb.AppendFormat("[{0}] ", icFieldSetting.Name);
					}
					else
					{
						sb.AppendFormat(", [{0}] ", icFieldSetting.Name);
					}

					iCount++;
				}

				sb.AppendFormat("FROM [{0}] ", tableSetting.Name);
				sb.Append("WHERE [parent_id] = ? ");
				
				using (OleDbConnection conn = NGFIRuleDB.GetConnection())
				{
					using (OleDbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = sb.ToString();
						cmd.Parameters.AddWithValue("@parent_id", strInstanceName);
						
						conn.Open();
						
						using (OleDbDataReader reader = cmd.ExecuteReader())
						{
							int iItem = 0;
							
							while (reader.Read())
							{
								// Column 0 is the child row id; Convert.ToInt32 throws on a
								// non-numeric value, which ends the read.
								int id = System.Convert.ToInt32(reader[0]);

								// Reader columns 1 to iCount match Fields[0] to Fields[iCount-1].
								// The first one, parent_id, starts a new item through AddValue,
								// which carries the row id, and the rest fill that item through
								// SetValue at iItem, the zero-based count of rows read before this
								// one.
								for (int i = 1; i < (iCount + 1); i++)
								{
									if (i == 1)
									{
										listSetting.AddValue(tableSetting.Fields[i - 1].Alias, id, reader[i]);
									}
									else
									{
										listSetting.SetValue(tableSetting.Fields[i - 1].Alias, iItem, reader[i]);
									}
								}

								iItem++;
							}
						}
						
						conn.Close();
					}
				}
			}
			catch (Exception e)
			{
Trace.WriteLine("Error: GetValueEx() - " + e, NGFIRuleDB.logCategory);
			}

			return listSetting;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Rebuilt on each call, so a change to DBPath takes effect with the next connection.
		/// </summary>
		private static string GetConnectionString()
		{
			OleDbConnectionStringBuilder csb = new OleDbConnectionStringBuilder();
			
			csb.Provider = "Microsoft.Jet.OLEDB.4.0";
			csb.DataSource = NGFIRuleDB.DBPath;
			
			return csb.ConnectionString;
		}
		
		/// <summary>
		/// Returns a new connection that is not yet open; the caller opens and disposes it.
		/// </summary>
		private static OleDbConnection GetConnection()
		{
			return new OleDbConnection(NGFIRuleDB.GetConnectionString());
		}
		
		/// <summary>
		/// Returns the cached schema, or else parses the XML in the [schema] column of tb_system.
		/// The XML holds a top-level schema element containing ruletype elements (attribute type
		/// gives the alias, name gives the table name), and each ruletype holds field elements with
		/// type, name and an integer vttype cast to SchemaFieldType. If tb_system has no row, null
		/// is cached and returned, so the next call queries again.
		/// </summary>
		private static SchemaDatabase LoadSchema()
		{
			if (NGFIRuleDB.DatabaseSchema != null)
			{
				return NGFIRuleDB.DatabaseSchema;
			}
			
			SchemaDatabase database = null;
			
			using (OleDbConnection conn = NGFIRuleDB.GetConnection())
			{
				string sql = "SELECT [schema] FROM [tb_system]";
					
				using (OleDbCommand cmd = new OleDbCommand(sql, conn))
				{
					conn.Open();
				
					// SingleRow asks for just the first row of tb_system, and only that row is
					// read.
					using (OleDbDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow))
					{
						if (reader.Read())
						{
							string schema = System.Convert.ToString(reader["schema"]);
				
							XmlDocument doc = new XmlDocument();
							doc.LoadXml(schema);
						
							// GetNode searches only the document's top-level nodes, ignoring case.
							XmlNode rootNode = NGFIRuleDB.GetNode(doc.ChildNodes, "schema");
						
							database = new SchemaDatabase();
							
							foreach (XmlNode nodeChild in rootNode.ChildNodes)
							{
								if (nodeChild.Name.ToLowerInvariant() == "ruletype")
								{
									SchemaTable table = new SchemaTable();
							
									// GetNamedItem returns null for a missing attribute, so every
									// ruletype and field element must have type and name (and
									// fields also vttype), or reading .Value throws.
									table.Alias = nodeChild.Attributes.GetNamedItem("type").Value;
									table.Name = nodeChild.Attributes.GetNamedItem("name").Value;
							
									foreach (XmlNode nodeField in nodeChild.ChildNodes)
									{
										if (nodeField.Name.ToLowerInvariant() == "field")
										{
											SchemaField field = new SchemaField();
									
											field.Alias = nodeField.Attributes.GetNamedItem("type").Value;
											field.Name = nodeField.Attributes.GetNamedItem("name").Value;
											// int.Parse throws on a non-integer vttype; the cast
											// accepts any integer, even one with no named
											// SchemaFieldType member.
											field.Type = (SchemaFieldType)int.Parse(nodeField.Attributes.GetNamedItem("vttype").Value);
									
											table.Fields.Add(field);
									
											// A LinkedTable field stays in the parent's field
											// list, which is how Write and GetNewRule find it, and
											// it also describes a child table with the same alias
											// and name.
											if (field.Type == SchemaFieldType.LinkedTable)
											{
												SchemaTable subTable = new SchemaTable();
											
												subTable.Alias = field.Alias;
												subTable.Name = field.Name;
											
												// parent_id is added first, so it is Fields[0] of
												// every child table, a position GetValueEx relies
												// on.
												SchemaField parentField = new SchemaField();
											
												parentField.Alias = parentField.Name = "parent_id";
												parentField.Type = SchemaFieldType.VarChar;
											
												subTable.Fields.Add(parentField);
											
												// Every child node of a LinkedTable field is read as
												// a sub-field, without checking the element name.
												foreach (XmlNode nodeSubField in nodeField.ChildNodes)
												{
													SchemaField subField = new SchemaField();
											
													subField.Alias = nodeSubField.Attributes.GetNamedItem("type").Value;
													subField.Name = nodeSubField.Attributes.GetNamedItem("name").Value;
													subField.Type = (SchemaFieldType)int.Parse(nodeSubField.Attributes.GetNamedItem("vttype").Value);
											
													subTable.Fields.Add(subField);
												}

												table.LinkedTables.Add(subTable);
											}
										}
									}

									database.Tables.Add(table);
								}
							}
						}
					}
				
					conn.Close();
				}
			}
			
			NGFIRuleDB.DatabaseSchema = database;
			
			return database;
		}
		
		/// <summary>
		/// Returns the first node in the list whose name matches tagName regardless of case, or
		/// null; it does not look below the given level.
		/// </summary>
		private static XmlNode GetNode(XmlNodeList childNodes, string tagName)
		{
			foreach (XmlNode node in childNodes)
			{
				if (node.Name.ToLower() == tagName.ToLower())
				{
					return node;
				}
			}
			
			return null;
		}

		private static string GetPart(RulePart part, string ruleId)
		{
			string strFinal = ruleId.Replace("Rule://", "");
			
			string[] sParts = strFinal.Split(new char[] {'/'});
			
			switch (part)
			{
				case RulePart.TableAlias:
				{
					return sParts[0];
				}
				
				case RulePart.ID:
				{
					if (sParts.Length > 1)
					{
						return sParts[1];
					}
					throw new Exception(string.Format("ID is not provided or RuleId is not well formatted. - {0}", ruleId));
				}
			}

			// Reached only for a RulePart value other than the two handled above.
			return "";
		}

		#endregion

		#region Custom SQL Methods
			
		/// <summary>
		/// Runs the given SQL text unchanged, with no parameters, and copies each row into a
		/// ResultRow keyed by lowercased column name, so a column "UserId" is stored as "userid".
		/// Errors are logged and swallowed, so a failing query returns the rows gathered before the
		/// failure, often none.
		/// </summary>
		public static ResultTable ExecuteCustomReaderSQL(string sql)
		{
			ResultTable table = new ResultTable();
			
			try
			{
				using (OleDbConnection conn = NGFIRuleDB.GetConnection())
				{
					using (OleDbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = sql;
						
						conn.Open();
						
						using (OleDbDataReader reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								ResultRow row = new ResultRow();
								
								for(int i = 0; i < reader.FieldCount; i++)
								{
									row.Columns.Add(reader.GetName(i).ToLower(), reader[i]);
								}
								
								table.Rows.Add(row);
							}
						}
						
						conn.Close();
					}
				}
			}
			catch (Exception e)
			{
Trace.WriteLine("Error: ExecuteCustomReaderSQL() - " + e, NGFIRuleDB.logCategory);
			}
			
			return table;
		}
		
		/// <summary>
		/// Returns the first column of the first row: null when no row comes back or an error is
		/// logged, and DBNull for a database null.
		/// </summary>
		public static object ExecuteCustomScalarSQL(string sql)
		{
			object obj = null;
			
			try
			{						
				using (OleDbConnection conn = NGFIRuleDB.GetConnection())
				{
					using (OleDbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = sql;
						
						conn.Open();
						
						obj = cmd.ExecuteScalar();
						
						conn.Close();
					}
				}
			}
			catch (Exception e)
			{
Trace.WriteLine("Error: ExecuteCustomScalarSQL() - " + e, NGFIRuleDB.logCategory);
			}
			
			return obj;
		}
		
		/// <summary>
		/// Returns the affected-row count from ExecuteNonQuery, or 0 after a logged error, the same
		/// value as a statement that changed nothing.
		/// </summary>
		public static int ExecuteCustomNonQuerySQL(string sql)
		{
			int iRetVal = 0;
			
			try
			{
				using (OleDbConnection conn = NGFIRuleDB.GetConnection())
				{
					using (OleDbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = sql;
						
						conn.Open();
						
						iRetVal = cmd.ExecuteNonQuery();
						
						conn.Close();
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error: ExecuteCustomNonQuerySQL() - " + e, NGFIRuleDB.logCategory);
			}
			
			return iRetVal;
		}
		
		#endregion
	}
}
