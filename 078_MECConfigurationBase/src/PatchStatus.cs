namespace MEC.Configuration.Base
{
    public enum PatchStatus
    {
        None,
        Downloading,
        Pending,
        Installing,
        Failed,
        Installed
    }
}
