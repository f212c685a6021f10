/*
 * Kinds of quarantine admin entry; the numbers are written to the database.
 */
namespace mesadmin.Tasks
{
    public enum QuarantineAdminType
    {
        User = 0,
        Group = 1
    }
}
