/*
 * Reads the newest row of the Version table for one IsFile value over the main connection string.
 * A failed query is logged through ErrorRecord and returned as null.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace DAL
{
    public class ClientUpdate
    {
        public DataSet GetLastVersion(int IsFile)
        {
            using SqlConnection conn = new SqlConnection(SQLHelper.Sqlserver.connectionString);
            conn.Open();
            // IsFile is an int, so it is written straight into the SQL text. Sorting by UpdateTime
            // descending and taking top 1 picks the latest entry. Open runs before the try, so a
            // connection failure reaches the caller instead of returning null.
            string sql = "select top 1 * from Version where IsFile=" + IsFile + " order by UpdateTime desc";
            try
            {
                DataSet ds = SQLHelper.Sqlserver.Query(sql, conn);
                conn.Close();
                return ds;
            }
            catch (Exception error)
            {
                ErrorRecord inputInformation = new ErrorRecord();
                inputInformation.InsertError(error.Message, sql, System.DateTime.Now);
                conn.Close();
                return null;
            }
        }
    }
}
