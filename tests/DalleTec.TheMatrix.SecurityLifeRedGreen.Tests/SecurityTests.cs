using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xunit;

namespace DalleTec.TheMatrix.Security.Tests
{
    // The provider is set up as System.Web's role manager sets it up: Initialize with the attributes of
    // the config's provider entry. App.config holds the connection strings; only TheMatrixGreen is there.
    public class SecurityTests : IClassFixture<StandIn>
    {
        static readonly Guid Application = new Guid("11111111-2222-3333-4444-555555555555");
        static readonly Guid OtherApplication = new Guid("99999999-9999-9999-9999-999999999999");

        readonly TheMatrixRoleProvider Provider = new TheMatrixRoleProvider();

        public SecurityTests()
        {
            Provider.Initialize("TheMatrix", Attributes("green"));
        }

        static NameValueCollection Attributes(string server)
        {
            return new NameValueCollection { { "ApplicationName", "Tests" }, { "ApplicationUID", Application.ToString() }, { "Server", server } };
        }

        [Fact]
        public void InitializeTakesTheAttributesAndPicksTheServerInAnyCase()
        {
            Assert.Equal("Tests", Provider.ApplicationName);
            Assert.Equal(Application, Provider.ApplicationUID);
            new TheMatrixRoleProvider().Initialize("TheMatrix", Attributes("Red"));
            Assert.Equal(TheMatrixRoleProvider.Servers.Red, Provider.Server);
            new TheMatrixRoleProvider().Initialize("TheMatrix", Attributes("GREEN"));
            Assert.Equal(TheMatrixRoleProvider.Servers.Green, Provider.Server);
            Assert.Equal(new[] { "Editor", "Reader" }, Provider.GetAllRoles());
        }

        [Fact]
        public void IsUserInRoleHoldsForDirectAndGroupRolesOfTheApplication()
        {
            Assert.True(Provider.IsUserInRole("alice", "Editor"));
            Assert.True(Provider.IsUserInRole("bob", "Reader"));
            Assert.False(Provider.IsUserInRole("bob", "Editor"));
            Assert.False(Provider.IsUserInRole("alice", "Editor", OtherApplication));
            Assert.True(Provider.IsUserInRole("alice", "Auditor", OtherApplication));
        }

        [Fact]
        public void GetRolesForUserListsDirectAndGroupRoles()
        {
            Assert.Equal(new[] { "Editor", "Reader" }, Provider.GetRolesForUser("alice"));
            Assert.Empty(Provider.GetRolesForUser("nobody"));
        }

        [Fact]
        public void GetAllRolesListsTheApplicationsRolesOnly()
        {
            Assert.Equal(new[] { "Editor", "Reader" }, Provider.GetAllRoles());
        }

        [Fact]
        public void AddUserToRoleGivesTheRoleOnce()
        {
            Provider.AddUserToRole("frank", "Editor");
            Provider.AddUserToRole("frank", "Editor");
            Assert.Equal(new[] { "Editor" }, Provider.GetRolesForUser("frank"));
        }

        [Fact]
        public void AddUserToGroupGivesTheGroupsRoles()
        {
            Provider.AddUserToGroup("gina", "Editors");
            Assert.Equal(new[] { "gina" }, Provider.GetUsersInGroup("Editors"));
            Assert.True(Provider.IsUserInRole("gina", "Editor"));
        }

        [Fact]
        public void AddExtendedUserIsFalseWhenTheUserIsThere()
        {
            Assert.True(Provider.AddExtendedUser("henry", "Henry", "Engineer"));
            Assert.False(Provider.AddExtendedUser("henry", "Henry", "Engineer"));
        }

        [Fact]
        public void GetUsersEmailsInRoleNameKeepsOnlyAddressesWithAtSign()
        {
            // carl's address has no "@" and dana's is empty
            Assert.Equal("alice@test.local;bob@test.local", Provider.GetUsersEmailsInRoleName("Reader"));
        }

        [Fact]
        public void GetUsersAndReplEmailsInRoleNameAddsTheReplacements()
        {
            Assert.Equal("alice@test.local;bob@test.local;erin@test.local", Provider.GetUsersAndReplEmailsInRoleName("Reader"));
            Assert.Equal("alice@test.local", Provider.GetUsersAndReplEmailsInRoleName("Auditor", OtherApplication));
        }

        [Fact]
        public void GetReplEmailsInRoleNameListsOneUsersReplacements()
        {
            Assert.Equal("erin@test.local", Provider.GetReplEmailsInRoleName("bob", "Reader", Application));
            Assert.Equal("", Provider.GetReplEmailsInRoleName("alice", "Reader", Application));
        }

        [Fact]
        public void GetOriginalForReplInRoleNameListsWhomTheReplacementStandsFor()
        {
            Assert.Equal("bob;carl", Provider.GetOriginalForReplInRoleName("erin", "Reader", Application));
        }

        [Fact]
        public void GetUsersEmailsInGroupNameAddsEachMembersReplacements()
        {
            Assert.Equal("alice@test.local;bob@test.local;erin@test.local;erin@test.local", Provider.GetUsersEmailsInGroupName("Staff"));
        }

        [Fact]
        public void GetUsersInGroupListsTheMembers()
        {
            Assert.Equal(new[] { "alice", "bob", "carl" }, Provider.GetUsersInGroup("Staff"));
        }

        [Fact]
        public void UnsupportedRoleProviderMembersThrow()
        {
            string[] names = { "alice" };
            Assert.Throws<NotSupportedException>(() => Provider.CreateRole("Writer"));
            Assert.Throws<NotSupportedException>(() => Provider.GetUsersInRole("Reader"));
            Assert.Throws<NotSupportedException>(() => Provider.DeleteRole("Reader", false));
            Assert.Throws<NotSupportedException>(() => Provider.FindUsersInRole("Reader", "a"));
            Assert.Throws<NotSupportedException>(() => Provider.RemoveUsersFromRoles(names, names));
            Assert.Throws<NotSupportedException>(() => Provider.RoleExists("Reader"));
            Assert.Throws<NotSupportedException>(() => Provider.AddUsersToRoles(names, names));
        }

        [Fact]
        public void AddEmailRecordGivesEachEmailItsOwnId()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string> { { "Role", "Reader" } };
            int first = new EmailDB().AddEmailRecord("alice@test.local", "", "", "", parameters, 1);
            int second = new EmailDB().AddEmailRecord("bob@test.local", "", "", "", parameters, 1, DateTime.Now.AddDays(1));
            Assert.True(first > 0);
            Assert.NotEqual(first, second);
        }

        [Fact]
        public void GetEMailTypeByIDReadsThatType()
        {
            Assert.Equal("Approval request", new EmailDB().GetEMailTypeByID(1).Rows[0]["ET_NAME"]);
            Assert.Equal(0, new EmailDB().GetEMailTypeByID(2).Rows.Count);
        }
    }
}
