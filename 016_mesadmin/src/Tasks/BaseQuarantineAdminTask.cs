/*
 * Adds a name to the QuarantineAdmins table of the configuration database on behalf of the user
 * and group tasks, which supply the name and a QuarantineAdminType. AddEntry opens the database at
 * the optional db path and counts rows whose Email equals the name. It returns early if the count
 * is nonzero; otherwise it inserts the name with the type's integer value. Both commands run
 * against the same open database inside one using block.
 */
using System;
using System.Data.OleDb;
using mesadmin.Core;
using mesadmin.Helpers;

namespace mesadmin.Tasks
{
    public abstract class BaseQuarantineAdminTask : ITask
    {
        private string _databasePath;

        [TaskParameter("db", Optional = true)]
        public string DatabasePath
        {
            get { return _databasePath; }
            set { _databasePath = value; }
        }

        public abstract void Execute();
       
        protected void AddEntry(string name, QuarantineAdminType type)
        {
            using (var database = new ConfigurationDatabase())
            {
                database.LoadFrom(_databasePath);
                var exists = false;
                System.Diagnostics.Trace.TraceInformation("Checking if user/group exists in list ...");
                // The match is on Email alone, so a name already stored as a user also blocks
                // adding it as a group, and the reverse.
                using (var existsCommand = database.CreateCommand("SELECT count(*) FROM [QuarantineAdmins] WHERE Email=@username"))
                {
                    database.AddParameterTo(existsCommand, "@username", OleDbType.VarWChar).Value = name;
                    var result = (int) existsCommand.ExecuteScalar();

                    if (result != 0)
                    {
                        System.Diagnostics.Trace.TraceInformation("User '{0}' already in configuration db .. skipping", name);
                        exists = true;
                    }
                }

                if (exists)
                {
                    return;
                }

                System.Diagnostics.Trace.TraceInformation("Adding user/group to admin list ...");
                using (var command = database.CreateCommand("INSERT INTO [QuarantineAdmins] (Email, Type) VALUES (@username, @usertype)"))
                {
                    database.AddParameterTo(command, "@username", OleDbType.VarWChar).Value = name;
                    // Stored as the enum's integer: 0 for User and 1 for Group.
                    database.AddParameterTo(command, "@usertype", OleDbType.Integer).Value = (int)type;
                    var result = command.ExecuteNonQuery();
                    System.Diagnostics.Trace.TraceInformation("Insert result: {0}", result);
                }
            }
        }
	
    }
}
