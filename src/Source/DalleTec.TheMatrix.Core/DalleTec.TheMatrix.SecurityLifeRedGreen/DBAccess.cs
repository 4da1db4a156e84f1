/*
 * Thin ADO.NET helper around one SqlCommand that targets stored procedures unless a caller passes
 * another CommandType. A constructor picks the connection; callers then set CommandText, which
 * clears old parameters, and add new ones. Most Execute methods open the connection, run the
 * command and close it again. ExecuteDataSet leaves opening and closing to SqlDataAdapter.Fill,
 * and ExecuteReader leaves the connection open until the returned reader is closed. With
 * HandleExceptions set, most Execute methods store the error message in LastError and return null
 * or -1; by default they rethrow.
 */
using System;

using System.Configuration;
using System.Data;
using System.Data.SqlClient;


namespace DalleTec.TheMatrix.Security
{
    class DBAccess:IDisposable
    {
         /// <summary>
         /// Built-in fallback connection strings for the Red and Life servers; a configured
         /// connection string with the matching name takes precedence over them.
         /// </summary>
         const string C_CONNECTION_STRING_RED = "Data Source=10.2.224.15,1436;Initial Catalog=TheMatrix;UID=;PWD=";
         const string C_CONNECTION_STRING_LIFE = "Data Source=10.2.8.42,1436;Initial Catalog=TheMatrix;UID=<user>;PWD=<password>";

        /// <summary>
        /// The single command of this instance. Every Execute call reuses it and its connection, so
        /// an instance runs one command at a time.
        /// </summary>
        IDbCommand cmd = new SqlCommand();
        /// <summary>
        /// Off by default, so errors propagate. When on, the Execute methods that check it record
        /// exc.Message and return their default value.
        /// </summary>
        Boolean handleErrors = false;
        string strLastError = "";
        
        
        //constructor
        public DBAccess(TheMatrixRoleProvider.Servers  server)
        {
            string strConnectionString = string.Empty;
            // The enum picks a built-in string first; Green has no case here, so for Green only a
            // configuration entry supplies the connection.
            switch (server)
            {
                case TheMatrixRoleProvider.Servers.Life:
                    strConnectionString = C_CONNECTION_STRING_LIFE;
                    break;
                case TheMatrixRoleProvider.Servers.Red:
                    strConnectionString = C_CONNECTION_STRING_RED;
                    break;
            }
            // A connectionStrings entry named "TheMatrix" plus the enum name overrides the
            // built-in value; for example, Servers.Red looks for "TheMatrixRed".
            if (ConfigurationManager.ConnectionStrings["TheMatrix" + server] != null)
                strConnectionString = ConfigurationManager.ConnectionStrings["TheMatrix" + server].ConnectionString;



            // The connection is only created here; each Execute call opens it, or the adapter does
            // in ExecuteDataSet.
            SqlConnection objSqlConnection = new SqlConnection(strConnectionString);

            //assign the connection to the command
            cmd.Connection = objSqlConnection;
            cmd.CommandType = CommandType.StoredProcedure;

        }

        /// <summary>
        /// Used by callers that bring their own connection string, such as EmailDB; no server
        /// lookup or configuration override happens here.
        /// </summary>
        public DBAccess(String ConnectionString)
        {
           
            SqlConnection objSqlConnection = new SqlConnection(ConnectionString);

            //assign the connection to the command
            cmd.Connection = objSqlConnection;
            cmd.CommandType = CommandType.StoredProcedure;

        }


        //execute reader
        public IDataReader ExecuteReader()
        {
            IDataReader reader = null;
            try
            {
                Open();

                // CloseConnection ties the connection to the reader: it stays open after this
                // method returns and closes only when the caller closes or disposes the reader.
                reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception exc)
            {
                // When the error is swallowed, this method returns null, so a caller using
                // HandleExceptions must check for a null reader and read LastError.
                if (handleErrors)
                    strLastError = exc.Message;
                else
                    throw;
                
            }
            catch
            {
                throw;
            }

            return reader;
        }
        public IDataReader ExecuteReader(String commandtext)
        {
            IDataReader reader = null;
            try
            {
                // Sets the text directly on the command, bypassing the CommandText property, so
                // parameters added earlier are kept.
                cmd.CommandText = commandtext;
                reader = ExecuteReader();
            }
            catch (Exception exc)
            {
                if (handleErrors)
                    strLastError = exc.Message;
                else
                    throw;
               
            }
            catch
            {
                throw;
            }

            return reader;
        }


        //execute scalar
        public Object ExecuteScalar()
        {
            Object returnValue = null;

            try
            {
                Open();
                // Returns the first column of the first row, or null when the result set is empty.
                returnValue = cmd.ExecuteScalar();
                Close();

            }
            catch (Exception exc)
            {
                if (handleErrors)
                    strLastError = exc.Message;
                else
                    throw;
               
            }
            catch
            {
                throw;
            }

            return returnValue;
        }
        public Object ExecuteScalar(String commandtext)
        {
            Object returnValue = null;

            try
            {
                cmd.CommandText = commandtext;
                returnValue = ExecuteScalar();
            }
            catch (Exception exc)
            {
                if (handleErrors)
                    strLastError = exc.Message;
                else
                    throw;
                
            }
            catch
            {
                throw;
            }

            return returnValue;
        }



        //execute non query
        public int ExecuteNonQuery()
        {

            // -1 is also what callers get when HandleExceptions swallows an error, so it cannot be
            // told apart from a command that itself reports -1 rows.
            int returnValue = -1;

            try
            {
                Open();

                // For stored procedures, return-value and output parameters are filled once this
                // call completes; this is how DAL reads @RETURN_VALUE.
                returnValue = cmd.ExecuteNonQuery();
                Close();

            }
            catch (Exception exc)
            {
                if (handleErrors)
                    strLastError = exc.Message;
                else
                    throw;
            }
            catch
            {
                throw;
            }
            return returnValue;
        }

        public int ExecuteNonQuery(String commandtext)
        {

            int returnValue = -1;

            try
            {
                cmd.CommandText = commandtext;
                returnValue = ExecuteNonQuery();

            }
            catch (Exception exc)
            {
                if (handleErrors)
                    strLastError = exc.Message;
                else
                    throw;
               
            }
            catch
            {
                throw;
            }
            return returnValue;
        }

        /// <summary>
        /// Ignores HandleExceptions and always rethrows. The CommandType taken from the argument
        /// stays on the command for later calls. The array is only read: output values come back
        /// through the same SqlParameter objects, whose Value the caller reads afterwards.
        /// </summary>
        public int ExecuteNonQuery(CommandType cmdType, string query, ref SqlParameter[] cmdParams)
        {
            cmd.CommandType = cmdType;
            cmd.CommandText = query;
            // Parameters are appended to whatever the command already holds, because nothing here
            // clears the collection.
            foreach (SqlParameter Param in cmdParams)
            {
                cmd.Parameters.Add(Param);
            }
            try
            {
                Open();
                int rowsAffected = cmd.ExecuteNonQuery();
                Close();
                return rowsAffected;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Closes the connection when ExecuteNonQuery throws before Close runs; after a
                // successful call the connection is already closed and the check skips it.
                if (cmd.Connection.State != System.Data.ConnectionState.Closed)
                    cmd.Connection.Close();
            }

        }


        //execute dataset
        public DataSet ExecuteDataSet()
        {
            SqlDataAdapter da = null;
            DataSet ds = null;

            try
            {
                da = new SqlDataAdapter();
                // The cast holds because cmd is always created as a SqlCommand.
                da.SelectCommand = (SqlCommand)cmd;

                ds = new DataSet();
                // Fill opens the connection itself when it is closed and closes it afterwards, so
                // no Open or Close is needed here. Each result set of the procedure becomes one
                // table, with Tables[0] the first.
                da.Fill(ds);

            }
            catch (Exception exc)
            {
                if (handleErrors)
                    strLastError = exc.Message;
                else
                    throw;
                
            }
            catch
            {
                throw;
            }

            // Null when an error was swallowed under HandleExceptions.
            return ds;

        }

        public DataSet ExecuteDataSet(String commandtext)
        {

            DataSet ds = null;
            try
            {
                cmd.CommandText = commandtext;
                ds = ExecuteDataSet();
            }
            catch (Exception exc)
            {
                if (handleErrors)
                    strLastError = exc.Message;
                else
                    throw;
            }
            catch
            {
                throw;
            }
            return ds;
        }



        public String CommandText
        {
            set
            {
                cmd.CommandText = value;
                // Setting the text clears all parameters, so callers must set CommandText first
                // and add parameters after it; reversing the order would drop them.
                cmd.Parameters.Clear();
            }
            get
            {
                return cmd.CommandText;
            }
        }

        /// <summary>
        /// Exposes the command's live collection; anything added here goes straight onto cmd.
        /// </summary>
        public IDataParameterCollection Parameters
        {
            get
            {
                return cmd.Parameters;
            }
        }


        public void AddParameter(String paramname, Object paramvalue)
        {
            SqlParameter para = new SqlParameter(paramname, paramvalue);
            cmd.Parameters.Add(para);
        }

        public void AddParameter(IDataParameter param)
        {
            cmd.Parameters.Add(param);
        }
        
        // private methods
        private void Open()
        {
            // SqlConnection.Open throws InvalidOperationException if the connection is already
            // open, for example while a reader from ExecuteReader is still open on it.
            cmd.Connection.Open();
        }
        private void Close()
        {

            cmd.Connection.Close();
        }

        public Boolean HandleExceptions
        {
            get
            {
                return handleErrors;
            }
            set
            {  
               handleErrors = value;
            }

        }

        public string LastError
        {
            // Holds only the message of the most recent swallowed error; nothing resets it after a
            // later successful call.
            get { return strLastError; }

        }



        public void Dispose()
        {
            cmd.Dispose();
        }
        /// <summary>
        /// Input parameter with an explicit type and size; the value is assigned after
        /// construction.
        /// </summary>
        public SqlParameter MakeinParameter(string ParameterName, SqlDbType ParameterType, int ParameterSize, object ParameterValue)
        {
            SqlParameter inParameter = new SqlParameter(ParameterName, ParameterType, ParameterSize);
            inParameter.Value = ParameterValue;
            return inParameter;
        }

        public SqlParameter MakeinParameter(string ParameterName, object ParameterValue)
        {
            // SqlParameter infers the database type from the value.
            SqlParameter inParameter = new SqlParameter(ParameterName, ParameterValue);
            return inParameter;
        }

        public SqlParameter MakeinParameter(string ParameterName, SqlDbType ParameterType, object ParameterValue)
        {
            SqlParameter inParameter = new SqlParameter(ParameterName, ParameterType);
            inParameter.Value = ParameterValue;
            return inParameter;
        }
        /// <summary>
        /// Output parameter with no value; the procedure fills Value, which the caller reads after
        /// execution.
        /// </summary>
        public SqlParameter MakeOutParameter(string ParameterName, SqlDbType ParameterType, int ParameterSize)
        {
            SqlParameter outParameter = new SqlParameter(ParameterName, ParameterType, ParameterSize);
            outParameter.Direction = ParameterDirection.Output;
            return outParameter;
        }

        public SqlParameter MakeOutParameter(string ParameterName, SqlDbType ParameterType)
        {
            SqlParameter outParameter = new SqlParameter(ParameterName, ParameterType);
            outParameter.Direction = ParameterDirection.Output;
            return outParameter;
        }

        /// <summary>
        /// Return-value parameter that receives the procedure's RETURN code; DAL builds the same
        /// kind of parameter inline instead.
        /// </summary>
        public SqlParameter MakeReturnParameter(string ParameterName, SqlDbType ParameterType, int ParameterSize)
        {
            SqlParameter outParameter = new SqlParameter(ParameterName, ParameterType, ParameterSize);
            outParameter.Direction = ParameterDirection.ReturnValue;
            return outParameter;
        }

        public SqlParameter MakeReturnParameter(string ParameterName, SqlDbType ParameterType)
        {
            SqlParameter outParameter = new SqlParameter(ParameterName, ParameterType);
            outParameter.Direction = ParameterDirection.ReturnValue;
            return outParameter;
        }

    }
}
