/*
 * Wraps each security stored procedure of the role store in one static method. Every method builds
 * a new DBAccess for the chosen server, sets the procedure name, adds its named parameters and
 * runs it. The query methods return the whole DataSet filled by the procedure. The write and
 * membership methods instead read the procedure's integer return value and turn it into a bool.
 * Setting CommandText clears the command's parameters, so each method sets the name before adding
 * any parameter. Database exceptions reach the caller, because DBAccess swallows them only when
 * HandleExceptions is turned on, and it is never turned on here.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DalleTec.TheMatrix.Security
{
    /// <summary>
    /// Every data method is static and the class keeps no fields, so its Dispose has nothing to
    /// release.
    /// </summary>
    class DAL : IDisposable
    {
        /// <summary>
        /// Returns the roles of one user within one application; TheMatrixRoleProvider reads the
        /// FUNCTION_ID column of the first table as the role names.
        /// </summary>
        public static DataSet GetRolesForUser(string USER_ID, Guid APPLICATION_UID, TheMatrixRoleProvider.Servers server)
        {
            DBAccess du = new DBAccess(server);            
            du.CommandText = "SEC.SP_GET_ROLES_FOR_USER";
            du.Parameters.Add(new SqlParameter("@USER_ID", USER_ID));
            du.Parameters.Add(new SqlParameter("@APPLICATION_UID", APPLICATION_UID)); 
            return du.ExecuteDataSet();
        }

        public static DataSet GetAllRoles(Guid APPLICATION_UID, TheMatrixRoleProvider.Servers server)
        {
            DBAccess du = new DBAccess(server);
            du.CommandText = "SEC.SP_GET_ALL_ROLES";
            du.Parameters.Add(new SqlParameter("@APPLICATION_UID", APPLICATION_UID)); 
            return du.ExecuteDataSet();
        }

        /// <summary>
        /// Returns the members of a group. The provider reads both USER_ID and EMP_EMAIL from the
        /// first table of this result, so the procedure must return both columns.
        /// </summary>
        public static DataSet GetUsersInGroup(string GROUP_NAME, Guid APPLICATION_UID, TheMatrixRoleProvider.Servers server)
        {
            DBAccess du = new DBAccess(server);
            du.CommandText = "SEC.SP_GET_USERS_IN_ROLE";
            du.Parameters.Add(new SqlParameter("@APPLICATION_UID", APPLICATION_UID));
            du.Parameters.Add(new SqlParameter("@GROUP_NAME", GROUP_NAME)); 
            return du.ExecuteDataSet();
        }

        /// <summary>
        /// Lists the functions a group grants; GetUsersEmailsInGroupName pairs each row's
        /// FUNCTION_ID with every member of the group.
        /// </summary>
        public static DataSet GetFunctionByGroupName(string GROUP_NAME, Guid APPLICATION_UID, TheMatrixRoleProvider.Servers server)
        {
            DBAccess du = new DBAccess(server);
            du.CommandText = "SEC.FUNCTION_GET_BY_GROUP_NAME";
            du.Parameters.Add(new SqlParameter("@APPLICATION_UID", APPLICATION_UID));
            du.Parameters.Add(new SqlParameter("@GROUP_NAME", GROUP_NAME));
            return du.ExecuteDataSet();
        }
    
        public static DataSet GetUsersInRoleName(string FUNCTION_ID, Guid APPLICATION_UID, TheMatrixRoleProvider.Servers server)
        {
            DBAccess du = new DBAccess(server);
            du.CommandText = "SEC.SP_GET_USERS_IN_FUNCTIONByName";
            du.Parameters.Add(new SqlParameter("@APPLICATION_UID", APPLICATION_UID)); 
		    du.Parameters.Add(new SqlParameter("@FUNCTION_ID", FUNCTION_ID));
            return du.ExecuteDataSet();
        }

        /// <summary>
        /// Same shape as GetUsersInRoleName, but this procedure also returns replacement users,
        /// whose addresses the provider merges into the same list.
        /// </summary>
        public static DataSet GetUsersAndReplInRoleName(string FUNCTION_ID, Guid APPLICATION_UID, TheMatrixRoleProvider.Servers server)
        {
            DBAccess du = new DBAccess(server);
            du.CommandText = "SEC.SP_GET_USERS_AND_REPL_IN_FUNCTIONByName";
            du.Parameters.Add(new SqlParameter("@APPLICATION_UID", APPLICATION_UID));
            du.Parameters.Add(new SqlParameter("@FUNCTION_ID", FUNCTION_ID));
            return du.ExecuteDataSet();
        }
        
        /// <summary>
        /// Returns the replacements of one user for one function. The square brackets are SQL
        /// Server name quoting, so the procedure is looked up as SEC.SP_GET_REPL_IN_FUNCTIONByName.
        /// </summary>
        public static DataSet GetUserReplForFunction(String USER_ID, String FUNCTION_ID, Guid APPLICATION_UID, TheMatrixRoleProvider.Servers server)
        {
            DBAccess du = new DBAccess(server);
            du.CommandText = "SEC.[SP_GET_REPL_IN_FUNCTIONByName]";
            du.Parameters.Add(new SqlParameter("@USER_ID", USER_ID));
            du.Parameters.Add(new SqlParameter("@APPLICATION_UID", APPLICATION_UID));
            du.Parameters.Add(new SqlParameter("@FUNCTION_ID", FUNCTION_ID));
            return du.ExecuteDataSet();
        }

        /// <summary>
        /// Reverse lookup: goes from a replacement's ID to the users it stands in for, and the
        /// provider reads the USER_ID column.
        /// </summary>
        public static DataSet GetOriginalForReplForFunction(String REPL_ID, String FUNCTION_ID, Guid APPLICATION_UID, TheMatrixRoleProvider.Servers server)
        {
            DBAccess du = new DBAccess(server);
            du.CommandText = "SEC.[SP_GET_ORIGIONAL_FORRepl_IN_FUNCTIONByName]";
            du.Parameters.Add(new SqlParameter("@REPL_ID", REPL_ID));
            du.Parameters.Add(new SqlParameter("@APPLICATION_UID", APPLICATION_UID));
            du.Parameters.Add(new SqlParameter("@FUNCTION_ID", FUNCTION_ID));
            return du.ExecuteDataSet();
        }

        /// <summary>
        /// Reads the procedure's RETURN code through a ReturnValue parameter. SqlClient binds
        /// stored-procedure parameters by name, so the order of the Add calls does not matter.
        /// </summary>
        public static bool IsUserInRole(string USER_ID, string FUNCTION_ID, Guid APPLICATION_UID, TheMatrixRoleProvider.Servers server)
        {
            DBAccess du = new DBAccess(server);
            du.CommandText = "SEC.SP_IS_USER_IN_ROLE";
            du.Parameters.Add(new SqlParameter("@USER_ID", USER_ID));
            du.Parameters.Add(new SqlParameter("@FUNCTION_ID", FUNCTION_ID));
            du.Parameters.Add(new SqlParameter("@APPLICATION_UID", APPLICATION_UID));

            SqlParameter RETURN_VALUE = new SqlParameter();
            RETURN_VALUE.ParameterName = "@RETURN_VALUE";
            RETURN_VALUE.Direction = System.Data.ParameterDirection.ReturnValue;
            du.Parameters.Add(RETURN_VALUE);
            du.ExecuteNonQuery();


            // The value is filled only after ExecuteNonQuery has run. Any non-zero code counts as
            // membership: 1 or -1 gives true, and only 0 gives false.
            if ((int)RETURN_VALUE.Value == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Adds one user to one function. The bool mirrors the procedure's return code as in
        /// IsUserInRole; TheMatrixRoleProvider.AddUserToRole does not pass it on.
        /// </summary>
        public static bool AddUserToRole(string USER_ID, string FUNCTION_ID, Guid APPLICATION_UID, TheMatrixRoleProvider.Servers server)
        {
            DBAccess du = new DBAccess(server);
            du.CommandText = "SEC.SP_ADD_USER_TO_ROLE";
            du.Parameters.Add(new SqlParameter("@USER_ID", USER_ID));
            du.Parameters.Add(new SqlParameter("@FUNCTION_ID", FUNCTION_ID));
            du.Parameters.Add(new SqlParameter("@APPLICATION_UID", APPLICATION_UID));
            SqlParameter RETURN_VALUE = new SqlParameter();
            RETURN_VALUE.ParameterName = "@RETURN_VALUE";
            RETURN_VALUE.Direction = System.Data.ParameterDirection.ReturnValue;
            du.Parameters.Add(RETURN_VALUE);
            du.ExecuteNonQuery();
            if ((int)RETURN_VALUE.Value == 0)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Group counterpart of AddUserToRole; it passes the group name in place of a function ID
        /// and reads the return code the same way.
        /// </summary>
        public static bool AddUserToGroup(string USER_ID, string GROUP_NAME, Guid APPLICATION_UID, TheMatrixRoleProvider.Servers server)
        {
            DBAccess du = new DBAccess(server);
            du.CommandText = "SEC.SP_ADD_USER_TO_GROUP";
            du.Parameters.Add(new SqlParameter("@USER_ID", USER_ID));
            du.Parameters.Add(new SqlParameter("@GROUP_NAME", GROUP_NAME));
            du.Parameters.Add(new SqlParameter("@APPLICATION_UID", APPLICATION_UID));
            SqlParameter RETURN_VALUE = new SqlParameter();
            RETURN_VALUE.ParameterName = "@RETURN_VALUE";
            RETURN_VALUE.Direction = System.Data.ParameterDirection.ReturnValue;
            du.Parameters.Add(RETURN_VALUE);
            du.ExecuteNonQuery();
            if ((int)RETURN_VALUE.Value == 0)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Stores a user's name and title; unlike the other calls it takes no application ID.
        /// </summary>
        public static bool AddExtendedUser(string USER_ID, String EMP_NAME, String TITLE_NAME, TheMatrixRoleProvider.Servers server)
        {
            DBAccess du = new DBAccess(server);
            du.CommandText = "SEC.USERS_EXTERNAL_ADD";
            du.Parameters.Add(new SqlParameter("@USER_ID", USER_ID));
            du.Parameters.Add(new SqlParameter("@EMP_NAME", EMP_NAME));
            du.Parameters.Add(new SqlParameter("@TITLE_NAME", TITLE_NAME));
            SqlParameter RETURN_VALUE = new SqlParameter();
            RETURN_VALUE.ParameterName = "@RETURN_VALUE";
            RETURN_VALUE.Direction = System.Data.ParameterDirection.ReturnValue;
            du.Parameters.Add(RETURN_VALUE);
            du.ExecuteNonQuery();
            if ((int)RETURN_VALUE.Value == 0)
                return false;
            else
                return true;
        }


        public void Dispose()
        {
        }
    }
}
