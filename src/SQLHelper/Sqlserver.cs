/*
 * Reads two connection strings from the application configuration when the class is first used,
 * and runs SQL text on a connection that the caller has already opened and still owns. Query fills
 * a DataSet and ExecuteSql returns the affected row count. A missing key makes ConnectionStrings
 * return null, so first use fails inside the static initializer.
 */
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace SQLHelper
{
    /// <summary>
    /// SQL Server 数据库访问
    /// </summary>
    public static class Sqlserver
    {
        /// <summary>
        /// 公共数据库连接字符串
        /// </summary>
        public static readonly string connectionString = ConfigurationManager.ConnectionStrings["connectionString"].ConnectionString;

        /// <summary>
        /// 店铺信息数据库连接字符串
        /// </summary>
        public static readonly string ConnectionShopinfo = ConfigurationManager.ConnectionStrings["ConnectionShopinfo"].ConnectionString;

        /// <summary>
        /// 执行查询语句，返回DataSet
        /// </summary>
        /// <param name="SQLString">查询语句</param>
        /// <param name="connection">已打开的连接</param>
        /// <returns>DataSet</returns>
        public static DataSet Query(string SQLString, SqlConnection connection)
        {
            DataSet ds = new DataSet();
            using (SqlDataAdapter adapter = new SqlDataAdapter(SQLString, connection))
            {
                // The filled table is named ds and is Tables[0] of the new set. The SQL text runs
                // as given, with no parameters.
                adapter.Fill(ds, "ds");
            }
            return ds;
        }

        /// <summary>
        /// 执行SQL语句，返回影响的记录数
        /// </summary>
        /// <param name="SQLString">SQL语句</param>
        /// <param name="connection">已打开的连接</param>
        /// <returns>影响的记录数</returns>
        public static long ExecuteSql(string SQLString, SqlConnection connection)
        {
            using (SqlCommand cmd = new SqlCommand(SQLString, connection))
            {
                // ExecuteNonQuery's int count is widened to long; for a select it gives -1.
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
