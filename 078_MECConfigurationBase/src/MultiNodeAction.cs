namespace MEC.Configuration.Base
{
    public enum MultiNodeAction
    {
        Add,
        Update,
        Delete
    }
}
