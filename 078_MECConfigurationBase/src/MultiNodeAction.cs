/*
 * Add, Update and Delete are 0 to 2, and the seven other names alias them; Save aliases Add, not
 * Update.
 */
namespace MEC.Configuration.Base
{
    public enum MultiNodeAction
    {
        Add,
        Update,
        Delete,
        AddNew = Add,
        Save = Add,
        Edit = Update,
        UpdateSettings = Update,
        Overwrite = Update,
        Remove = Delete,
        DeleteRule = Delete
    }
}
