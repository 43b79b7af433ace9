/*
 * Reads every ServerConfig row with Mark=1 over the main connection string. The using declaration
 * disposes the connection after Query returns, and any failure is rethrown to the caller.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace DAL
{
    public class GetPublicConnectionString
    {
        /// <summary>
        /// 分配服务器----获取公共连接字符串
        /// </summary>
        public DataSet GetConnection()
        {
            try
            {
                string sql = "select * from ServerConfig where Mark=1";
                using SqlConnection conn_sql = new SqlConnection(SQLHelper.Sqlserver.connectionString); 
                conn_sql.Open();
                return SQLHelper.Sqlserver.Query(sql, conn_sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
