using System.Collections.Generic;
using MEC.Configuration.Base;
using Xunit;

namespace BackEnd.Tests.MECConfigurationBase
{
    public class UserManagementTests
    {
        [Fact]
        public void GetRoles_MergesTheRolesOfAllSidsWithBasicUserFirstForActiveDirectory()
        {
            var um = new UserManagement(true);
            Assert.True(um.AddRole("S-1-5-21-1", "QuarAdmin"));
            Assert.True(um.AddRole("S-1-5-32-544", new[] { "QuarAdmin", "ReportingAdmin" }));

            Assert.Equal(new[] { "BasicUser", "QuarAdmin", "ReportingAdmin" },
                um.GetRoles(new[] { "S-1-5-21-1", "S-1-5-32-544", "S-1-5-21-unknown" }));
        }

        [Fact]
        public void AddRole_RefusesUnknownAndRepeatedRoles()
        {
            var um = new UserManagement(false);
            Assert.False(um.AddRole("S-1", "Administrator"));
            Assert.Empty(um.UserList);
            Assert.True(um.AddRole("S-1", "RssAccess"));
            Assert.False(um.AddRole("S-1", "RssAccess"));
            Assert.Equal(new[] { "RssAccess" }, um.GetRoles("S-1"));
        }

        [Fact]
        public void GetRoles_UnknownSidGivesNoRoleWithoutActiveDirectory_NullListGivesBasicUserOnly()
        {
            var um = new UserManagement(false);
            um.AddRole("S-1", "FullConfigAdmin");
            Assert.Empty(um.GetRoles("S-2"));
            Assert.Equal(new[] { "BasicUser" }, new UserManagement(true).GetRoles("S-2"));
            Assert.Equal(new[] { "BasicUser" }, um.GetRoles((string[])null));
        }

        [Fact]
        public void DeleteUser_KeepsLockedEntries()
        {
            var um = new UserManagement(false);
            um.UserList.Add(new User("S-9", "FullConfigAdmin", false, true));
            um.AddRole("S-1", "QuarAdmin");

            Assert.False(um.DeleteUser("S-9"));
            Assert.True(um.DeleteUser("S-1"));
            Assert.False(um.DeleteUser("S-1"));
            Assert.Single(um.UserList);
        }
    }
}
