/*
 * Runs the DAL classes against the database that Database connects to. Each test works on rows
 * keyed by a fresh Database.NewId, so tests and repeated runs do not read one another's rows. Rows
 * are mostly written through GetShopList and adjusted with plain SQL through Database.Execute
 * where the library has no call for it. They are then read back through the library or through
 * Database.Select. Several calls take raw SQL where clauses or value lists as strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Model;
using SQLHelper;
using Xunit;

namespace DAL.Tests
{
    public class ShopTests
    {
        private readonly GetShopList shops = new GetShopList();
        private readonly string trade = Database.Trade;

        [Fact]
        public void InsertShopinfo_then_GetSingleShopInfo_and_GetShopLists_read_it_back()
        {
            long id = Database.NewId();
            Assert.Equal(1, shops.InsertShopinfo(id, "acc", "", "key", "secret", "session", 1));
            // GetShopLists is queried by the same id, so the test sets UserId to the shop id and
            // sets ShopName so that the listed row can be checked.
            Database.Execute(Sqlserver.ConnectionShopinfo, "update ShopList set UserId=@p0, ShopName=@p1 where ShopId=@p2", id, "shop", id);
            ShopInfo single = shops.GetSingleShopInfo(id);
            Assert.Equal("key", single.appkey);
            ShopInfo listed = Assert.Single(shops.GetShopLists(id));
            Assert.Equal("shop", listed.shopname);
            Assert.Equal(1, listed.allowauth);
            // An empty password was stored, and the listed shop is expected to give it back as an
            // empty string.
            Assert.Equal("", listed.TBPassword);
        }

        [Fact]
        public void GetShopLists_keeps_a_shop_whose_password_cannot_be_decrypted()
        {
            long id = Database.NewId();
            // The password text is not a valid cipher; the test expects the shop to stay listed,
            // with its password read as an empty string.
            shops.InsertShopinfo(id, "acc", "not-a-cipher", "k", "s", "x", 0);
            Database.Execute(Sqlserver.ConnectionShopinfo, "update ShopList set UserId=@p0 where ShopId=@p0", id);
            ShopInfo info = Assert.Single(shops.GetShopLists(id));
            Assert.Equal("", info.TBPassword);
        }

        [Fact]
        public void GetShopLists_drops_a_shop_whose_server_connection_cannot_be_decrypted()
        {
            long id = Database.NewId();
            // Derives a ServerConfig id in the 5,000,000 range from the shop id: id 12345678901
            // gives 678901 + 5000000 = 5678901. The other server test uses the 6,000,000 range, so
            // the two don't clash.
            int server = (int)(id % 1000000) + 5000000;
            Database.Execute(Sqlserver.connectionString, "insert into ServerConfig(ServerId,ConnAds,DataName,ConnUname,ConPwd,Mark) values(@p0,'a','b','c','d',0)", server);
            shops.InsertShopinfo(id, "acc", "", "k", "s", "x", 0);
            Database.Execute(Sqlserver.ConnectionShopinfo, "update ShopList set UserId=@p0, SerId=@p1 where ShopId=@p0", id, server);
            // The server fields 'a' to 'd' cannot be decrypted, and the shop linked to that server
            // through SerId is expected to vanish from both the list and the single lookup.
            Assert.Empty(shops.GetShopLists(id));
            Assert.Null(shops.GetSingleShopInfo(id));
        }

        [Fact]
        public void UpdateShopinfo_UpdateSessionKey_UpdateAuthorizeTime_and_UpdateLastLocation_change_the_row()
        {
            long id = Database.NewId();
            shops.InsertShopinfo(id, "a", "", "k", "s", "x", 0);
            // The apostrophe in the account name checks that the value reaches the row intact
            // instead of breaking the statement.
            Assert.Equal(1, shops.UpdateShopinfo(id, "o'neil", "", "k2", "s2", "x2", 1));
            Assert.Equal(1, shops.UpdateSessionKey("fresh", id));
            DateTime time = new DateTime(2026, 5, 6, 7, 8, 9);
            Assert.Equal(1, shops.UpdateAuthorizeTime(time, id));
            Assert.Equal(1, shops.UpdateLastLocation(id, 4));
            ShopInfo info = shops.GetSingleShopInfo(id);
            Assert.Equal("o'neil", info.TBAccount);
            Assert.Equal("fresh", info.sessionkey);
            // UpdateAuthorizeTime is expected to leave ExpiredTime one day after the time passed
            // in.
            Assert.Equal(time.AddDays(1), info.ExpiredTime);
            Assert.Equal(4, (int)Database.Select(Sqlserver.ConnectionShopinfo, "select LastLocation from ShopList where ShopId=@p0", id).Rows[0][0]);
        }

        [Fact]
        public void DeleteAllData_and_DeleteRepeatData_remove_every_table_of_the_shop()
        {
            long id = Database.NewId();
            foreach (string table in new[] { "GoodsList(Num_iid,ShopId)", "GoodsProperty(Num_iid,Sku_id,ShopId)", "PostList(Tid,ShopId)", "TradeList(Tid,ShopId)", "OrdersList(Tid,Oid,ShopId)" })
            {
                // The commas in each spec count the columns before ShopId:
                // OrdersList(Tid,Oid,ShopId) has two, which gives values(1,1,id).
                int columns = table.Count(c => c == ',');
                Database.Execute(trade, "insert into " + table + " values(" + string.Join(",", Enumerable.Repeat("1", columns)) + "," + id + ")");
            }
            // One row sits in each of the five tables. After DeleteRepeatData removes the
            // reinserted PostList row, a second DeleteAllData finds nothing.
            Assert.Equal(5, shops.DeleteAllData(id, trade));
            Database.Execute(trade, "insert into PostList(Tid,ShopId) values(1,@p0)", id);
            Assert.Equal(1, shops.DeleteRepeatData(id, trade));
            Assert.Equal(0, shops.DeleteAllData(id, trade));
        }

        [Fact]
        public void GetShopTradeConnection_and_GetShopServerConnection_read_their_rows()
        {
            long id = Database.NewId();
            int server = (int)(id % 1000000) + 6000000;
            Database.Execute(Sqlserver.connectionString, "insert into ServerLink(ShopId,ServerId,ConnectionString) values(@p0,@p1,@p2)", id, server, trade);
            Database.Execute(Sqlserver.connectionString, "insert into ServerConfig(ServerId,ConnAds,DataName,ConnUname,ConPwd,Mark) values(@p0,'127.0.0.1','TradeData','sa','sa',1)", server);
            Assert.Equal(trade, shops.GetShopTradeConnection(id).Tables[0].Rows[0]["ConnectionString"]);
            Assert.Equal("TradeData", shops.GetShopServerConnection(server).Tables[0].Rows[0]["DataName"]);
            DataTable open = new GetPublicConnectionString().GetConnection().Tables[0];
            Assert.Contains(open.Rows.Cast<DataRow>(), r => (int)r["ServerId"] == server);
            // Every row that GetConnection returns is expected to have Mark 1, and the loop checks
            // that a hundred successive calls keep returning a result.
            Assert.All(open.Rows.Cast<DataRow>(), r => Assert.Equal(1, (int)r["Mark"]));
            for (int i = 0; i < 100; i++)
            {
                Assert.NotNull(new GetPublicConnectionString().GetConnection());
            }
        }

        [Fact]
        public void PrintInfo_calls_keep_one_row_per_setting()
        {
            long id = Database.NewId();
            // Each setting lands in its own Flag row: the final read expects Flags 1 to 5, one
            // each. A repeated UpdateSendInfo, UpdatenOut_sid or InsertTabIndex call is expected
            // to change its row rather than add one.
            Assert.Equal(1, shops.UpdateLocation("EMS", "name", 1, 2, id, 3, 4, "text"));
            Assert.Equal(1, shops.UpdateSendInfo(id, "Li", "138", "Wang", "100000", "Road 1"));
            Assert.Equal(1, shops.UpdateSendInfo(id, "Zhao", "139", "Wang", "100000", "Road 2"));
            DataRow send = Assert.Single(shops.GetSendInfo(id).Tables[0].Rows.Cast<DataRow>());
            Assert.Equal("Zhao", send["UerName"]);
            Assert.Equal(1, shops.UpdatenOut_sid(id, "SF001", "EMS"));
            Assert.Equal(1, shops.UpdatenOut_sid(id, "SF002", "EMS"));
            // The where clause and the value list go in as SQL text; the values put this row at
            // Flag 4.
            Assert.Equal(1, shops.Update_ImageUrl(id, "ShopId=" + id + " and Flag=4", id + ",4,'EMS','bg.png'"));
            Assert.Equal(1, shops.InsertTabIndex(id, 2));
            Assert.Equal(1, shops.InsertTabIndex(id, 3));
            DataTable all = shops.GetAllPost_code("ShopId=" + id + " order by Flag").Tables[0];
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, all.Rows.Cast<DataRow>().Select(r => (int)r["Flag"]));
            Assert.Equal("SF002", all.Rows[2]["LastOut_Sid"]);
            Assert.Equal(3, all.Rows[4]["DefaultIndex"]);
            // Removing the location row and the Flag 4 row leaves three of the five.
            Assert.Equal(1, shops.DeleteLocation("EMS", id));
            Assert.Equal(1, shops.DeleteFromPrintInfo("ShopId=" + id + " and Flag=4"));
            Assert.Equal(3, shops.GetAllPost_code("ShopId=" + id).Tables[0].Rows.Count);
        }

        [Fact]
        public void Calls_that_catch_a_failing_statement_return_their_failure_value()
        {
            // NoSuchColumn=1 makes each statement fail. Each call is expected to catch the
            // failure, return its fallback value and log a row to Error whose error text contains
            // the clause.
            Assert.Null(shops.GetAllPost_code("NoSuchColumn=1"));
            Assert.Equal(0, shops.DeleteFromPrintInfo("NoSuchColumn=1"));
            Assert.Equal("", new GetComIformation().GetGoodTitile(trade, "NoSuchColumn=1"));
            Assert.Null(new SetHisMainInformation().GetPrintInfo(trade, "NoSuchColumn=1"));
            DataTable errors = Database.Select(Sqlserver.connectionString, "select * from Error where error like @p0", "%NoSuchColumn%");
            Assert.NotEmpty(errors.Rows);
        }

        [Fact]
        public void Versions_news_and_help_come_newest_first()
        {
            // Dating the rows a year ahead keeps them newer than any rows left by earlier runs, so
            // they come first.
            DateTime now = DateTime.Now.AddYears(1);
            Database.Execute(Sqlserver.connectionString, "insert into Version(Version,IsFile,UpdateTime) values('1.0',7,@p0),('1.1',7,@p1)", now, now.AddDays(1));
            Database.Execute(Sqlserver.ConnectionShopinfo, "insert into Version(Version,IsFile,UpdateTime) values('2.0',0,@p0),('2.1',0,@p1)", now, now.AddDays(1));
            Assert.Equal("1.1", new ClientUpdate().GetLastVersion(7).Tables[0].Rows[0]["Version"]);
            Assert.Equal("2.1", new UpdateVersion().GetLastVersion().Tables[0].Rows[0]["Version"]);
            // Even i gets Using 1 and odd i gets Using 2, a minute apart. The assertions expect
            // GetNewList to return six rows led by n12, the newest with Using 1, and GetHelpList
            // four rows led by n13, the newest with Using 2.
            for (int i = 0; i < 14; i++)
            {
                Database.Execute(Sqlserver.ConnectionShopinfo, "insert into News(Title,Using,UpdateTime) values(@p0,@p1,@p2)", "n" + i, i % 2 + 1, now.AddMinutes(i));
            }
            DataTable news = new NewInfor().GetNewList().Tables[0];
            Assert.Equal(6, news.Rows.Count);
            Assert.Equal("n12", news.Rows[0]["Title"]);
            DataTable help = new NewInfor().GetHelpList().Tables[0];
            Assert.Equal(4, help.Rows.Count);
            Assert.Equal("n13", help.Rows[0]["Title"]);
        }

        [Fact]
        public void InsertError_writes_a_row_to_Error()
        {
            string mark = "mark" + Database.NewId();
            Assert.Equal(1, new ErrorRecord().InsertError(mark, "select 1", DateTime.Now));
            // The first InsertError argument is expected in the error column and the second in
            // ErrorMessage.
            Assert.Equal("select 1", Database.Select(Sqlserver.connectionString, "select ErrorMessage from Error where error=@p0", mark).Rows[0][0]);
        }

        [Fact]
        public void WriteLog_creates_the_log_file_and_appends_once_to_it()
        {
            string dir = Path.Combine(Path.GetTempPath(), "daylog" + Database.NewId());
            // The folder is new on each run, and the test expects WriteLog to create it and write
            // this fixed file name inside it.
            string file = dir + "\\DRATEVEXLog.txt";
            Assert.True(WriteDayLog.WriteLog("shop", "first", dir));
            Assert.True(WriteDayLog.WriteLog("shop", "second", dir));
            string text = File.ReadAllText(file);
            // Splitting on "first" gives one piece more than the number of its occurrences:
            // "first...second" splits in two. So the second call must append rather than write the
            // first line again.
            Assert.Equal(1, text.Split("first").Length - 1);
            Assert.Contains("second", text);
            File.Delete(file);
        }
    }
}
