/*
 * ASP.NET role provider that answers role questions from the security stored procedures through
 * DAL, using the application GUID and server chosen in Initialize. Role names are function IDs and
 * groups bundle functions. Beyond the standard lookups, it offers group membership, replacement
 * lookups and semicolon-joined address lists built from EMP_EMAIL columns and tidied by FixEmails.
 * The standard members that create, delete or search roles, or list a role's users, throw
 * NotSupportedException. Server, application name and GUID are static, so all instances in the
 * process share them and the last Initialize or setter wins.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Data;
using System.Collections.Specialized;

namespace DalleTec.TheMatrix.Security
{
    public class TheMatrixRoleProvider : RoleProvider
    {
        public enum Servers { Red, Green, Life };
        /// <summary>
        /// Stays Life when the configuration names no server or an unrecognised one.
        /// </summary>
        private static Servers server = Servers.Life;

        private static string applicationName;
        private static Guid applicationUID;

        public override void Initialize(string name, NameValueCollection config)
        {
            applicationName = config["ApplicationName"];
            // ApplicationUID is required: a missing entry or a value not in Guid format makes the
            // Guid constructor throw, and Initialize fails.
            applicationUID = new Guid(config["ApplicationUID"]);

            if (config["Server"] != null)
            {
                // Matching is case-insensitive through ToUpper, so "red" selects Red; any other
                // text leaves the previous value.
                switch (config["Server"].ToUpper())
                {
                    case "LIFE":
                        server = Servers.Life;
                        break;
                    case "RED":
                        server = Servers.Red;
                        break;
                    case "GREEN":
                        server = Servers.Green;
                        break;
                }
            }

            // The provider's own settings are read before the base class handles name and
            // description.
            base.Initialize(name, config);
        }


        public override string ApplicationName
        {
            get
            {
                return applicationName;
            }
            set
            {
                applicationName = value;
            }
        }

        public Guid ApplicationUID
        {
            get { return applicationUID; }
            set { applicationUID = value; }
        }

        public Servers Server
        {
            get { return server; }
            set { server = value; }
        }

        public override bool IsUserInRole(string username, string roleName)
        {
            return DAL.IsUserInRole(username,
                                    roleName,
                                    ApplicationUID,
                                    server
                                    );
        }
        /// <summary>
        /// Checks membership against another application's GUID while keeping the configured
        /// server.
        /// </summary>
        public bool IsUserInRole(string username, string roleName, Guid AppUID)
        {
            return DAL.IsUserInRole(username,
                                    roleName,
                                    AppUID,
                                    server
                                    );
        }
        public override string[] GetAllRoles()
        {
            // Each returned role is the FUNCTION_ID of one row.
            return FromDatatableToString(DAL.GetAllRoles(ApplicationUID, server).Tables[0], "FUNCTION_ID");
        }

        public override string[] GetRolesForUser(string username)
        {
            return FromDatatableToString(DAL.GetRolesForUser(username, ApplicationUID, server).Tables[0], "FUNCTION_ID");
        }

        /// <summary>
        /// DAL's bool result is not passed on here; AddExtendedUser below does return its result.
        /// </summary>
        public void AddUserToRole(string username, string rolename)
        {
            DAL.AddUserToRole(username, rolename, ApplicationUID ,server);
        }

        public void AddUserToGroup(string username, string groupid)
        {
            DAL.AddUserToGroup(username, groupid, ApplicationUID, server);
        }

        public bool AddExtendedUser(string username, string employeename, string title)
        {
            return DAL.AddExtendedUser(username, employeename, title ,server);
        }

        public string GetUsersEmailsInRoleName(string roleName)
        {
            DataTable dt = DAL.GetUsersInRoleName(roleName, ApplicationUID, server).Tables[0];
            string sEmails = "";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Keeps only non-empty values that contain '@', each followed by ';'. A DBNull
                // email becomes an empty string through ToString and is skipped.
                if (dt.Rows[i]["EMP_EMAIL"].ToString() != "" && dt.Rows[i]["EMP_EMAIL"].ToString().Contains("@"))
                {
                    sEmails += dt.Rows[i]["EMP_EMAIL"].ToString() + ";";
                }
            }
            return FixEmails(sEmails);
        }

        public string GetUsersAndReplEmailsInRoleName(string roleName)
        {
            DataTable dt = DAL.GetUsersAndReplInRoleName(roleName, ApplicationUID, server).Tables[0];
            string sEmails = "";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["EMP_EMAIL"].ToString() != "" && dt.Rows[i]["EMP_EMAIL"].ToString().Contains("@"))
                {
                    sEmails += dt.Rows[i]["EMP_EMAIL"].ToString() + ";";
                }
            }
            return FixEmails(sEmails);

        }

        /// <summary>
        /// Same as the overload above, but for an explicit application GUID.
        /// </summary>
        public string GetUsersAndReplEmailsInRoleName(string roleName, Guid AppUID)
        {
            DataTable dt = DAL.GetUsersAndReplInRoleName(roleName, AppUID, server).Tables[0];
            string sEmails = "";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["EMP_EMAIL"].ToString() != "" && dt.Rows[i]["EMP_EMAIL"].ToString().Contains("@"))
                {
                    sEmails += dt.Rows[i]["EMP_EMAIL"].ToString() + ";";
                }
            }
            return FixEmails(sEmails);
        }


        /// <summary>
        /// Returns the addresses of one user's replacements for one function.
        /// </summary>
        public string GetReplEmailsInRoleName(String EMP_ID ,string roleName, Guid AppUID)
        {
            DataTable dt = DAL.GetUserReplForFunction(EMP_ID ,roleName, AppUID, server).Tables[0];
            string sEmails = "";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["EMP_EMAIL"].ToString() != "" && dt.Rows[i]["EMP_EMAIL"].ToString().Contains("@"))
                {
                    sEmails += dt.Rows[i]["EMP_EMAIL"].ToString() + ";";
                }
            }
            return FixEmails(sEmails);
        }

        public string GetOriginalForReplInRoleName(String REPL_ID, string roleName, Guid AppUID)
        {
            DataTable dt = DAL.GetOriginalForReplForFunction(REPL_ID, roleName, AppUID, server).Tables[0];
            string sEmails = "";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                    // Collects USER_ID values rather than addresses, with no '@' filter; FixEmails
                    // still lowercases them.
                    sEmails += dt.Rows[i]["USER_ID"].ToString() + ";";
            }
            return FixEmails(sEmails);
        }
        public string GetUsersEmailsInGroupName(string GroupName)
        {

            // Both tables are read once, before the loops.
            DataTable dtMembers = DAL.GetUsersInGroup(GroupName, ApplicationUID, server).Tables[0];
            DataTable dtFunction = DAL.GetFunctionByGroupName(GroupName, ApplicationUID, server).Tables[0];
            string sEmails = "";

            for (int i = 0; i < dtMembers.Rows.Count; i++)
            {
                 // Visits every member-function pair, so a member's own address is appended once
                 // per function of the group and repeats when the group has several functions;
                 // duplicates are not removed.
                 for (int j = 0; j < dtFunction.Rows.Count; j++)
                 {
                    if (dtMembers.Rows[i]["EMP_EMAIL"].ToString() != "" && dtMembers.Rows[i]["EMP_EMAIL"].ToString().Contains("@"))
                    {
                        sEmails += dtMembers.Rows[i]["EMP_EMAIL"].ToString() + ";";
                    }
                    // The separator is added even when there is no replacement, leaving ";;" for
                    // FixEmails to collapse: "a@x;" + "" + ";" gives "a@x;;", which FixEmails
                    // turns into "a@x".
                    sEmails += GetReplEmailsInRoleName(dtMembers.Rows[i]["USER_ID"].ToString(), dtFunction.Rows[j]["FUNCTION_ID"].ToString(), ApplicationUID) + ";";
                 }

            }
            return FixEmails(sEmails);
        }
        /// <summary>
        /// Replace is not repeated, so a run of three ';' shrinks only to two: "a@x;;;b@y;" becomes
        /// "a@x;;b@y". One trailing ';' is dropped and the result is lowercased.
        /// </summary>
        private string FixEmails(string sEmails)
        {
            sEmails = sEmails.Replace( ";;", ";");
            if (sEmails.EndsWith(";"))
                sEmails = sEmails.Remove(sEmails.Length -1);
            return sEmails.ToLower() ;
        }


        /// <summary>
        /// Returns the USER_ID values of a group's members; the standard GetUsersInRole is not
        /// supported.
        /// </summary>
        public string[] GetUsersInGroup(string groupName)
        {
            return FromDatatableToString(DAL.GetUsersInGroup(groupName, ApplicationUID, server).Tables[0], "USER_ID");
        }



        /// <summary>
        /// Role administration is not offered through the provider model; membership is written
        /// through AddUserToRole and AddUserToGroup above.
        /// </summary>
        public override void CreateRole(string roleName)
        {
            throw new NotSupportedException();
        }


        public override string[] GetUsersInRole(string roleName)
        {
            throw new NotSupportedException();
        }

        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
        {
            throw new NotSupportedException();
        }

        public override string[] FindUsersInRole(string roleName, string usernameToMatch)
        {
            throw new NotSupportedException();
        }

        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
        {
            throw new NotSupportedException();
        }

        public override bool RoleExists(string roleName)
        {
            throw new NotSupportedException();
        }

        public override void AddUsersToRoles(string[] usernames, string[] roleNames)
        {
            throw new NotSupportedException();
        }

        #region Private Methods
        /// <summary>
        /// Copies one column of every row into an array of the same length. An empty table yields
        /// an empty array, and DBNull values become empty strings.
        /// </summary>
        private string[] FromDatatableToString(DataTable dt, string ColumnName)
        {
            string[] results = new string[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                results[i] = dt.Rows[i][ColumnName].ToString();
            }
            return results;
        }
        #endregion

    }
}
