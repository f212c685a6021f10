/*
 * Merges one Access (Jet) reporting database into another. Both paths must end in .mdb, exist,
 * stay under a combined size limit and pass a column-schema check before any copying starts. Every
 * processed-email row in the source whose uniqueguid the destination lacks is then copied,
 * together with its linked users, spam and malware rows. Users and block reasons are matched by
 * value in the destination and inserted when missing, so destination ids replace source ids.
 * StartMerge runs RunChecks, which ends in ValidSchema, and calls Merge only when they return
 * true; each email is written in its own transaction.
 */
using System;
using System.Data;
using System.Data.OleDb;
using MailEssentials.Reporting;

namespace ReportsMigration
{
	/// <summary>
	/// This class is responsible for merging all data from 2 ms access databases.
	/// </summary>
	class CAccessMerge : IDbMerge
	{
		/// <summary>
		/// Jet OLE DB prefix; every connection string here is this prefix followed directly by a
		/// database path.
		/// </summary>
		private const string	dbProvider = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=";
		private string			srcDbPath;
		private string			dstDbPath;
		/// <summary>
		/// Shared helper used both for measuring file sizes and for validating the column schema of
		/// each database.
		/// </summary>
		private JetSchemaChecker schemaChecker = new JetSchemaChecker();

		/// <summary>
		/// Paths are only stored here; nothing about them is checked until StartMerge runs
		/// RunChecks.
		/// </summary>
		public CAccessMerge( string srcPath, string dstPath )
		{
			srcDbPath	=	srcPath;
			dstDbPath	=	dstPath;
		}

		#region IDbMerge Members
		/// <summary>
		/// Starts the merge process.
		/// </summary>
		public void StartMerge( )
		{
			// Merge is never reached unless every check passes; a failed check has already printed
			// its own message.
			if( RunChecks() )
			{
				Console.WriteLine("Basic validation checks succeeded.\n\nStarting merging process...\n" );
				this.Merge();
			}
		}
		/// <summary>
		/// Runs the required checks.
		/// </summary>
		/// <returns>returns true if all checks succeed otherwise false</returns>
		private bool RunChecks()
		{
			// EndsWith is case-sensitive here, so a path ending in ".MDB" is rejected just like
			// any other extension.
			if( !dstDbPath.EndsWith(".mdb") )
			{			
				Console.Write( "The destination database [{0}] is not valid because it must be a Microsoft Accees Database (*.mdb)...\n\nStopping migration!\n\nPress any key to exit.\n\n", dstDbPath);
				return false;
			}
			
			// Extension checks come before the existence checks, and both come before sizing, so
			// the size helper only sees existing .mdb files.
			if( !srcDbPath.EndsWith(".mdb") )
			{
				Console.Write( "The source database [{0}] is not valid because it must be a Microsoft Accees Database (*.mdb)...\n\nStopping migration!\n\nPress any key to exit.\n\n", srcDbPath );
				return false;
			}

			//// Check if source database and dest database exist ootherwise notify user that it does not exist and halt application.
			if( !System.IO.File.Exists( srcDbPath  ) )
			{
				Console.Write( "The source database path [{0}] does not exist...\n\nStopping migration!\n\nPress any key to exit.\n\n", srcDbPath );
				return false;
			}
			if( !System.IO.File.Exists( dstDbPath  ) )
			{
				Console.Write( "The destination database path [{0}] does not exist...\n\nStopping migration!\n\nPress any key to exit.\n\n", dstDbPath );
				return false;
			}

			//// Check DB Size
			double srcSize	= schemaChecker.GetReportingDBSize( srcDbPath );
			// Both sizes are taken in whatever unit GetReportingDBSize returns, and the limit
			// below is compared against their sum.
			double dstSize	= schemaChecker.GetReportingDBSize( dstDbPath );


			double   totalSize =  srcSize + dstSize;

			// The limit is 1024 * 1.7 = 1740.8; for example sizes of 1000 and 800 sum to 1800 and
			// stop the migration.
			if( totalSize >= 1740.8 )//1024 * 1.7 (gb)
			{
				Console.Write( "The size of both databases exceed 1.7Gb...\n\nStopping migration!\n\nPress any key to exit.\n\n");
				return false;
			}
			
			//// Check the schema of both databases for validity
			return ValidSchema();
		}
		/// <summary>
		/// Checks if both reporting databases contain a valid schema.
		/// </summary>
		/// <returns>returns true if the given database contains a valid schema otherwise false.</returns>
		private bool ValidSchema()
		{
			// One connection object is reused for both databases: first the destination, then the
			// source after its connection string is swapped.
			OleDbConnection conn	= new OleDbConnection( dbProvider + dstDbPath );
			DataView view			= null;

			try
			{
				conn.Open();
				// GetSchema("Columns") returns one row per column across the database's tables;
				// CheckSchema receives it as a DataView.
				view = new DataView(conn.GetSchema("Columns"));
			
			}
			catch(Exception e)
			{
				Console.WriteLine( "Error Occured - Source: [{0}]", e.Source );
				Console.WriteLine( "Error Occured - Error Message: [{0}]", e.Message );
				Console.WriteLine( "Error Occured - Stack Trace: [{0}]", e.StackTrace );
			}
			finally
			{
				// Closing here matters because the ConnectionString can only be changed while the
				// connection is closed, which happens below.
				if(conn != null && conn.State == System.Data.ConnectionState.Open)
					conn.Close();
			}
		
			// Check destination schema first
			if( !schemaChecker.CheckSchema( view) )
			{
				Console.WriteLine( "Destination database [{0}] contains an invalid schema.\n\nStopping migration!\n\nPress any key to exit.\n\n", dstDbPath );
				return false;
			}

			// Reuses the now-closed connection for the source database; unlike the destination
			// block, an error opening the source returns false.
			conn.ConnectionString =	dbProvider + srcDbPath;
			try
			{
				conn.Open();
				view = new DataView(conn.GetSchema("Columns"));
			}
			catch(Exception e)
			{
				Console.WriteLine( "Error Occured - Source: [{0}]", e.Source );
				Console.WriteLine( "Error Occured - Error Message: [{0}]", e.Message );
				Console.WriteLine( "Error Occured - Stack Trace: [{0}]", e.StackTrace );
				return false;
			}
			finally
			{
				if(conn != null && conn.State == System.Data.ConnectionState.Open)
					conn.Close();
			}

			//// Source schema
			if( !schemaChecker.CheckSchema( view ) )
			{
				// The destination is validated first, so when both schemas are invalid only the
				// destination is reported.
				Console.WriteLine( "Source database [{0}] contains an invalid schema.\n\nStopping migration!\n\nPress any key to exit.\n\n", srcDbPath );
				return false;
			}

			return true;
		}
					
		/// <summary>
		/// Merges all data from mutliple databases into one database.
		/// </summary>
		private void Merge()
		{
			// Two connections stay open together: all reads go to the source, while existence
			// checks and writes go to the destination.
			OleDbConnection	srcCon	= new OleDbConnection( dbProvider + srcDbPath );
			OleDbConnection dstCon	= new OleDbConnection( dbProvider + dstDbPath );

			// Only this reader walks a whole table; every other source command is keyed by a ?
			// parameter taken from the current row.
			OleDbCommand	read_process_command		= new OleDbCommand( "SELECT [uniqueguid], [datetime], [subject], [messageid], [direction], [size] FROM [meces_processed]",		srcCon );
			OleDbCommand	read_user_command			= new OleDbCommand( "SELECT [emailaddress], [islocal] FROM [meces_users] WHERE [id] = ?",			srcCon );
			OleDbCommand	read_emailuser_command		= new OleDbCommand( "SELECT [meces_emailusers].[userid], [meces_emailusers].[type], [meces_users].[emailaddress], [meces_users].[islocal] FROM [meces_emailusers], [meces_users] WHERE [meces_emailusers].[emailid] = ? AND [meces_users].[id] = [meces_emailusers].[userid]",	srcCon );
			OleDbCommand	read_blockreason_command	= new OleDbCommand( "SELECT [blockreason] FROM [meces_blockreasons] WHERE [id] = ?",		srcCon );
			OleDbCommand	read_spam_command			= new OleDbCommand( "SELECT [pluginid], [blockreasonid] FROM [meces_spam] WHERE [uniqueguid] = ?",				srcCon );
			OleDbCommand	read_malware_command		= new OleDbCommand( "SELECT [pluginid], [topthreat], [blockreasonid] FROM [meces_malware] WHERE [uniqueguid] = ?",			srcCon );
			
			// OLE DB parameters are positional, so the order of each Parameters.Add call below
			// must match the ? marks and, for INSERTs without a column list, the destination
			// table's column order.
			OleDbCommand	check_command				= new OleDbCommand( "SELECT [uniqueguid] FROM [meces_processed] WHERE [uniqueguid] = ?",							dstCon );
			OleDbCommand	insert_to_proc_command		= new OleDbCommand( "INSERT INTO [meces_processed] VALUES (?, ?, ?, ?, ?, ?)",			dstCon );
			// Users are matched by email address plus local flag, not by id, because ids in the
			// two databases are unrelated.
			OleDbCommand	check_user_command			= new OleDbCommand( "SELECT [id] FROM [meces_users] WHERE [emailaddress] = ? AND [islocal] = ?",			dstCon );
			OleDbCommand	write_user_command			= new OleDbCommand( "INSERT INTO [meces_users] ([emailaddress], [islocal]) VALUES(?, ?)",			dstCon );
			OleDbCommand	write_emailuser_command		= new OleDbCommand( "INSERT INTO [meces_emailusers] VALUES(?, ?, ?)",		dstCon );
			OleDbCommand	check_blockreason_command	= new OleDbCommand( "SELECT [id] FROM [meces_blockreasons] WHERE [blockreason] = ?", dstCon );
			OleDbCommand	write_blockreason_command	= new OleDbCommand( "INSERT INTO [meces_blockreasons] ([blockreason]) VALUES (?)",	dstCon );
			OleDbCommand	write_spam_command			= new OleDbCommand( "INSERT INTO [meces_spam] VALUES (?, ?, ?)",				dstCon );
			OleDbCommand	write_malware_command		= new OleDbCommand( "INSERT INTO [meces_malware] VALUES (?, ?, ?, ?)",				dstCon );


			try
			{
				srcCon.Open();
				dstCon.Open();

				//// this data reader will read all data from the meces_processed table.
				OleDbDataReader read_process_info	= read_process_command.ExecuteReader();
				
				// Each source row is handled on its own, and one failing row does not stop the
				// loop.
				while( read_process_info.Read()  )
				{
					#region Junk Email Processing
					#region Check if email with uniqueguid already exists in dest database
					// Runs outside any transaction, before one is begun for this row.
					check_command.Parameters.Add( new OleDbParameter( "uniqueguid", read_process_info[ "uniqueguid" ] ) );
					object value			= check_command.ExecuteScalar();
					check_command.Parameters.Clear();
					#endregion

					// A non-null scalar means the uniqueguid is already present, so the email and
					// all its child rows are skipped.
					if( value != null )
					{
						Console.WriteLine("An email with uniqueguid\n[{0}] already exists...\nSkipping insertion and continuing with other records.\n\n", read_process_info[ "uniqueguid" ].ToString() );
						continue;
					}

					// One transaction per email keeps the processed row and all its user, spam and
					// malware rows together: all are committed or none.
					OleDbTransaction transaction = dstCon.BeginTransaction();
					
					// OleDb requires every command on a connection with a pending transaction to
					// be enlisted in it, so each destination write command gets this transaction.
					insert_to_proc_command.Transaction = 
					check_user_command.Transaction	   = 
					write_user_command.Transaction	   = 
					write_emailuser_command.Transaction =
					check_blockreason_command.Transaction =
					write_blockreason_command.Transaction =
					write_spam_command.Transaction =
					write_malware_command.Transaction = transaction;

					// Reset to null each iteration so the catch block only closes readers opened
					// for this email.
					OleDbDataReader readEmailUsers = null, userInfo = null, readBlockReasons = null, readBlockReasons2 = null;

					#region Transaction
					try
					{
						#region Write Processed Email Data
						// Added in the same order as the six columns read from the source
						// meces_processed table.
						insert_to_proc_command.Parameters.Add( new OleDbParameter( "uniqueguid",			read_process_info[ "uniqueguid"		] ) );
						insert_to_proc_command.Parameters.Add( new OleDbParameter( "datetime",				read_process_info[ "datetime"		] ) );
						insert_to_proc_command.Parameters.Add( new OleDbParameter( "subject",				read_process_info[ "subject"		] ) );
						insert_to_proc_command.Parameters.Add( new OleDbParameter( "messageid",				read_process_info[ "messageid"		] ) );
						insert_to_proc_command.Parameters.Add( new OleDbParameter( "direction",				read_process_info[ "direction"		] ) );
						insert_to_proc_command.Parameters.Add( new OleDbParameter( "size",					read_process_info[ "size"			] ) );

						insert_to_proc_command.ExecuteNonQuery();
						
						// Parameters must be cleared after each execution; otherwise the next Add
						// appends to the old list and shifts the positional values.
						insert_to_proc_command.Parameters.Clear();
						#endregion

						#region Write Email User
						// The source join yields each user linked to this email along with that
						// user's address and local flag.
						read_emailuser_command.Parameters.Add( new OleDbParameter("emailid", read_process_info["uniqueguid"]));
						readEmailUsers = read_emailuser_command.ExecuteReader();
						while (readEmailUsers.Read())
						{
							#region Check if email user is in user table or not...
							check_user_command.Parameters.Add(new OleDbParameter("emailaddress", readEmailUsers["emailaddress"]));
							check_user_command.Parameters.Add(new OleDbParameter("islocal", readEmailUsers["islocal"]));

							object checkResult = check_user_command.ExecuteScalar();

							int emailUserId = 0;
							// A found id is reused directly; otherwise the user is copied from the
							// source and looked up again.
							if (checkResult != null)
								emailUserId = Convert.ToInt32(checkResult);
							else
							{
								// Keyed by the source userid, so the row read back is the source
								// copy of this user.
								read_user_command.Parameters.Add(new OleDbParameter("id", readEmailUsers["userid"]));

								userInfo = read_user_command.ExecuteReader();

								while (userInfo.Read())
								{
									#region Write email and local flag only to user table
									// Only address and flag are written; the destination assigns
									// its own id.
									write_user_command.Parameters.Add(new OleDbParameter("emailaddress", userInfo["emailaddress"]));
									write_user_command.Parameters.Add(new OleDbParameter("islocal", userInfo["islocal"]));

									write_user_command.ExecuteNonQuery();
									write_user_command.Parameters.Clear();
									#endregion

								}
								userInfo.Close();
								read_user_command.Parameters.Clear();

								// Re-runs the lookup with the parameters still bound from above to
								// fetch the id the destination just assigned, which is why they
								// are cleared only afterwards.
								emailUserId = Convert.ToInt32(check_user_command.ExecuteScalar());
							}

							check_user_command.Parameters.Clear();
							#endregion

							#region Insert the remaining data (type ) into the EmailUser Table
							// Links the destination user id, not the source one, to this email's
							// uniqueguid.
							write_emailuser_command.Parameters.Add(new OleDbParameter("userid", emailUserId));
							write_emailuser_command.Parameters.Add(new OleDbParameter("emailid", read_process_info["uniqueguid"]));
							write_emailuser_command.Parameters.Add(new OleDbParameter("type", readEmailUsers["type"]));
							write_emailuser_command.ExecuteNonQuery();
							write_emailuser_command.Parameters.Clear();
							#endregion
						}
						readEmailUsers.Close();
						read_emailuser_command.Parameters.Clear();
						#endregion

						#region Write Block Reason
						// Each spam row points at a block reason by source id, which has to be
						// turned into text and then into a destination id.
						read_spam_command.Parameters.Add(new OleDbParameter("uniqueguid", read_process_info["uniqueguid"]));
						readBlockReasons = read_spam_command.ExecuteReader();
						while (readBlockReasons.Read())
						{
							#region Read reason
							read_blockreason_command.Parameters.Add(new OleDbParameter("id", readBlockReasons["blockreasonid"]));
							// The text of the reason is what gets matched in the destination; if
							// the source id has no row, the resulting exception rolls back this
							// whole email.
							string blockReason = read_blockreason_command.ExecuteScalar().ToString();
							read_blockreason_command.Parameters.Clear();
							#endregion

							#region Write Spam data
							check_blockreason_command.Parameters.Add(new OleDbParameter("blockreason", blockReason));

							// Same lookup-or-insert pattern as for users: find by text, insert
							// when missing, then query again for the new id.
							object blockReasonId = check_blockreason_command.ExecuteScalar();

							int blockReasonGuid = 0;
							if (blockReasonId != null)
								blockReasonGuid = Convert.ToInt32(blockReasonId);
							else
							{
								#region Write block reason
								write_blockreason_command.Parameters.Add(new OleDbParameter("blockreason", blockReason));
								write_blockreason_command.ExecuteNonQuery();
								write_blockreason_command.Parameters.Clear();

								// The check command still holds the blockreason parameter, so it
								// returns the newly inserted row's id.
								blockReasonGuid = Convert.ToInt32(check_blockreason_command.ExecuteScalar());
								#endregion
							}
							check_blockreason_command.Parameters.Clear();

							#region Write data to spam table
							write_spam_command.Parameters.Add(new OleDbParameter("uniqueguid", read_process_info["uniqueguid"]));
							write_spam_command.Parameters.Add(new OleDbParameter("pluginid", readBlockReasons["pluginid"]));
							write_spam_command.Parameters.Add(new OleDbParameter("blockreasonid", blockReasonGuid));

							write_spam_command.ExecuteNonQuery();
							write_spam_command.Parameters.Clear();
							#endregion

							#endregion
						}
						readBlockReasons.Close();
						read_spam_command.Parameters.Clear();
						#endregion

						#region Write Malware Block Reason
						// Malware rows follow the same steps as spam rows, plus a topthreat value
						// copied as is.
						read_malware_command.Parameters.Add(new OleDbParameter("uniqueguid", read_process_info["uniqueguid"]));
						readBlockReasons2 = read_malware_command.ExecuteReader();
						while (readBlockReasons2.Read())
						{
							#region Read reason
							read_blockreason_command.Parameters.Add(new OleDbParameter("id", readBlockReasons2["blockreasonid"]));
							string blockReason = read_blockreason_command.ExecuteScalar().ToString();
							read_blockreason_command.Parameters.Clear();
							#endregion

							#region Write Malware data
							check_blockreason_command.Parameters.Add(new OleDbParameter("blockreason", blockReason));

							object blockReasonId = check_blockreason_command.ExecuteScalar();

							int blockReasonGuid = 0;
							if (blockReasonId != null)
								blockReasonGuid = Convert.ToInt32(blockReasonId);
							else
							{
								#region Write block reason
								write_blockreason_command.Parameters.Add(new OleDbParameter("blockreason", blockReason));
								write_blockreason_command.ExecuteNonQuery();
								write_blockreason_command.Parameters.Clear();

								blockReasonGuid = Convert.ToInt32(check_blockreason_command.ExecuteScalar());
								#endregion
							}
							check_blockreason_command.Parameters.Clear();

							#region Write data to malware table
							// Parameter order must match the four columns of the destination
							// meces_malware table.
							write_malware_command.Parameters.Add(new OleDbParameter("uniqueguid", read_process_info["uniqueguid"]));
							write_malware_command.Parameters.Add(new OleDbParameter("pluginid", readBlockReasons2["pluginid"]));
							write_malware_command.Parameters.Add(new OleDbParameter("topthreat", readBlockReasons2["topthreat"]));
							write_malware_command.Parameters.Add(new OleDbParameter("blockreasonid", blockReasonGuid));

							write_malware_command.ExecuteNonQuery();
							write_malware_command.Parameters.Clear();
							#endregion

							#endregion
						}
						readBlockReasons2.Close();
						read_malware_command.Parameters.Clear();
						#endregion



						// Commit is reached only after every child row for this email has been
						// written.
						transaction.Commit();

					}
					catch (Exception exc)
					{
						Console.WriteLine("Error while inserting record with uniqueguid [{0}]", read_process_info["uniqueguid"].ToString() );
						Console.WriteLine("Error Message [{0}]", exc.Message );

						Console.WriteLine("Insertion for this message only failed. Will continue inserting the remaining records");

						// Open readers are closed so the next row can use the source commands
						// again.
						if (userInfo != null) userInfo.Close();
						if (readEmailUsers != null) readEmailUsers.Close();
						if (readBlockReasons != null) readBlockReasons.Close();
						if (readBlockReasons2 != null) readBlockReasons2.Close();

						// Clears every command's parameters, because the failure may have happened
						// between an Add and its Clear and would otherwise leave stale values for
						// the next row.
						insert_to_proc_command.Parameters.Clear();
						read_emailuser_command.Parameters.Clear();
						check_user_command.Parameters.Clear();
						read_user_command.Parameters.Clear();
						write_user_command.Parameters.Clear();
						write_emailuser_command.Parameters.Clear();
						read_spam_command.Parameters.Clear();
						read_blockreason_command.Parameters.Clear();
						check_blockreason_command.Parameters.Clear();
						write_blockreason_command.Parameters.Clear();
						write_spam_command.Parameters.Clear();
						read_malware_command.Parameters.Clear();
						write_malware_command.Parameters.Clear();

						// Rollback removes whatever was written for this email, including users or
						// block reasons inserted inside the same transaction.
						transaction.Rollback();
					}
					#endregion
					#endregion
				}

				read_process_info.Close();

				Console.WriteLine("Migration was successfull.\n\nPress any key to exit." );
			}
			catch( Exception e )
			{
				// Reached for errors outside the per-email transaction, such as failing to open
				// either connection or to read the source table.
				Console.WriteLine( e );
			}
			finally
			{
				// Both connections are closed whether the merge finished or stopped early.
				if(srcCon != null && srcCon.State == System.Data.ConnectionState.Open)
					srcCon.Close();
				if(dstCon != null && dstCon.State == System.Data.ConnectionState.Open)
					dstCon.Close();
			}
		}
		#endregion
	}
}
