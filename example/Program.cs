/*
 * Drives the role provider that the config sets up as the default from the command line. It reads
 * a user, role and group, then prints the answers of the standard Roles queries and of the
 * provider's own email and group queries. Last, it stores an email record addressed to the role's
 * members and prints the record's id.
 */
using System;
using System.Collections.Generic;
using System.Web.Security;
using DalleTec.TheMatrix;
using DalleTec.TheMatrix.Security;

namespace Example
{
    // Does the host's part: System.Web's role manager loads the provider from App.config.
    // Usage: Example.exe USER ROLE GROUP
    class Program
    {
        static void Main(string[] args)
        {
            // Fewer than three arguments throw IndexOutOfRangeException before anything is
            // printed.
            string user = args[0], role = args[1], group = args[2];
            // The cast throws InvalidCastException unless the configured default provider is a
            // TheMatrixRoleProvider; it is needed for the members that Roles does not expose.
            TheMatrixRoleProvider provider = (TheMatrixRoleProvider)Roles.Provider;

            Console.WriteLine("IsUserInRole({0}, {1}): {2}", user, role, Roles.IsUserInRole(user, role));
            Console.WriteLine("GetRolesForUser({0}): {1}", user, string.Join(", ", Roles.GetRolesForUser(user)));
            Console.WriteLine("GetAllRoles: {0}", string.Join(", ", Roles.GetAllRoles()));
            Console.WriteLine("GetUsersEmailsInRoleName({0}): {1}", role, provider.GetUsersEmailsInRoleName(role));
            Console.WriteLine("GetUsersAndReplEmailsInRoleName({0}): {1}", role, provider.GetUsersAndReplEmailsInRoleName(role));
            Console.WriteLine("GetReplEmailsInRoleName({0}, {1}): {2}", user, role, provider.GetReplEmailsInRoleName(user, role, provider.ApplicationUID));
            Console.WriteLine("GetUsersInGroup({0}): {1}", group, string.Join(", ", provider.GetUsersInGroup(group)));
            Console.WriteLine("GetUsersEmailsInGroupName({0}): {1}", group, provider.GetUsersEmailsInGroupName(group));

            // The recipient list is the same semicolon-joined address string that is printed for
            // the role above.
            int id = new EmailDB().AddEmailRecord(provider.GetUsersEmailsInRoleName(role), "", "", "",
                new Dictionary<string, string> { { "User", user }, { "Role", role } }, 1);
            Console.WriteLine("AddEmailRecord: EM_ID {0}", id);
        }
    }
}
