namespace LANDETRO.Directory.Data
{
    /// <summary>
    /// Well known directory container and group names
    /// </summary>
    public static class Containers
    {
        /// <summary>
        /// Readers role group
        /// </summary>
        public const string CNReadersGroupAD = "CN=Readers,CN=Roles";

        /// <summary>
        /// Users role group
        /// </summary>
        public const string CNUsersGroupAD = "CN=Users,CN=Roles";

        /// <summary>
        /// Container holding the users
        /// </summary>
        public const string CNUsersLANDETROContainer = "CN=LANDETROUsers";

        /// <summary>
        /// Container holding the groups
        /// </summary>
        public const string CNGroupsLANDETROContainer = "CN=LANDETROGroups";

        /// <summary>
        /// Name of the administrators group
        /// </summary>
        public const string LANDETROAdminGroupName = "LANDETROAdministrators";
    }
}
