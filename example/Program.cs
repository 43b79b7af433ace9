/*
 * Seeds a user, version, news, server and shop-link row with Setup, then calls each DAL job in
 * turn against the databases named in the settings and prints what it returns: Print shows the
 * rows of returned data sets, and Console.WriteLine shows the scalar results. Every row it touches
 * is keyed by ids taken from the clock at the start of Main, so all the calls share shopid, userid
 * and serverId. The order matters: seed rows come first, each group writes its records before it
 * reads them, and the deletes run last. Any exception outside the final try stops the run, since
 * nothing else catches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using DAL;
using DAL.Custom;
using Model;
using SQLHelper;

namespace Example
{
    /// <summary>
    /// Calls each job of the DAL library once against the server of the settings, and prints what comes back
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Ticks modulo 100000000 keeps shopid between 0 and 99,999,999, so the ids change from
            // run to run. userid is shopid + 1, and serverId takes the last six digits plus 1000,
            // so it lies between 1000 and 1,000,999. For example, ticks ending in 12345678 give
            // shopid 12345678, userid 12345679 and serverId 346678.
            long shopid = DateTime.Now.Ticks % 100000000;
            long userid = shopid + 1;
            int serverId = (int)(shopid % 1000000) + 1000;
            // The trade string is the public connection string with its Initial Catalog switched
            // to TradeData. It is stored in the ServerLink row and passed, directly or as an
            // opened connection, to the goods, sku, trade and logistics jobs below, and its
            // DataSource goes into the ServerConfig row.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(Sqlserver.connectionString);
            builder.InitialCatalog = "TradeData";
            string trade = builder.ConnectionString;

            // rows that no job writes: a user, versions, news, a server and a shop link
            Setup(Sqlserver.ConnectionShopinfo, "insert into UserInfo(UserId,UserName,UserPwd,IsDelete) values(@p0,@p1,'secret',0)", userid, "user" + userid);
            // The two version rows go to different databases: 1.0 with IsFile 1 to the public one,
            // and 2.0 with IsFile 0 to the shop-info one.
            Setup(Sqlserver.connectionString, "insert into Version(Version,IsFile,UpdateTime) values('1.0',1,@p0)", DateTime.Now);
            Setup(Sqlserver.ConnectionShopinfo, "insert into Version(Version,IsFile,UpdateTime) values('2.0',0,@p0)", DateTime.Now);
            // One statement inserts both news rows, Using 1 and Using 2, and both take the single
            // value bound to @p0.
            Setup(Sqlserver.ConnectionShopinfo, "insert into News(Title,Using,UpdateTime) values('news',1,@p0),('help',2,@p0)", DateTime.Now);
            // ServerConfig gets DataName TradeData and the server address from the builder, so its
            // parts match the trade string that ServerLink stores next for the same serverId.
            Setup(Sqlserver.connectionString, "insert into ServerConfig(ServerId,ConnAds,DataName,ConnUname,ConPwd,Mark) values(@p0,@p1,'TradeData','sa','sa',1)", serverId, builder.DataSource);
            Setup(Sqlserver.connectionString, "insert into ServerLink(ShopId,ServerId,ConnectionString) values(@p0,@p1,@p2)", shopid, serverId, trade);

            Print("ClientUpdate.GetLastVersion", new ClientUpdate().GetLastVersion(1));
            Print("UpdateVersion.GetLastVersion", new UpdateVersion().GetLastVersion());
            Console.WriteLine("ErrorRecord.InsertError: " + new ErrorRecord().InsertError("example", "no sql", DateTime.Now));
            Print("GetPublicConnectionString.GetConnection", new GetPublicConnectionString().GetConnection());
            Print("NewInfor.GetNewList", new NewInfor().GetNewList());
            Print("NewInfor.GetHelpList", new NewInfor().GetHelpList());

            UserLogin login = new UserLogin();
            // The name and password are exactly those of the UserInfo row seeded above: user plus
            // the userid, and secret.
            Console.WriteLine("UserLogin.CheckUser: " + login.CheckUser("user" + userid, "secret"));
            Print("UserLogin.GetUserInfo", login.GetUserInfo("user" + userid));
            Console.WriteLine("UserLogin.UpdateUserLoginTime: " + login.UpdateUserLoginTime(userid));
            Console.WriteLine("UserLogin.InsertActivityUser: " + login.InsertActivityUser(userid, "127.0.0.1"));

            GetShopList shops = new GetShopList();
            // All the shop calls use the same shopid and run in the order insert, updates, reads.
            Console.WriteLine("GetShopList.InsertShopinfo: " + shops.InsertShopinfo(shopid, "account", "", "appkey", "secret", "session", 1));
            Console.WriteLine("GetShopList.UpdateShopinfo: " + shops.UpdateShopinfo(shopid, "account", "", "appkey2", "secret2", "session2", 1));
            Console.WriteLine("GetShopList.UpdateSessionKey: " + shops.UpdateSessionKey("session3", shopid));
            Console.WriteLine("GetShopList.UpdateAuthorizeTime: " + shops.UpdateAuthorizeTime(DateTime.Now, shopid));
            Console.WriteLine("GetShopList.UpdateLastLocation: " + shops.UpdateLastLocation(shopid, 2));
            Console.WriteLine("UserLogin.UpdateShopLastServiceTime: " + login.UpdateShopLastServiceTime(shopid, DateTime.Now.AddYears(1)));
            ShopInfo info = shops.GetSingleShopInfo(shopid);
            Console.WriteLine("GetShopList.GetSingleShopInfo: " + info.shopid + " " + info.appkey + " " + info.sessionkey + " " + info.ExpiredTime);
            // Passes user 0, not the seeded userid, and prints only the count of the returned
            // list.
            Console.WriteLine("GetShopList.GetShopLists: " + shops.GetShopLists(0).Count + " shops of user 0");
            Print("GetShopList.GetShopTradeConnection", shops.GetShopTradeConnection(shopid));
            Print("GetShopList.GetShopServerConnection", shops.GetShopServerConnection(serverId));
            Console.WriteLine("GetShopList.UpdateLocation: " + shops.UpdateLocation("EMS", "name", 10, 20, shopid, 30, 100, "text"));
            Console.WriteLine("GetShopList.UpdateSendInfo: " + shops.UpdateSendInfo(shopid, "Li", "13800000000", "Wang", "100000", "Road 1"));
            Print("GetShopList.GetSendInfo", shops.GetSendInfo(shopid));
            Console.WriteLine("GetShopList.UpdatenOut_sid: " + shops.UpdatenOut_sid(shopid, "SF0001", "EMS"));
            // Both the where text and the value list are built as SQL fragments from shopid. For
            // shopid 12345678 they are ShopId=12345678 and Flag=4, and
            // 12345678,4,'EMS','back.png'. DeleteFromPrintInfo later passes the same where text.
            Console.WriteLine("GetShopList.Update_ImageUrl: " + shops.Update_ImageUrl(shopid, "ShopId=" + shopid + " and Flag=4", shopid + ",4,'EMS','back.png'"));
            Console.WriteLine("GetShopList.InsertTabIndex: " + shops.InsertTabIndex(shopid, 1));
            Print("GetShopList.GetAllPost_code", shops.GetAllPost_code("ShopId=" + shopid));
            Console.WriteLine("GetShopList.DeleteLocation: " + shops.DeleteLocation("EMS", shopid));
            Console.WriteLine("GetShopList.DeleteFromPrintInfo: " + shops.DeleteFromPrintInfo("ShopId=" + shopid + " and Flag=4"));

            GetComIformation goods = new GetComIformation();
            Commondity good = new Commondity { num_iid = shopid, ShopId = shopid, title = "cup", ShortTitle = "cup", price = 9.9m, num = 5, Stock = 3, modified = DateTime.Now };
            // The same Commondity object goes first to GetList and then, after its title changes
            // to big cup, to UpdateCommonList, each time in a new one-item list.
            Console.WriteLine("GetComIformation.GetList: " + goods.GetList(new List<Commondity> { good }, trade, 0));
            good.title = "big cup";
            Console.WriteLine("GetComIformation.UpdateCommonList: " + goods.UpdateCommonList(new List<Commondity> { good }, shopid, "", trade, 0));
            // InsertCommon gets a connection that this code opens and disposes when the using
            // block ends. The plate uses num_iid shopid + 1, the id that GetGoodTitile and
            // DeleteGoods then name, once as the where text Num_iid=... and once as a plain
            // string.
            using (SqlConnection conn = new SqlConnection(trade))
            {
                conn.Open();
                Console.WriteLine("GetComIformation.InsertCommon: " + goods.InsertCommon(new Commondity { num_iid = shopid + 1, ShopId = shopid, title = "plate", ShortTitle = "plate" }, conn, 1));
            }
            Console.WriteLine("GetComIformation.GetGoodTitile: " + goods.GetGoodTitile(trade, "Num_iid=" + (shopid + 1)));
            Console.WriteLine("GetComIformation.DeleteGoods: " + goods.DeleteGoods((shopid + 1).ToString(), trade));

            SetSkuInformation skus = new SetSkuInformation();
            // The first sku has sku_id shopid and goes through GetSkuList and then, with quantity
            // lowered from 5 to 4, UpdateSkuList. The second is inserted on its own open
            // connection and shares num_iid shopid but has sku_id shopid + 1.
            Sku sku = new Sku { shopid = shopid, num_iid = shopid, sku_id = shopid, price = 9.9m, quantity = 5, properties_name = "color:red", Created = DateTime.Now, Modified = DateTime.Now };
            Console.WriteLine("SetSkuInformation.GetSkuList: " + skus.GetSkuList(new List<Sku> { sku }, trade, 0));
            sku.quantity = 4;
            Console.WriteLine("SetSkuInformation.UpdateSkuList: " + skus.UpdateSkuList(new List<Sku> { sku }, shopid, trade, 0));
            using (SqlConnection conn = new SqlConnection(trade))
            {
                conn.Open();
                Console.WriteLine("SetSkuInformation.InsertSkuModel: " + skus.InsertSkuModel(new Sku { shopid = shopid, num_iid = shopid, sku_id = shopid + 1, properties_name = "color:blue" }, conn, 0));
            }

            SetHisMainInformation main = new SetHisMainInformation();
            // The order, its detail line and the logistics record below all carry tid and shopid
            // equal to shopid, so the later query and delete calls pass that one number for both.
            Trade order = new Trade { tid = shopid, shopid = shopid, seller_nick = "seller", status = "WAIT_SELLER_SEND_GOODS", total_fee = 19.8m, payment = 19.8m, created = DateTime.Now, receiver_name = "Li" };
            Console.WriteLine("SetHisMainInformation.GetTradingList: " + main.GetTradingList(new List<Trade> { order }, trade));
            order.buyer_message = "fast please";
            Console.WriteLine("SetHisMainInformation.UpdateTradeList: " + main.UpdateTradeList(new List<Trade> { order }, trade));
            Console.WriteLine("SetHisMainInformation.UpdateTradeStatue: " + main.UpdateTradeStatue(trade, shopid, shopid, "WAIT_BUYER_CONFIRM_GOODS"));

            SetHisChildInformation child = new SetHisChildInformation();
            TradeDetail detail = new TradeDetail { tid = shopid, oid = shopid, shopid = shopid, num_iid = shopid, title = "cup", price = 9.9m, num = 2, status = "WAIT_SELLER_SEND_GOODS" };
            Console.WriteLine("SetHisChildInformation.GetTeadeDetail: " + child.GetTeadeDetail(new List<TradeDetail> { detail }, trade));
            detail.num = 3;
            Console.WriteLine("SetHisChildInformation.UpdateOrserList: " + child.UpdateOrserList(new List<TradeDetail> { detail }, trade));
            Console.WriteLine("SetHisChildInformation.UpdateDetailStatue: " + child.UpdateDetailStatue(trade, shopid, shopid, "WAIT_BUYER_CONFIRM_GOODS"));
            Print("SetHisChildInformation.GetPrintChiledInfo", child.GetPrintChiledInfo(trade, "ShopId=" + shopid));

            SetLogicInformation logistics = new SetLogicInformation();
            Logistics post = new Logistics { tid = shopid, shopid = shopid, receiver_name = "Li", receiver_mobile = "13800000000", company_name = "EMS", posttime = DateTime.Now, buyer_message = "fast", seller_memo = "gift" };
            Console.WriteLine("SetLogicInformation.GetShipping: " + logistics.GetShipping(new List<Logistics> { post }, trade));
            post.receiver_name = "Wang";
            // The same Logistics object, with receiver_name changed to Wang, goes to the update
            // jobs of both SetLogicInformation and SetHisMainInformation. The third argument of
            // the single-info updates is shopid as text.
            Console.WriteLine("SetLogicInformation.UpdateLogicSingleInfo: " + logistics.UpdateLogicSingleInfo(new List<Logistics> { post }, shopid, shopid.ToString(), trade));
            Console.WriteLine("SetHisMainInformation.UpdateLogicSingleInfo: " + main.UpdateLogicSingleInfo(new List<Logistics> { post }, shopid, shopid.ToString(), trade));
            Console.WriteLine("SetHisMainInformation.UpdateLogicImportInfo: " + main.UpdateLogicImportInfo(new List<Logistics> { post }, shopid, trade));
            Console.WriteLine("SetLogicInformation.UpdateLogicImportInfo: " + logistics.UpdateLogicImportInfo(new List<Logistics> { post }, shopid, trade));
            Print("SetHisMainInformation.GetPrintInfo", main.GetPrintInfo(trade, "ShopId=" + shopid));

            QueryInformaotion query = new QueryInformaotion();
            // All five query calls share one opened connection, which is closed when the block
            // ends. The detail delete runs before the trade delete.
            using (SqlConnection conn = new SqlConnection(trade))
            {
                conn.Open();
                Print("QueryInformaotion.QueryTrade", query.QueryTrade(shopid.ToString(), shopid, conn));
                Print("QueryInformaotion.QueryTradeDetail", query.QueryTradeDetail(shopid.ToString(), shopid.ToString(), shopid, conn));
                Print("QueryInformaotion.GgetLogsic", query.GgetLogsic(shopid.ToString(), shopid, conn));
                Console.WriteLine("QueryInformaotion.DeleteTradedetail: " + query.DeleteTradedetail(shopid.ToString(), shopid.ToString(), shopid, conn));
                Console.WriteLine("QueryInformaotion.DeleteTrade: " + query.DeleteTrade(shopid.ToString(), shopid, conn));
            }
            // The remaining deletes run after the queries: child before main, then the logistics,
            // sku and whole-shop clean-ups, each with the trade string.
            Console.WriteLine("SetHisChildInformation.DeleteChildTrade: " + child.DeleteChildTrade(new List<TradeDetail> { detail }, trade));
            Console.WriteLine("SetHisMainInformation.DeleteMainTrade: " + main.DeleteMainTrade(new List<Trade> { order }, trade));
            Console.WriteLine("SetLogicInformation.DeleteInportLogic: " + logistics.DeleteInportLogic(shopid, shopid, trade));
            Console.WriteLine("SetSkuInformation.DeleteSkuInfo: " + skus.DeleteSkuInfo(shopid, trade));
            Console.WriteLine("GetShopList.DeleteRepeatData: " + shops.DeleteRepeatData(shopid, trade));
            Console.WriteLine("GetShopList.DeleteAllData: " + shops.DeleteAllData(shopid, trade));

            // TrimEnd strips only trailing forward slashes. Appending an empty string to
            // DRATEVEXLog.txt writes nothing and only creates the file when it is missing, before
            // WriteLog gets the same folder.
            string logDir = Path.GetTempPath().TrimEnd('/');
            File.AppendAllText(logDir + "\\DRATEVEXLog.txt", "");
            Console.WriteLine("WriteDayLog.WriteLog: " + WriteDayLog.WriteLog("shop", "example run", logDir));
            // The try covers only Encryption, so an exception there is reported by its type name
            // and Main still ends normally.
            try
            {
                Console.WriteLine("DataMemory.Encryption: " + new DataMemory().Encryption("text"));
            }
            catch (Exception ex)
            {
                Console.WriteLine("DataMemory.Encryption: its keys are hidden in the code (" + ex.GetType().Name + ")");
            }
        }

        private static void Setup(string connection, string sql, params object[] values)
        {
            using (SqlConnection conn = new SqlConnection(connection))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Prints the job name, then each row of the first table only, indented four spaces with
        /// its values joined by " | ". It expects at least one table, and database nulls show as
        /// empty text.
        /// </summary>
        private static void Print(string job, DataSet ds)
        {
            Console.WriteLine(job + ":");
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                Console.WriteLine("    " + string.Join(" | ", row.ItemArray));
            }
        }
    }
}
