/*
 * Task named "addquaradminuser" that reads a "user" parameter and passes it to the shared
 * quarantine-admin insert with the User type.
 */
using mesadmin.Core;

namespace mesadmin.Tasks
{
    [Core.Task("addquaradminuser")]
    public class AddQuarantineAdminUserTask : BaseQuarantineAdminTask
    {
        private string _username;

        [TaskParameter("user")]
        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }
       
        public override void Execute()
        {
            // Nothing is inserted when the name is already listed, so running this again adds no
            // duplicate row.
            AddEntry(Username, QuarantineAdminType.User);
        }
    }
}
