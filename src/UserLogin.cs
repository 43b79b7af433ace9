/*
 * Performs account queries and updates over ConnectionShopinfo: checking a user name and password,
 * reading a user's row, stamping the last login time, setting a shop's service end time and
 * logging a login in ActivityUser. Each method opens its own connection under a using declaration.
 * Query failures are logged to the Error table and turned into 0 or null. Several methods call
 * Open before their try, so a failure there reaches the caller.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace DAL
{
    public class UserLogin
    {
        #region 判断用户名和密码是否正确
        /// <summary>
        /// 判断用户名和密码是否正确
        /// </summary>
        public int CheckUser(string name, string password)
        {
            try
            {
                using SqlConnection MyConnection = new SqlConnection(SQLHelper.Sqlserver.ConnectionShopinfo);
                MyConnection.Open();
                using (SqlCommand MyCommand = MyConnection.CreateCommand())
                {
                    // Counts rows matching name and password where IsDelete is "0". A positive
                    // count means a match. 0 means either no match or a logged error, and the
                    // caller cannot tell which.
                    MyCommand.CommandText = "select count(*) from UserInfo where UserName=@usename and UserPwd=@password and IsDelete=@delete";
                    MyCommand.Parameters.Add(new SqlParameter("usename", name));
                    MyCommand.Parameters.Add(new SqlParameter("password", password));
                    MyCommand.Parameters.Add(new SqlParameter("delete", "0"));
                    int recordCount = Convert.ToInt32(MyCommand.ExecuteScalar());
                    MyConnection.Close();
                    return recordCount;
                }
            }
            catch (Exception error)
            {
                ErrorRecord inputInformation = new ErrorRecord();
                // Only the error message is logged here, with an empty SQL text.
                inputInformation.InsertError(error.Message, "", System.DateTime.Now);
                return 0;
            }
        }
        #endregion

        #region 获取用户信息
        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="username"></param>
        public DataSet GetUserInfo(string username)
        {
            using SqlConnection conn = new SqlConnection(SQLHelper.Sqlserver.ConnectionShopinfo);

            conn.Open();
            string sql = "select * from UserInfo where UserName=@username";

            try
            {
                SqlCommand cmd = new SqlCommand(sql, conn);
                // A null username is sent as the empty string. The result holds every matching
                // UserInfo row, or null on failure.
                cmd.Parameters.AddWithValue("@username", username ?? "");
                DataSet ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds);
                conn.Close();
                return ds;

            }

            catch (Exception error)
            {
                ErrorRecord inputInformation = new ErrorRecord();
                inputInformation.InsertError(error.Message, sql, System.DateTime.Now);
                return null;
            }
        }
        #endregion

        #region 录入登陆时间
        public long UpdateUserLoginTime(long userid)
        {
            long value;
            using SqlConnection conn = new SqlConnection(SQLHelper.Sqlserver.ConnectionShopinfo);

            conn.Open();
            // The "s" format writes local time as yyyy-MM-ddTHH:mm:ss regardless of culture. The
            // method returns the rows updated, or 0 on a logged failure.
            string sql = "update UserInfo set LastLoginTime='" + System.DateTime.Now.ToString("s") + "' where UserId=" + userid;
            try
            {
                value = SQLHelper.Sqlserver.ExecuteSql(sql, conn);
                conn.Close();
                return value;
            }
            catch (Exception error)
            {
                ErrorRecord inputInformation = new ErrorRecord();
                inputInformation.InsertError(error.Message, sql, System.DateTime.Now);
                return 0;
            }
        }
        #endregion

        #region 录入客户的店铺服务终止日期
        public long UpdateShopLastServiceTime(long shopid, DateTime date)
        {
            long value;
            using SqlConnection conn = new SqlConnection(SQLHelper.Sqlserver.ConnectionShopinfo);

            conn.Open();
            // date goes into the SQL text through DateTime's default ToString, which follows the
            // current culture, unlike the "s" format used for login times. The method returns the
            // rows updated, or 0 on failure.
            string sql = "update ShopList set LastServiceTime='" + date + "' where ShopId=" + shopid;

            try
            {
                value = SQLHelper.Sqlserver.ExecuteSql(sql, conn);
                conn.Close();
                return value;
            }
            catch (Exception error)
            {
                ErrorRecord inputInformation = new ErrorRecord();
                inputInformation.InsertError(error.Message, sql, System.DateTime.Now);
                return 0;
            }
        }
        #endregion

        #region 保存登陆活动记录
        public long InsertActivityUser(long userid, string ip)
        {
            long value;
            using SqlConnection conn = new SqlConnection(SQLHelper.Sqlserver.ConnectionShopinfo);
            conn.Open();
            // userid and the current time go into the SQL text, and the ip goes in as a parameter
            // where null becomes empty. LoginType is always '0'.
            string sql = "insert into ActivityUser(UserId,LoginTime,LoginIP,LoginType) values(" + userid + ",'" + System.DateTime.Now.ToString("s") + "',@ip,'0')";

            try
            {
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@ip", ip ?? "");
                // Returns 1 when the row is inserted. A failure is logged and gives 0.
                value = cmd.ExecuteNonQuery();

                return value;

            }
            catch (Exception error)
            {
                ErrorRecord inputInformation = new ErrorRecord();
                inputInformation.InsertError(error.Message, sql, System.DateTime.Now);
                return 0;
            }
        }
        #endregion

    }
}
