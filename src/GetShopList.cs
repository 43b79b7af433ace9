/*
 * Reads and writes shop records and print settings in SQL Server. Each public method opens its own
 * SqlConnection, builds a SQL string by concatenation, runs it through Sqlserver.Query or
 * Sqlserver.ExecuteSql and closes the connection. Text values pass through EscapeSql, and numbers
 * are appended directly. Shop reads go from GetShopLists or GetSingleShopInfo to a row-mapping
 * helper, which also looks up the shop's ServerConfig row and builds a second connection string
 * with GetConnectionString. Most failures are logged through ErrorRecord.InsertError and returned
 * as null or 0 instead of thrown. In PrintInfo the Flag column separates sender info (1),
 * per-company field positions (2), the last waybill number per company (3) and the default tab
 * index (5).
 */
using System;
using System.Collections.Generic;
using System.Text;
using Model;
using SQLHelper; 
using System.Data.SqlClient;
using System.Data;
using DAL.Custom;

namespace DAL
{
    /// <summary>
    /// 获取淘宝店铺列表
    /// </summary>
    public class GetShopList
    { 
        #region GetShopLists 获取淘宝店铺列表
        /// <summary>
        /// 获取淘宝店铺列表
        /// </summary>
        /// <returns></returns>
        public List<ShopInfo> GetShopLists( long userid )
        {
            // Open sits before the try, so a failure to connect is not logged here and reaches the
            // caller as an exception.
            SqlConnection conn = new SqlConnection(Sqlserver.ConnectionShopinfo);
            conn.Open();
            // userid is a long, so only digits are appended. For example, 42 gives "select * from
            // ShopList where UserId=42 and IsDelete=0". Rows whose IsDelete is not 0 are left out.
            string sql = "select * from ShopList where UserId=" + userid + " and IsDelete=0";
            DataSet dt;
            try
            {
                dt = Sqlserver.Query(sql, conn);
                // The connection is closed before mapping because TakeDataToList opens its own
                // connections, one per row, for the ServerConfig lookups.
                conn.Close();
                // A user with no shops gets an empty list. A row that fails to map is logged and
                // left out, so the list can be shorter than the query result.
                return TakeDataToList(dt);
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message, sql, DateTime.Now);
                if (conn != null)
                {
                    conn.Close();
                }
                // null means the query itself failed, which callers can tell apart from an empty
                // list for a user with no shops.
                return null;
            }
        }
        #endregion

        //将查出的DataSet转为ShopInfo集合
        #region TakeDataToList 将转换为集合
        /// <summary>
        /// 将转换为集合
        /// </summary>
        /// <param name="dt"></param>
        /// <returns>淘宝店铺列表</returns>
        private List<ShopInfo> TakeDataToList(DataSet dt)
        {
            // Rows are mapped into this list one at a time, and only fully mapped rows are added.
            List<ShopInfo> list=new List<ShopInfo>();
            // Each row has its own try/catch, so one bad row is logged and skipped without losing
            // the rows after it.
            for (int i = 0; i < dt.Tables[0].Rows.Count; i++)
            {
                try
                {
                    ShopInfo Info = new ShopInfo();
                    // A NULL column becomes DBNull, whose ToString is an empty string. long.Parse
                    // then throws, and the whole row is dropped through the outer catch.
                    Info.shopid = long.Parse(dt.Tables[0].Rows[i]["ShopId"].ToString());
                    Info.userid = long.Parse(dt.Tables[0].Rows[i]["UserId"].ToString());
                    Info.shopname = dt.Tables[0].Rows[i]["ShopName"].ToString();
                    Info.shopType = int.Parse(dt.Tables[0].Rows[i]["ShopType"].ToString());
                    Info.appkey = dt.Tables[0].Rows[i]["App_key"].ToString();
                    Info.app_secret = dt.Tables[0].Rows[i]["App_secret"].ToString();
                    Info.sessionkey = dt.Tables[0].Rows[i]["UserSession"].ToString();
                    Info.ShopUrl = dt.Tables[0].Rows[i]["ShopUrl"].ToString();
                    // LastLocation is written by UpdateLastLocation. A NULL here drops the row,
                    // like the other int.Parse columns.
                    Info.LastLocation = int.Parse(dt.Tables[0].Rows[i]["LastLocation"].ToString());
                    Info.allowauth = int.Parse(dt.Tables[0].Rows[i]["AllowAuthorization"].ToString());
                    // DBNull.ToString gives an empty string, so a NULL date column skips the parse
                    // and leaves AuthorizeTime at its default. The same rule applies to the date
                    // checks below.
                    if (dt.Tables[0].Rows[i]["AuthorizeTime"].ToString() != null && dt.Tables[0].Rows[i]["AuthorizeTime"].ToString() != "")
                    {
                        // DateTime.Parse uses the current culture. Text it cannot read throws and
                        // drops the row.
                        Info.AuthorizeTime = DateTime.Parse(dt.Tables[0].Rows[i]["AuthorizeTime"].ToString());
                    }
                    if (dt.Tables[0].Rows[i]["ExpiredTime"].ToString() != null && dt.Tables[0].Rows[i]["ExpiredTime"].ToString() != "")
                    {
                        Info.ExpiredTime = DateTime.Parse(dt.Tables[0].Rows[i]["ExpiredTime"].ToString());
                    }
                    if (dt.Tables[0].Rows[i]["ServiceStartTime"].ToString() != null && dt.Tables[0].Rows[i]["ServiceStartTime"].ToString() != "")
                    {
                        Info.ServiceStartTime = DateTime.Parse(dt.Tables[0].Rows[i]["ServiceStartTime"].ToString());
                    }
                    if (dt.Tables[0].Rows[i]["ServiceEndTime"].ToString() != null && dt.Tables[0].Rows[i]["ServiceEndTime"].ToString() != "")
                    {
                        Info.ServiceEndTime = DateTime.Parse(dt.Tables[0].Rows[i]["ServiceEndTime"].ToString());
                    }
                    if (dt.Tables[0].Rows[i]["LastServiceTime"].ToString() != null && dt.Tables[0].Rows[i]["LastServiceTime"].ToString() != "")
                    {
                        Info.LastServiceTime = DateTime.Parse(dt.Tables[0].Rows[i]["LastServiceTime"].ToString());
                    }
                    // ServiceMeal and SerId must both hold integers. SerId also chooses the
                    // ServerConfig row used below.
                    Info.ServiceMeal = int.Parse(dt.Tables[0].Rows[i]["ServiceMeal"].ToString());
                    Info.ServerId = int.Parse(dt.Tables[0].Rows[i]["SerId"].ToString());
                    // The DataMemory instance is used only to decrypt TBPassword further down.
                    DataMemory Memory = new DataMemory();
                    Info.TBAccount = dt.Tables[0].Rows[i]["TBAccount"].ToString();
                    // StorageSyn has its own try, so a NULL or non-numeric value becomes 0 instead
                    // of dropping the row.
                    try
                    {
                        Info.Is_Syn = int.Parse(dt.Tables[0].Rows[i]["StorageSyn"].ToString());
                    }
                    catch (Exception)
                    {
                        Info.Is_Syn = 0;
                    }
                    // An empty stored password is kept empty without calling Decrypt.
                    if (dt.Tables[0].Rows[i]["TBPassword"].ToString().Equals(""))
                    {
                        Info.TBPassword = "";
                    }
                    else
                    {
                        // A value that fails to decrypt becomes an empty password, so the shop row
                        // is still returned.
                        try
                        {
                            Info.TBPassword = Memory.Decrypt(dt.Tables[0].Rows[i]["TBPassword"].ToString());
                        }
                        catch (Exception)
                        {
                            Info.TBPassword = "";
                        }
                    }
                    //要得到淘宝的数据库连接字符串
                    DataSet DsConn = GetShopServerConnection(Info.ServerId);
                    // Each row triggers one ServerConfig query on a new connection. If that query
                    // or any Decrypt call throws, this row is dropped by the outer catch.
                    Info.TradeConnection = GetConnectionString(DsConn);
                    list.Add(Info);
                }
                catch (Exception ex)
                {
                    ErrorRecord error = new ErrorRecord();
                    error.InsertError(ex.Message, "DataSet转换为Shopinfo", System.DateTime.Now);
                }
            }
            // Rows are returned in the order the query gave them. Nothing here sorts them or
            // removes duplicates.
            return list;
        }
        #endregion

        #region GetSingleShopInfo 获取某个淘宝店铺信息 赋值给ShopInfo
        //获取某个淘宝店铺信息
        /// <summary>
        /// 获取某个淘宝店铺信息
        /// </summary>
        /// <param name="shopid"></param>
        /// <returns></returns>
        public ShopInfo GetSingleShopInfo(long shopid )
        {
            SqlConnection conn = new SqlConnection(Sqlserver.ConnectionShopinfo);
            conn.Open();
            // Same pattern as GetShopLists, keyed on ShopId. A deleted shop (IsDelete not 0)
            // yields an empty DataSet and therefore null below.
            string sql = "select * from ShopList where ShopId=" + shopid +" and IsDelete=0";
            DataSet dt;
            try
            {
                dt = Sqlserver.Query(sql, conn);
                conn.Close();
                // TakeSingleShopToModel returns null when no row came back or mapping failed, so
                // this method can return null on success of the query too.
                return TakeSingleShopToModel(dt);
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message, sql, DateTime.Now);
                if (conn != null)
                {
                    conn.Close();
                }
                // null here covers a failed query. As in GetShopLists, a failure in Open is not
                // caught.
                return null;
            }
        }
        #endregion 
        #region TakeSingleShopToModel  赋值给ShopInfo
        /// <summary>
        /// 赋值给ShopInfo
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private ShopInfo TakeSingleShopToModel(DataSet dt)
        {
            // Only the first row is read. With zero rows, Rows[0] throws and is caught below, so a
            // missing shop becomes null.
            ShopInfo Info = new ShopInfo();
            try
            {
                // Fewer fields are mapped here than in TakeDataToList. ShopUrl, LastLocation,
                // allowauth, LastServiceTime and Is_Syn stay at their defaults.
                Info.shopid = long.Parse(dt.Tables[0].Rows[0]["ShopId"].ToString());
                Info.userid = long.Parse(dt.Tables[0].Rows[0]["UserId"].ToString());
                Info.shopname = dt.Tables[0].Rows[0]["ShopName"].ToString();
                Info.shopType = int.Parse(dt.Tables[0].Rows[0]["ShopType"].ToString());
                Info.appkey = dt.Tables[0].Rows[0]["App_key"].ToString();
                Info.app_secret = dt.Tables[0].Rows[0]["App_secret"].ToString();
                Info.sessionkey = dt.Tables[0].Rows[0]["UserSession"].ToString();
                if (dt.Tables[0].Rows[0]["AuthorizeTime"].ToString() != null && dt.Tables[0].Rows[0]["AuthorizeTime"].ToString() != "")
                {
                    Info.AuthorizeTime = DateTime.Parse(dt.Tables[0].Rows[0]["AuthorizeTime"].ToString());
                }
                if (dt.Tables[0].Rows[0]["ExpiredTime"].ToString() != null && dt.Tables[0].Rows[0]["ExpiredTime"].ToString() != "")
                {
                    Info.ExpiredTime = DateTime.Parse(dt.Tables[0].Rows[0]["ExpiredTime"].ToString());
                }
                if (dt.Tables[0].Rows[0]["ServiceStartTime"].ToString() != null && dt.Tables[0].Rows[0]["ServiceStartTime"].ToString() != "")
                {
                    Info.ServiceStartTime = DateTime.Parse(dt.Tables[0].Rows[0]["ServiceStartTime"].ToString());
                }
                if (dt.Tables[0].Rows[0]["ServiceEndTime"].ToString() != null && dt.Tables[0].Rows[0]["ServiceEndTime"].ToString() != "")
                {
                    Info.ServiceEndTime = DateTime.Parse(dt.Tables[0].Rows[0]["ServiceEndTime"].ToString());
                }
                Info.ServiceMeal = int.Parse(dt.Tables[0].Rows[0]["ServiceMeal"].ToString());
                Info.TBAccount = dt.Tables[0].Rows[0]["TBAccount"].ToString();
                // Unlike TakeDataToList, TBPassword is copied as stored and is not passed through
                // DataMemory.Decrypt.
                Info.TBPassword = dt.Tables[0].Rows[0]["TBPassword"].ToString();
                Info.ServerId = int.Parse(dt.Tables[0].Rows[0]["SerId"].ToString());
                //要得到淘宝的数据库连接字符串
                DataSet DsConn = GetShopServerConnection(Info.ServerId);
                // The trade connection string comes from the ServerConfig row matching SerId. If
                // that row is missing, the string's parts are all empty (see GetConnectionString).
                Info.TradeConnection = GetConnectionString(DsConn);
                return Info;
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message,"", DateTime.Now);
                // Any parse, lookup or decrypt failure is logged with an empty SQL text and turns
                // the whole result into null.
                return null;
            }
        }
        #endregion 
        
        #region  UpdateShopinfo 更新淘宝店铺信息
        /// <summary>
        /// 更新淘宝店铺信息
        /// </summary>
        /// <param name="shopid">Returns:淘宝编号</param>
        /// <param name="username">Returns:淘宝用户名</param>
        /// <param name="password">Returns:淘宝密码</param>
        /// <param name="appkey">Returns:淘宝appkey</param>
        /// <param name="appsecret">Returns:淘宝appsecret</param>
        /// <param name="sessionkey">Returns:淘宝sessionkey</param>
        /// <param name="allow">Returns:是否允许授权</param>
        /// <returns></returns>
        public long UpdateShopinfo(long shopid, string username, string password, string appkey, string appsecret, string sessionkey, int allow)
        {
            //更新列表
            StringBuilder strSql = new StringBuilder();
            // Every text value is wrapped in single quotes after EscapeSql. For example, a
            // username O'Neil is written as TBAccount='O''Neil'.
            strSql.Append("update ShopList set ");
            strSql.Append("TBAccount='" + EscapeSql(username) + "',");
            strSql.Append("TBPassword='" + EscapeSql(password) + "',");
            strSql.Append("App_key='" + EscapeSql(appkey) + "',");
            strSql.Append("App_secret='" + EscapeSql(appsecret) + "',");
            strSql.Append("UserSession='" + EscapeSql(sessionkey) + "',");
            // The trailing space keeps "where" apart from the number. allow and shopid are numeric
            // and need no quotes.
            strSql.Append("AllowAuthorization=" + allow + " ");
            strSql.Append("where ShopId=" + shopid);

            SqlConnection conn = new SqlConnection(Sqlserver.ConnectionShopinfo);
            conn.Open();
            long row;
            try
            {
                // The value from ExecuteSql is returned unchanged. A failure also returns 0
                // (below), so a 0 result does not by itself show whether an error happened.
                row = Sqlserver.ExecuteSql(strSql.ToString(), conn);
                conn.Close();
                return row;
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message, "更新淘宝店铺信息", DateTime.Now);
                if (conn != null)
                {
                    conn.Close();
                }
                return 0;
            }
        }
        #endregion

        #region InsertShopinfo 插入淘宝店铺信息
        /// <summary>
        /// 插入淘宝店铺信息
        /// </summary>
        /// <param name="shopid">Returns:淘宝编号</param>
        /// <param name="username">Returns:淘宝用户名</param>
        /// <param name="password">Returns:淘宝密码</param>
        /// <param name="appkey">Returns:淘宝appkey</param>
        /// <param name="appsecret">Returns:淘宝appsecret</param>
        /// <param name="sessionkey">Returns:淘宝sessionkey</param>
        /// <param name="flag">Returns:是否允许授权</param>
        /// <returns></returns>
        public long InsertShopinfo(long shopid, string username, string password, string appkey, string appsecret, string sessionkey,int flag)
        {
            StringBuilder strSql = new StringBuilder();
            // Only these seven columns are set by this statement. UserId, IsDelete and the service
            // dates are not part of the insert.
            strSql.Append("insert into ShopList(ShopId,TBAccount,TBPassword,App_key,App_secret,UserSession,AllowAuthorization) values(");
            strSql.Append(shopid + ",");
            strSql.Append("'" + EscapeSql(username) + "',");
            strSql.Append("'" + EscapeSql(password) + "',");
            strSql.Append("'" + EscapeSql(appkey) + "',");
            strSql.Append("'" + EscapeSql(appsecret) + "',");
            strSql.Append("'" + EscapeSql(sessionkey) + "',");
            // flag closes the values list. It is appended as a number, like shopid above.
            strSql.Append(flag + ")");

            SqlConnection conn = new SqlConnection(Sqlserver.ConnectionShopinfo);
            conn.Open();
            long row;
            try
            {
                // A ShopId already present is not checked for here. Whatever the database does
                // with the insert shows up as an exception or as the ExecuteSql result.
                row = Sqlserver.ExecuteSql(strSql.ToString(), conn);
                conn.Close();
                return row;
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message, "插入淘宝店铺信息", DateTime.Now);
                if (conn != null)
                {
                    conn.Close();
                }
                return 0;
            }
        }
        #endregion
        #region DeleteAllData 删除某淘宝店铺所有数据
        /// <summary>
        /// 删除某淘宝店铺所有数据
        /// </summary>
        /// <param name="shopid">淘宝店铺id</param>
        /// <param name="con">数据库连接字符串</param>
        /// <returns></returns>
        public long DeleteAllData(long shopid,string con)
        {
            // con is used as the whole connection string, so these deletes run against whichever
            // database the caller names, not ShopList's database. Here Open is inside the try, so
            // a connection failure is logged and returns 0.
            SqlConnection conn = new SqlConnection(con);
            try
            {
                conn.Open();
                long row = 0;
                string sql = "delete from GoodsList where ShopId=" + shopid;
                string sql1 = "delete from GoodsProperty where ShopId=" + shopid;
                string sql2 = "delete from PostList where ShopId=" + shopid;
                string sql3 = "delete from TradeList where ShopId=" + shopid;
                string sql4 = "delete from OrdersList where ShopId=" + shopid;
                // The five deletes run one after another and their results are added together. For
                // example, 10 + 3 + 0 + 5 + 7 returns 25. If one throws, the deletes already run
                // stay done, the rest are skipped, and 0 is returned.
                row = row + Sqlserver.ExecuteSql(sql, conn);
                row = row + Sqlserver.ExecuteSql(sql1, conn);
                row = row + Sqlserver.ExecuteSql(sql2, conn);
                row = row + Sqlserver.ExecuteSql(sql3, conn);
                row = row + Sqlserver.ExecuteSql(sql4, conn);
                conn.Close();
                return row;
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message, "删除所有数据", DateTime.Now);
                if (conn != null)
                {
                    conn.Close();
                }
                return 0;
            }
        }
        #endregion

        #region UpdateSessionKey 更新授权Session
        /// <summary>
        /// 更新授权Session
        /// </summary>
        /// <param name="session"></param>
        /// <param name="shopid"></param>
        /// <returns></returns>
        public long UpdateSessionKey(string session, long shopid)
        {
            // Only UserSession is changed. The authorize and expiry times are set separately by
            // UpdateAuthorizeTime.
            SqlConnection conn = new SqlConnection(Sqlserver.ConnectionShopinfo);
            conn.Open();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update ShopList set ");
            strSql.Append("UserSession='" + EscapeSql(session) + "' ");
            strSql.Append("where ShopId=" + shopid);
            long row;
            try
            {
                row = Sqlserver.ExecuteSql(strSql.ToString(), conn);
                conn.Close();
                return row;
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message, "更新sessionkey", DateTime.Now);
                if (conn != null)
                {
                    conn.Close();
                }
                return 0;
            }
        }
        #endregion

        #region UpdateAuthorizeTime 更新授权时间
        /// <summary>
        /// 更新授权时间
        /// </summary>
        /// <param name="time"></param>
        /// <param name="shopid"></param>
        /// <returns></returns>
        public long UpdateAuthorizeTime(DateTime time, long shopid)
        {
            SqlConnection conn = new SqlConnection(Sqlserver.ConnectionShopinfo);
            conn.Open();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update ShopList set ");
            // The DateTime is turned into text with the current culture's default format, and the
            // server has to read it back.
            strSql.Append("AuthorizeTime='" + time + "'," );
            // ExpiredTime is always one day after AuthorizeTime. For example, 08:30 gives 08:30 on
            // the following day.
            strSql.Append("ExpiredTime='" + time.AddDays(1) + "' ");
            strSql.Append("where ShopId=" + shopid);
            long row;
            try
            {
                row = Sqlserver.ExecuteSql(strSql.ToString(), conn);
                conn.Close();
                return row;
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message, "更新授权时间", DateTime.Now);
                if (conn != null)
                {
                    conn.Close();
                }
                return 0;
            }
        }
        #endregion

        #region DeleteRepeatData 删除重复数据
        /// <summary>
        /// 删除重复数据
        /// </summary>
        /// <param name="shopid"></param>
        /// <param name="con"></param>
        /// <returns></returns>
        public long DeleteRepeatData(long shopid, string con)
        {
            // Runs the same five deletes as DeleteAllData against the caller's connection string.
            // Here Open sits outside the try, so a connection failure is thrown instead of logged.
            SqlConnection conn = new SqlConnection(con);
            conn.Open();
            long row = 0;
            string sql = "delete from GoodsList where ShopId=" + shopid;
            string sql1 = "delete from GoodsProperty where ShopId=" + shopid;
            string sql2 = "delete from PostList where ShopId=" + shopid;
            string sql3 = "delete from TradeList where ShopId=" + shopid;
            string sql4 = "delete from OrdersList where ShopId=" + shopid;
            try
            {
                // The results are summed the same way as in DeleteAllData, and a failure part way
                // leaves the earlier deletes in place and returns 0.
                row = row + Sqlserver.ExecuteSql(sql, conn);
                row = row + Sqlserver.ExecuteSql(sql1, conn);
                row = row + Sqlserver.ExecuteSql(sql2, conn);
                row = row + Sqlserver.ExecuteSql(sql3, conn);
                row = row + Sqlserver.ExecuteSql(sql4, conn);
                conn.Close();
                return row;
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message,"", DateTime.Now);
                if (conn != null)
                {
                    conn.Close();
                }
                return 0;
            }
        }
        #endregion

        #region GetShopTradeConnection 获取某淘宝店铺的连接字符串
        /// <summary>
        /// 获取某淘宝店铺的连接字符串
        /// </summary>
        /// <param name="shopid"></param>
        /// <returns></returns>
        public DataSet GetShopTradeConnection(long shopid)
        {
            using SqlConnection conn = new SqlConnection(Sqlserver.connectionString);
            // This reads with Sqlserver.connectionString, not ConnectionShopinfo, and has no try.
            // Errors reach the caller, and the using declaration disposes the connection either
            // way.
            conn.Open();
            // Returns every ServerLink column for the shop. Turning the row into a connection
            // string is left to the caller.
            string sql = "select * from ServerLink where ShopId=" + shopid;
            DataSet ds = Sqlserver.Query(sql, conn);
            conn.Close();
            return ds;
        }

        /// <summary>
        /// 获取某淘宝店铺的连接字符串
        /// </summary>
        /// <param name="serverId"></param>
        /// <returns></returns>
        public DataSet GetShopServerConnection(long serverId)
        {
            using SqlConnection conn = new SqlConnection(Sqlserver.connectionString);
            // Called once per shop row during mapping. Any exception here propagates into the
            // mapping helper's catch and drops that shop.
            conn.Open();
            // serverId comes from the shop row's SerId. The query can return zero rows, which
            // GetConnectionString handles.
            string sql = "select * from ServerConfig where ServerId=" + serverId;
            DataSet ds = Sqlserver.Query(sql, conn);
            conn.Close();
            return ds;
        }
        #endregion

        #region GetConnectionString 将DataSet转换为字符串
        /// <summary>
        /// 将DataSet转换为字符串
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private string GetConnectionString(DataSet dt)
        {
            string Ads = "";
            string DwName = "";
            string Uname = "";
            string Pwd = "";
            // With a null DataSet or zero rows, all four parts stay empty and the result is "Data
            // Source=;Initial Catalog=;User ID=;Password=" instead of null.
            if (dt != null && dt.Tables[0].Rows.Count > 0)
            {
                DataMemory data = new DataMemory();
                // Each stored part is decrypted separately with DataMemory.Decrypt, and only the
                // first row is used. A decrypt failure throws to the caller.
                Ads = data.Decrypt(dt.Tables[0].Rows[0]["ConnAds"].ToString());
                DwName = data.Decrypt(dt.Tables[0].Rows[0]["DataName"].ToString());
                Uname = data.Decrypt(dt.Tables[0].Rows[0]["ConnUname"].ToString());
                Pwd = data.Decrypt(dt.Tables[0].Rows[0]["ConPwd"].ToString());
            }
            // The four decrypted parts fill a SQL Server connection string in the order server,
            // database, user, password.
            return String.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3}", Ads, DwName, Uname, Pwd);
        }
        #endregion

        #region UpdateLocation 更新淘宝店铺默认排版信息
        /// <summary>
        /// 更新淘宝店铺默认排版信息
        /// </summary>
        /// <param name="company"></param>
        /// <param name="textbox"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="shopid"></param>
        /// <param name="height"></param>
        /// <param name="length"></param>
        /// <param name="defaultString"></param>
        /// <returns></returns>
        public long UpdateLocation(string company, string textbox, int x, int y, long shopid, int height, int length, string defaultString)
        {
            SqlConnection conn = new SqlConnection(Sqlserver.ConnectionShopinfo);
            conn.Open();

            // Each call adds one Flag=2 row for a single text box of a company layout. Nothing
            // here removes earlier rows for the same box. DeleteLocation clears all Flag=2 rows of
            // a company.
            string sql = "insert into PrintInfo(ShopId,Flag,PostCompany,TextBoxName,PointX,PointY,Height,Length,DeFaultText) values(" + shopid + ",2,'" + EscapeSql(company) + "','" + EscapeSql(textbox) + "'," + x + "," + y + "," + height + "," + length + ",'" + EscapeSql(defaultString) + "')";
            long row = 0;
            try
            {
                // On failure the error is logged and row stays 0. The connection is closed after
                // the try in both cases.
                row = Sqlserver.ExecuteSql(sql, conn);
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message, "", DateTime.Now);
            }

            // Close is placed after the try/catch so it runs whether or not ExecuteSql threw.
            conn.Close();
            return row;
        }
        #endregion

        #region DeleteLocation 删除快递公司坐标
        /// <summary>
        /// 删除快递公司坐标
        /// </summary>
        /// <param name="company"></param>
        /// <param name="shopid"></param>
        /// <returns></returns>
        public long DeleteLocation(string company, long shopid)
        {
            SqlConnection conn = new SqlConnection(Sqlserver.ConnectionShopinfo);
            conn.Open();

            // Removes every Flag=2 position row for this shop and company, which lets a full
            // layout be saved again by calling UpdateLocation once per box.
            string sql = "delete from PrintInfo where ShopId=" + shopid + " and PostCompany='" + EscapeSql(company) + "' and Flag=2";
            long row = 0;
            try
            {
                row = Sqlserver.ExecuteSql(sql, conn);
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message, "", DateTime.Now);
            }
            conn.Close();
            return row;
        }
        #endregion

        #region UpdateSendInfo 更新自己的发货人信息
        /// <summary>
        /// 更新自己的发货人信息
        /// </summary>
        /// <param name="shopid"></param>
        /// <param name="name"></param>
        /// <param name="phone"></param>
        /// <param name="checkname"></param>
        /// <param name="youzheng"></param>
        /// <param name="adress"></param>
        /// <returns></returns>
        public long UpdateSendInfo(long shopid, string name, string phone, string checkname, string youzheng, string adress)
        {
            SqlConnection conn = new SqlConnection(Sqlserver.ConnectionShopinfo);
            conn.Open();

            // Deleting first keeps at most one Flag=1 sender row per shop.
            string sql1 = "delete from PrintInfo where ShopId=" + shopid + " and Flag=1";
            // The mapping is name to UerName, checkname to Sender, adress to UserAdress, youzheng
            // to PostCode and phone to UserModile.
            string sql = "insert into PrintInfo(ShopId,Flag,UerName,Sender,UserAdress,PostCode,UserModile) values(" + shopid + ",1,'" + EscapeSql(name) + "','" + EscapeSql(checkname) + "','" + EscapeSql(adress) + "','" + EscapeSql(youzheng) + "','" + EscapeSql(phone) + "')";

            long row = 0;
            try
            {
                // Only the insert's result is returned. If the delete succeeds and the insert
                // throws, the shop is left with no sender row and 0 is returned.
                row = Sqlserver.ExecuteSql(sql1, conn);
                row = Sqlserver.ExecuteSql(sql, conn);
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message, "", DateTime.Now);
            }
            conn.Close();
            return row;
        }
        #endregion

        #region GetSendInfo 获取send信息
        /// <summary>
        /// 获取send信息
        /// </summary>
        /// <param name="shopid"></param>
        /// <returns></returns>
        public DataSet GetSendInfo(long shopid)
        {
            SqlConnection conn = new SqlConnection(Sqlserver.ConnectionShopinfo);
            conn.Open();

            string sql = "select * from PrintInfo where ShopId=" + shopid + "and Flag=1";
            DataSet row = null;
            try
            {
                // A failed query is logged and null is returned. Callers need to check for null
                // before reading Tables.
                row = Sqlserver.Query(sql, conn);
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message, "", DateTime.Now);
            }
            conn.Close();
            return row;
        }
        #endregion

        #region UpdatenOut_sid 打印成功后更新打单号
        /// <summary>
        /// 打印成功后更新打单号
        /// </summary>
        /// <param name="shopid"></param>
        /// <param name="out_sid"></param>
        /// <param name="company"></param>
        /// <returns></returns>
        public long UpdatenOut_sid(long shopid, string out_sid, string company)
        {
            SqlConnection conn = new SqlConnection(Sqlserver.ConnectionShopinfo);
            conn.Open();
            // Delete then insert keeps one Flag=3 row per shop and company, holding the most
            // recent out_sid.
            string sql1 = "delete from PrintInfo where ShopId=" + shopid + " and Flag=3 and PostCompany='" + EscapeSql(company) + "'";
            string sql = "insert into PrintInfo(ShopId,Flag,PostCompany,LastOut_Sid) values(" + shopid + ",3,'" + EscapeSql(company) + "','" + EscapeSql(out_sid) + "')";
            long row = 0;
            try
            {
                row = Sqlserver.ExecuteSql(sql1, conn);
                // As in UpdateSendInfo, row holds the insert's result only.
                row = Sqlserver.ExecuteSql(sql, conn);
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message, "", DateTime.Now);
            }
            conn.Close();
            return row;
        }
        #endregion

        #region GetAllPost_code 获取快递公司坐标信息
        /// <summary>
        /// 获取快递公司坐标信息
        /// </summary>
        /// <param name="append"></param>
        /// <returns></returns>
        public DataSet GetAllPost_code(string append)
        {
            SqlConnection conn = new SqlConnection(Sqlserver.ConnectionShopinfo);
            conn.Open();
            DataSet row = null;
            // append must be a complete WHERE condition and is inserted as written, so any text
            // values in it must already be quoted by the caller.
            string sql = "select * from PrintInfo where " + append;
            try
            {
                // null is returned on failure. An empty DataSet means the condition matched no
                // rows.
                row = Sqlserver.Query(sql, conn);
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message, "", DateTime.Now);
            }
            conn.Close();
            return row;
        }
        #endregion

        #region Update_ImageUrl 更新背景图片路径
        /// <summary>
        /// 更新背景图片路径
        /// </summary>
        /// <param name="shopid"></param>
        /// <param name="sql1"></param>
        /// <param name="sql2"></param>
        /// <returns></returns>
        public long Update_ImageUrl(long shopid, string sql1, string sql2)
        {
            SqlConnection conn = new SqlConnection(Sqlserver.ConnectionShopinfo);
            conn.Open();
            // sql1 is a complete WHERE condition chosen by the caller. The rows it matches are
            // deleted before the new image row is inserted.
            string sql = "delete from PrintInfo where " + sql1;
            // sql2 must be the four comma-separated values for ShopId, Flag, PostCompany and
            // BackImageUrl, with text values already quoted. The shopid parameter is not used in
            // either statement.
            string sql3 = "insert into PrintInfo(ShopId,Flag,PostCompany,BackImageUrl) values(" + sql2 + ")";
            long row = 0;
            try
            {
                // As with the other replace-style methods, the returned value is the insert's
                // result, and a failed insert after the delete leaves no row.
                row = Sqlserver.ExecuteSql(sql, conn);
                row = Sqlserver.ExecuteSql(sql3, conn);
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message, "", DateTime.Now);
            }
            conn.Close();
            return row;
        }
        #endregion

        #region DeleteFromPrintInfo 删除背景图片路径
        /// <summary>
        /// 删除背景图片路径
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public long DeleteFromPrintInfo(string sql)
        {
            SqlConnection conn = new SqlConnection(Sqlserver.ConnectionShopinfo);
            conn.Open();
            // sql is used as the whole WHERE condition. An empty string would produce "delete from
            // PrintInfo where " and fail at the server, which is logged and returns 0.
            string sql1 = "delete from PrintInfo where " + sql;
            long row = 0;
            try
            {
                row = Sqlserver.ExecuteSql(sql1, conn);
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message,"", DateTime.Now);
            }
            conn.Close();
            return row;
        }
        #endregion

        #region InsertTabIndex 插入设置菜单索引
        /// <summary>
        /// 插入设置菜单索引
        /// </summary>
        /// <param name="shopid"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public long InsertTabIndex(long shopid, int index)
        {
            SqlConnection conn = new SqlConnection(Sqlserver.ConnectionShopinfo);
            conn.Open();
            // One Flag=5 row per shop stores DefaultIndex, so the old row is removed before the
            // new one is inserted.
            string sql1 = "delete from PrintInfo where ShopId=" + shopid + " and Flag=5";
            string sql = "insert into PrintInfo(ShopId,Flag,DefaultIndex) values(" + shopid + ",5," + index + ")";
            long row = 0;
            try
            {
                row = Sqlserver.ExecuteSql(sql1, conn);
                row = Sqlserver.ExecuteSql(sql, conn);
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message,"", DateTime.Now);
            }
            conn.Close();
            return row;
        }
        #endregion

        #region UpdateLastLocation 更新最后一次登录页码
        /// <summary>
        /// 更新最后一次登录页码
        /// </summary>
        /// <param name="shopid"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public long UpdateLastLocation(long shopid, int location)
        {
            SqlConnection conn = new SqlConnection(Sqlserver.ConnectionShopinfo);
            conn.Open();
            long row = 0;
            // LastLocation is the value TakeDataToList reads back into ShopInfo.LastLocation.
            string sql = "update ShopList set LastLocation=" + location + " where ShopId=" + shopid;
            try
            {
                // Errors are swallowed without logging, and the method returns 0.
                row = Sqlserver.ExecuteSql(sql, conn);
            }
            catch (Exception)
            {
            }
            conn.Close();
            return row;
        }
        #endregion

        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted SQL literal. For
        /// example, it's becomes it''s. Null returns null, which C# string concatenation turns into
        /// nothing, so callers end up writing ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

    }

    /// <summary>
    /// 获取上次更新版本及日期
    /// </summary>
    public class UpdateVersion
    {
        #region  GetLastVersion 
        /// <summary>
        /// 获取上次更新版本及日期
        /// </summary>
        /// <returns>DataSet</returns>
        public DataSet GetLastVersion()
        {
            SqlConnection conn = new SqlConnection(Sqlserver.ConnectionShopinfo);
            conn.Open();
            // Takes the newest Version row by UpdateTime. An empty table gives an empty DataSet,
            // and a failed query gives null.
            string sql = "select top 1 * from Version order by UpdateTime desc";
            DataSet dt;
            try
            {
                dt = Sqlserver.Query(sql, conn);
                conn.Close();
                return dt;
            }
            catch (Exception ex)
            {
                ErrorRecord error = new ErrorRecord();
                error.InsertError(ex.Message, sql, DateTime.Now);
                conn.Close();
                return null;
            }
        }
        #endregion
    }
}
