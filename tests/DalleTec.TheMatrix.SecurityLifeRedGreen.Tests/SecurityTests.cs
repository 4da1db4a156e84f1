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
        /// <summary>
        /// Passed as ApplicationUID through Attributes; OtherApplication reaches the provider only
        /// through overloads that take an application explicitly.
        /// </summary>
        static readonly Guid Application = new Guid("11111111-2222-3333-4444-555555555555");
        static readonly Guid OtherApplication = new Guid("99999999-9999-9999-9999-999999999999");

        readonly TheMatrixRoleProvider provider = new TheMatrixRoleProvider();

        public SecurityTests()
        {
            // This runs before every test, with the lowercase server name that the first test
            // expects to be matched regardless of case.
            provider.Initialize("TheMatrix", Attributes("green"));
        }

        static NameValueCollection Attributes(string server)
        {
            return new NameValueCollection { { "ApplicationName", "Tests" }, { "ApplicationUID", Application.ToString() }, { "Server", server } };
        }

        [Fact]
        public void InitializeTakesTheAttributesAndPicksTheServerInAnyCase()
        {
            Assert.Equal("Tests", provider.ApplicationName);
            Assert.Equal(Application, provider.ApplicationUID);
            new TheMatrixRoleProvider().Initialize("TheMatrix", Attributes("Red"));
            Assert.Equal(TheMatrixRoleProvider.Servers.Red, provider.Server);
            new TheMatrixRoleProvider().Initialize("TheMatrix", Attributes("GREEN"));
            Assert.Equal(TheMatrixRoleProvider.Servers.Green, provider.Server);
            Assert.Equal(new[] { "Editor", "Reader" }, provider.GetAllRoles());
        }

        [Fact]
        public void IsUserInRoleHoldsForDirectAndGroupRolesOfTheApplication()
        {
            Assert.True(provider.IsUserInRole("alice", "Editor"));
            Assert.True(provider.IsUserInRole("bob", "Reader"));
            Assert.False(provider.IsUserInRole("bob", "Editor"));
            // Roles are scoped by application: alice is an Editor only under Application and an
            // Auditor only under OtherApplication.
            Assert.False(provider.IsUserInRole("alice", "Editor", OtherApplication));
            Assert.True(provider.IsUserInRole("alice", "Auditor", OtherApplication));
        }

        [Fact]
        public void GetRolesForUserListsDirectAndGroupRoles()
        {
            Assert.Equal(new[] { "Editor", "Reader" }, provider.GetRolesForUser("alice"));
            // An unknown user gives an empty array, not null or an exception.
            Assert.Empty(provider.GetRolesForUser("nobody"));
        }

        [Fact]
        public void GetAllRolesListsTheApplicationsRolesOnly()
        {
            Assert.Equal(new[] { "Editor", "Reader" }, provider.GetAllRoles());
        }

        [Fact]
        public void AddUserToRoleGivesTheRoleOnce()
        {
            provider.AddUserToRole("frank", "Editor");
            // The repeated call is expected neither to throw nor to add a second Editor entry.
            provider.AddUserToRole("frank", "Editor");
            Assert.Equal(new[] { "Editor" }, provider.GetRolesForUser("frank"));
        }

        [Fact]
        public void AddUserToGroupGivesTheGroupsRoles()
        {
            provider.AddUserToGroup("gina", "Editors");
            Assert.Equal(new[] { "gina" }, provider.GetUsersInGroup("Editors"));
            Assert.True(provider.IsUserInRole("gina", "Editor"));
        }

        [Fact]
        public void AddExtendedUserIsFalseWhenTheUserIsThere()
        {
            Assert.True(provider.AddExtendedUser("henry", "Henry", "Engineer"));
            // Returns false instead of throwing when the user exists; since the database outlives
            // each test, henry stays added for the rest of the class.
            Assert.False(provider.AddExtendedUser("henry", "Henry", "Engineer"));
        }

        [Fact]
        public void GetUsersEmailsInRoleNameKeepsOnlyAddressesWithAtSign()
        {
            // carl's address has no "@" and dana's is empty
            Assert.Equal("alice@test.local;bob@test.local", provider.GetUsersEmailsInRoleName("Reader"));
        }

        [Fact]
        public void GetUsersAndReplEmailsInRoleNameAddsTheReplacements()
        {
            // Reader's own members come first, then erin as a replacement holder, all joined by
            // semicolons with no trailing one.
            Assert.Equal("alice@test.local;bob@test.local;erin@test.local", provider.GetUsersAndReplEmailsInRoleName("Reader"));
            Assert.Equal("alice@test.local", provider.GetUsersAndReplEmailsInRoleName("Auditor", OtherApplication));
        }

        [Fact]
        public void GetReplEmailsInRoleNameListsOneUsersReplacements()
        {
            Assert.Equal("erin@test.local", provider.GetReplEmailsInRoleName("bob", "Reader", Application));
            // A user with no replacement gives an empty string, not null.
            Assert.Equal("", provider.GetReplEmailsInRoleName("alice", "Reader", Application));
        }

        [Fact]
        public void GetOriginalForReplInRoleNameListsWhomTheReplacementStandsFor()
        {
            // erin stands in for both bob and carl under Reader, which is why she shows up twice
            // in the Staff group's list.
            Assert.Equal("bob;carl", provider.GetOriginalForReplInRoleName("erin", "Reader", Application));
        }

        [Fact]
        public void GetUsersEmailsInGroupNameAddsEachMembersReplacements()
        {
            // Staff holds alice, bob and carl: alice and bob give their addresses and carl's lacks
            // "@" and is dropped, but erin's address is added once as bob's and once as carl's
            // replacement, so duplicates are kept.
            Assert.Equal("alice@test.local;bob@test.local;erin@test.local;erin@test.local", provider.GetUsersEmailsInGroupName("Staff"));
        }

        [Fact]
        public void GetUsersInGroupListsTheMembers()
        {
            Assert.Equal(new[] { "alice", "bob", "carl" }, provider.GetUsersInGroup("Staff"));
        }

        [Fact]
        public void UnsupportedRoleProviderMembersThrow()
        {
            string[] names = { "alice" };
            // Each of these standard RoleProvider members is left unsupported by this provider and
            // must throw NotSupportedException.
            Assert.Throws<NotSupportedException>(() => provider.CreateRole("Writer"));
            Assert.Throws<NotSupportedException>(() => provider.GetUsersInRole("Reader"));
            Assert.Throws<NotSupportedException>(() => provider.DeleteRole("Reader", false));
            Assert.Throws<NotSupportedException>(() => provider.FindUsersInRole("Reader", "a"));
            Assert.Throws<NotSupportedException>(() => provider.RemoveUsersFromRoles(names, names));
            Assert.Throws<NotSupportedException>(() => provider.RoleExists("Reader"));
            Assert.Throws<NotSupportedException>(() => provider.AddUsersToRoles(names, names));
        }

        [Fact]
        public void AddEmailRecordGivesEachEmailItsOwnId()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string> { { "Role", "Reader" } };
            int first = new EmailDB().AddEmailRecord("alice@test.local", "", "", "", parameters, 1);
            // The second call uses the overload with an extra DateTime; ids must differ even when
            // separate EmailDB instances add the records.
            int second = new EmailDB().AddEmailRecord("bob@test.local", "", "", "", parameters, 1, DateTime.Now.AddDays(1));
            Assert.True(first > 0);
            Assert.NotEqual(first, second);
        }

        [Fact]
        public void GetEMailTypeByIDReadsThatType()
        {
            Assert.Equal("Approval request", new EmailDB().GetEMailTypeByID(1).Rows[0]["ET_NAME"]);
            // An id with no email type gives an empty table rather than null or an exception.
            Assert.Equal(0, new EmailDB().GetEMailTypeByID(2).Rows.Count);
        }
    }
}
