/*
 * Writes mail requests and reads mail types in the database named by the IMailConnectionString
 * configuration entry. AddEmailRecord packs its template parameters into XML with
 * GetParametersXML, runs EMAIL_ADD_MESSAGE through DBAccess and returns the new message ID from
 * the output parameter. GetEMailTypeByID returns the first table of EMAIL_TYPE_GET_BY_ID. If the
 * configuration entry is missing, ConnectionStrings returns null and reading its ConnectionString
 * throws before any database work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Xml;
using DalleTec.TheMatrix.Security;

namespace DalleTec.TheMatrix
{
    public class EmailDB
    {
        /// <summary>
        /// Both CREATION_DATE and SEND_DATE are set to DateTime.Now.
        /// </summary>
        public int AddEmailRecord(string em_User_Mail, string em_CC, string em_BCC, string em_Attach, Dictionary<string, string> parameters, int et_ID)
        {
            int pk = 0;
            DBAccess da = new DBAccess(ConfigurationManager.ConnectionStrings["IMailConnectionString"].ConnectionString);

            // The output parameter must stay the ninth entry, because the ID is read back at index
            // 8; pk is still 0 here and goes in as the size argument.
            SqlParameter[] cmdParams = {
           da.MakeinParameter("EM_USER_MAIL", SqlDbType.NVarChar  , em_User_Mail),
           da.MakeinParameter("EM_CC", SqlDbType.NVarChar, em_CC),
           da.MakeinParameter("EM_BCC", SqlDbType.NVarChar, em_BCC),
           da.MakeinParameter("EM_ATTACH", SqlDbType.NVarChar ,  em_Attach),
           da.MakeinParameter("ET_ID", SqlDbType.Int, et_ID),
           da.MakeinParameter("EM_PARAMETER_VALUES", SqlDbType.Xml , GetParametersXML(parameters) ),
           da.MakeinParameter("CREATION_DATE", SqlDbType.DateTime , DateTime.Now),
           da.MakeinParameter("SEND_DATE", SqlDbType.DateTime , DateTime.Now),
           da.MakeOutParameter("EM_ID", SqlDbType.Int, pk)
           };
            da.ExecuteNonQuery(CommandType.StoredProcedure, "EMAIL_ADD_MESSAGE", ref cmdParams);
            // The procedure sets Value by the time ExecuteNonQuery returns; unboxing to int throws
            // if it comes back as DBNull.
            pk = (int)cmdParams[8].Value;

            return pk;
        }

        /// <summary>
        /// Same as the overload above, except that SEND_DATE comes from sendDate while
        /// CREATION_DATE stays the current time.
        /// </summary>
        public int AddEmailRecord(string em_User_Mail, string em_CC, string em_BCC, string em_Attach, Dictionary<string, string> parameters, int et_ID , DateTime sendDate)
        {
            int pk = 0;
            DBAccess da = new DBAccess(ConfigurationManager.ConnectionStrings["IMailConnectionString"].ConnectionString);

            SqlParameter[] cmdParams = {
           da.MakeinParameter("EM_USER_MAIL", SqlDbType.NVarChar  , em_User_Mail),
           da.MakeinParameter("EM_CC", SqlDbType.NVarChar, em_CC),
           da.MakeinParameter("EM_BCC", SqlDbType.NVarChar, em_BCC),
           da.MakeinParameter("EM_ATTACH", SqlDbType.NVarChar ,  em_Attach),
           da.MakeinParameter("ET_ID", SqlDbType.Int, et_ID),
           da.MakeinParameter("EM_PARAMETER_VALUES", SqlDbType.Xml , GetParametersXML(parameters) ),
           da.MakeinParameter("CREATION_DATE", SqlDbType.DateTime , DateTime.Now),
           da.MakeinParameter("SEND_DATE", SqlDbType.DateTime , sendDate),
           da.MakeOutParameter("EM_ID", SqlDbType.Int, pk)
           };
            da.ExecuteNonQuery(CommandType.StoredProcedure, "EMAIL_ADD_MESSAGE", ref cmdParams);
            pk = (int)cmdParams[8].Value;

            return pk;
        }

        public DataTable GetEMailTypeByID(int TypeID)
        {
            DBAccess Data = new DBAccess(ConfigurationManager.ConnectionStrings["IMailConnectionString"].ConnectionString);
            Data.CommandText = "EMAIL_TYPE_GET_BY_ID";
            Data.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TypeID", TypeID));
            // Tables[0] assumes the procedure returns at least one result set.
            return Data.ExecuteDataSet().Tables[0];
        }
        /// <summary>
        /// Turns each key/value pair into a Params row with name and value columns, then serializes
        /// the DataSet. For example, {"code":"42"} becomes
        /// &lt;NewDataSet&gt;&lt;Params&gt;&lt;name&gt;code&lt;/name&gt;&lt;value&gt;42&lt;/value&gt;&lt;/Params&gt;&lt;/NewDataSet&gt;,
        /// with the root taking the DataSet's default name. A null dictionary throws in the loop.
        /// </summary>
        private string GetParametersXML(Dictionary<string, string> parameters)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add("Params");
            ds.Tables[0].Columns.Add("name");
            ds.Tables[0].Columns.Add("value");
            foreach (var item in parameters.Keys)
            {
                ds.Tables[0].Rows.Add(item, parameters[item]);
            }
            System.IO.StringWriter oStringWriter = new System.IO.StringWriter();
            ds.WriteXml(oStringWriter);
            return oStringWriter.ToString();
        }
    }
}
