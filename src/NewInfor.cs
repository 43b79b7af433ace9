/*
 * Reads the newest News entries over ConnectionShopinfo, newest UpdateTime first. Rows with
 * Using=1 are returned as news (six) and rows with Using=2 as help items (four).
 */
using System.Data;
using System.Data.SqlClient;

namespace DAL
{
    /// <summary>
    /// 获取最新前6条数据
    /// TOP 6
    /// </summary>
    public class NewInfor
    {
        #region 获取最新前6条数据
        /// <summary>
        /// 获取最新前6条数据
        /// </summary>
        /// <returns></returns>
        public DataSet GetNewList()
        {
            // The table is qualified with database and schema, so it resolves to UserData whatever
            // the connection's default database is.
            string sql = "select TOP 6 * from [UserData].[dbo].[News] where Using=1 order by UpdateTime desc";
            using SqlConnection conn = new SqlConnection(SQLHelper.Sqlserver.ConnectionShopinfo);
            conn.Open();
            // Neither method has a catch, so query errors go to the caller. The using declaration
            // still disposes the connection.
            DataSet ds = SQLHelper.Sqlserver.Query(sql, conn);
            conn.Close();
            return ds;

        }
        #endregion

        #region 获取最新前4条帮助
        /// <summary>
        /// 获取最新前4条帮助
        /// </summary>
        /// <returns></returns>
        public DataSet GetHelpList()
        {
            string sql = "select TOP 4 * from [UserData].[dbo].[News] where Using=2 order by UpdateTime desc";
            using SqlConnection conn = new SqlConnection(SQLHelper.Sqlserver.ConnectionShopinfo);
            conn.Open();
            DataSet ds = SQLHelper.Sqlserver.Query(sql, conn);
            conn.Close();
            return ds;
        }
        #endregion
    }
}
