/*
 * Task named "addquaradmingroup" that reads a "group" parameter and passes it to the shared
 * quarantine-admin insert with the Group type.
 */
using mesadmin.Core;

namespace mesadmin.Tasks
{
    [Core.Task("addquaradmingroup")]
    public class AddQuarantineAdminGroupTask : BaseQuarantineAdminTask
    {
        private string _group;

        [TaskParameter("group")]
        public string Group
        {
            get { return _group; }
            set { _group = value; }
        }

        public override void Execute()
        {
            // AddEntry skips the insert when this name is already listed.
            AddEntry(this.Group, QuarantineAdminType.Group);
        }

    }
}
