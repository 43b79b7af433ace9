/*
 * Integration tests drive the data-access classes against live databases: the trade store and the
 * shop-info store. Each test takes a fresh id from Database.NewId and uses it as the shop id, with
 * id+1 and id+2 naming sibling goods, trades, orders or skus, so rows from different tests are
 * told apart by ShopId. Tests run their steps in order, and later asserts depend on rows written
 * earlier in the same test. Setup and checks go through Database.Select and Database.Execute,
 * while the classes under test are called with the connection string or an already opened
 * SqlConnection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Model;
using SQLHelper;
using Xunit;

namespace DAL.Tests
{
    public class TradeTests
    {
        /// <summary>
        /// Connection string for the trade database, shared by every test except the login test.
        /// </summary>
        private readonly string trade = Database.Trade;

        private DataTable Rows(string table, long shopid)
        {
            return Database.Select(trade, "select * from " + table + " where ShopId=@p0", shopid);
        }

        [Fact]
        public void Goods_are_inserted_updated_named_and_deleted()
        {
            long id = Database.NewId();
            GetComIformation goods = new GetComIformation();
            // Stock is set to 3 while num is 5, so the check below shows which of the two ends up
            // in the Stock column.
            Commondity cup = new Commondity { num_iid = id, ShopId = id, title = "it's a cup", ShortTitle = "cup", price = 9.9m, num = 5, Stock = 3 };
            Assert.Equal(1, goods.GetList(new List<Commondity> { cup }, trade, 1));
            DataRow row = Rows("GoodsList", id).Rows[0];
            // The apostrophe in the title is expected to be stripped on insert.
            Assert.Equal("its a cup", row["Title"]);
            Assert.Equal(3L, row["Stock"]);
            // List_time was never set, so the column is expected to stay NULL.
            Assert.Equal(DBNull.Value, row["List_time"]);
            cup.title = "mug";
            Commondity plate = new Commondity { num_iid = id + 1, ShopId = id, title = "plate", ShortTitle = "plate", num = 2 };
            // Seeds a third row for the shop that is missing from the list passed to
            // UpdateCommonList.
            Database.Execute(trade, "insert into GoodsList(Num_iid,ShopId,Title) values(@p0,@p1,'gone')", id + 2, id);
            // After this update the shop holds only mug and plate, so the seeded 'gone' row is
            // expected to be removed as part of the update.
            Assert.Equal(2, goods.UpdateCommonList(new List<Commondity> { cup, plate }, id, "", trade, 0));
            DataTable all = Rows("GoodsList", id);
            Assert.Equal(new[] { "mug", "plate" }, all.Rows.Cast<DataRow>().Select(r => (string)r["Title"]).OrderBy(t => t));
            // Plate sets only num=2, yet its Stock column is expected to read 2.
            Assert.Equal(2L, all.Rows.Cast<DataRow>().Single(r => (string)r["Title"] == "plate")["Stock"]);
            Assert.Equal("plate", goods.GetGoodTitile(trade, "Num_iid=" + (id + 1)));
            // An unmatched filter yields an empty string rather than null.
            Assert.Equal("", goods.GetGoodTitile(trade, "Num_iid=-1"));
            Assert.Equal(1, goods.DeleteGoods((id + 1).ToString(), trade));
            using (SqlConnection conn = new SqlConnection(trade))
            {
                conn.Open();
                // InsertCommon needs an open connection; it re-adds the plate deleted above, so
                // the shop is back to two goods.
                Assert.Equal(1, goods.InsertCommon(plate, conn, 1));
            }
            Assert.Equal(2, Rows("GoodsList", id).Rows.Count);
        }

        [Fact]
        public void Skus_are_inserted_updated_and_deleted()
        {
            long id = Database.NewId();
            SetSkuInformation skus = new SetSkuInformation();
            Sku red = new Sku { shopid = id, num_iid = id, sku_id = id, price = 2.5m, quantity = 5, properties_name = "color:red;size:L;update", Created = DateTime.Now, Modified = DateTime.Now };
            Assert.Equal(1, skus.GetSkuList(new List<Sku> { red }, trade, 0));
            // The trailing ";update" marker is expected to be dropped from the stored property
            // name.
            Assert.Equal("color:red;size:L", Rows("GoodsProperty", id).Rows[0]["Properties_name"]);
            red.quantity = 4;
            red.properties_name = "color:pink;update";
            Sku blue = new Sku { shopid = id, num_iid = id, sku_id = id + 1, properties_name = "color:blue", Created = DateTime.Now, Modified = DateTime.Now };
            // Red already exists and blue is new, and both count toward the result of 2.
            Assert.Equal(2, skus.UpdateSkuList(new List<Sku> { red, blue }, id, trade, 0));
            DataRow row = Rows("GoodsProperty", id).Rows.Cast<DataRow>().Single(r => (long)r["Sku_id"] == id);
            Assert.Equal(4L, row["Quantity"]);
            Assert.Equal("color:pink", row["Properties_name"]);
            // A sku built without Created or Modified still updates one row.
            Assert.Equal(1, skus.UpdateSkuList(new List<Sku> { new Sku { shopid = id, num_iid = id, sku_id = id, quantity = 7, properties_name = "color:red" } }, id, trade, 0));
            using (SqlConnection conn = new SqlConnection(trade))
            {
                conn.Open();
                Assert.Equal(1, skus.InsertSkuModel(new Sku { shopid = id, num_iid = id, sku_id = id + 2 }, conn, 0));
            }
            // Deletes by shop id, removing red, blue and the sku id+2 inserted directly.
            Assert.Equal(3, skus.DeleteSkuInfo(id, trade));
        }

        [Fact]
        public void Trades_are_inserted_updated_printed_and_deleted()
        {
            long id = Database.NewId();
            SetHisMainInformation main = new SetHisMainInformation();
            // The created time uses whole seconds, so the equality check on the Created column
            // below can hold after the round trip.
            Trade order = new Trade { tid = id, shopid = id, seller_nick = "s", status = "NEW", total_fee = 19.8m, created = new DateTime(2026, 1, 2, 3, 4, 5) };
            Assert.Equal(1, main.GetTradingList(new List<Trade> { order }, trade));
            DataRow row = Rows("TradeList", id).Rows[0];
            Assert.Equal(19.8m, row["Total_fee"]);
            Assert.Equal(order.created, row["Created"]);
            Assert.Equal(DBNull.Value, row["Alipay_no"]);
            order.buyer_message = "fast";
            Trade second = new Trade { tid = id + 1, shopid = id, status = "NEW" };
            // Returns 1, yet the next line expects both trades for the shop, so the new trade is
            // stored as well.
            Assert.Equal(1, main.UpdateTradeList(new List<Trade> { order, second }, trade));
            // The second argument is a raw filter fragment placed into the query.
            Assert.Equal(2, main.GetPrintInfo(trade, "ShopId=" + id).Tables[0].Rows.Count);
            Assert.Equal(1, main.UpdateTradeStatue(trade, id, id, "SENT"));
            Assert.Equal("SENT", main.GetPrintInfo(trade, "Tid=" + id).Tables[0].Rows[0]["Status"]);
            Assert.Equal(2, main.DeleteMainTrade(new List<Trade> { order, second }, trade));
        }

        [Fact]
        public void Trade_details_are_inserted_updated_printed_and_deleted()
        {
            long id = Database.NewId();
            SetHisChildInformation child = new SetHisChildInformation();
            TradeDetail detail = new TradeDetail { tid = id, oid = id, shopid = id, title = "o'cup", price = 9.9m, num = 2, status = "NEW" };
            // The apostrophe in "o'cup" is expected to be removed, as with goods titles.
            Assert.Equal(1, child.GetTeadeDetail(new List<TradeDetail> { detail }, trade));
            Assert.Equal("ocup", Rows("OrdersList", id).Rows[0]["Title"]);
            detail.num = 3;
            TradeDetail second = new TradeDetail { tid = id, oid = id + 1, shopid = id, title = "plate" };
            Assert.Equal(1, child.UpdateOrserList(new List<TradeDetail> { detail, second }, trade));
            // Both orders share tid id, so updating the status by trade affects 2 rows.
            Assert.Equal(2, child.UpdateDetailStatue(trade, id, id, "SENT"));
            // The filter text can carry an ordering clause, which puts oid id first for the Num
            // check.
            DataSet printed = child.GetPrintChiledInfo(trade, "ShopId=" + id + " order by Oid");
            Assert.Equal(3L, printed.Tables[0].Rows[0]["Num"]);
            Assert.Equal(new[] { "SENT", "SENT" }, printed.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["Status"]));
            // An invalid filter makes the method return null instead of throwing.
            Assert.Null(child.GetPrintChiledInfo(trade, "NoSuchColumn=1"));
            Assert.Equal(2, child.DeleteChildTrade(new List<TradeDetail> { detail, second }, trade));
        }

        [Fact]
        public void Logistics_are_shipped_corrected_and_deleted()
        {
            long id = Database.NewId();
            SetLogicInformation logistics = new SetLogicInformation();
            SetHisMainInformation main = new SetHisMainInformation();
            // Seeds two trades so that the logistics updates below have TradeList rows to change.
            main.GetTradingList(new List<Trade> { new Trade { tid = id, shopid = id }, new Trade { tid = id + 1, shopid = id } }, trade);
            Logistics post = new Logistics { tid = id, shopid = id, receiver_name = "Li", receiver_mobile = "138", posttime = DateTime.Now, weight = 1.5m };
            Assert.Equal(1, logistics.GetShipping(new List<Logistics> { post }, trade));
            // Calling GetShipping again for the same trade still returns 1 and leaves a single
            // PostList row.
            Assert.Equal(1, logistics.GetShipping(new List<Logistics> { post }, trade));
            Assert.Equal(1.5m, Assert.Single(Rows("PostList", id).Rows.Cast<DataRow>())["Weight"]);
            Logistics tooLong = new Logistics { tid = id, shopid = id, receiver_mobile = new string('1', 51) };
            // A 51-character mobile number makes the insert fail with a result of 0, and the
            // existing row keeps "138".
            Assert.Equal(0, logistics.GetShipping(new List<Logistics> { tooLong }, trade));
            Assert.Equal("138", Assert.Single(Rows("PostList", id).Rows.Cast<DataRow>())["Receiver_mobile"]);
            post.receiver_name = "Wang";
            Assert.Equal(1, logistics.UpdateLogicSingleInfo(new List<Logistics> { post }, id, id.ToString(), trade));
            // The same update through the main-trade class writes the receiver name into
            // TradeList, while the call above writes it into PostList.
            Assert.Equal(1, main.UpdateLogicSingleInfo(new List<Logistics> { post }, id, id.ToString(), trade));
            Assert.Equal("Wang", Rows("PostList", id).Rows[0]["Receiver_name"]);
            Assert.Equal("Wang", Rows("TradeList", id).Rows.Cast<DataRow>().Single(r => (long)r["Tid"] == id)["Receiver_name"]);
            // The quote in "1'39" is expected to be stripped, giving "139" in TradeList.
            Logistics other = new Logistics { tid = id + 1, shopid = id, receiver_mobile = "1'39", seller_memo = "gift" };
            Logistics noMobile = new Logistics { tid = id, shopid = id, receiver_name = "Zhao" };
            // noMobile has no mobile set, yet its receiver name still updates trade id.
            Assert.Equal(2, main.UpdateLogicImportInfo(new List<Logistics> { other, noMobile }, id, trade));
            Assert.Equal("139", Rows("TradeList", id).Rows.Cast<DataRow>().Single(r => (long)r["Tid"] == id + 1)["Receiver_mobile"]);
            Assert.Equal("Zhao", Rows("TradeList", id).Rows.Cast<DataRow>().Single(r => (long)r["Tid"] == id)["Receiver_name"]);
            // PostList grows from one row to two after the main-class import.
            Assert.Equal(2, Rows("PostList", id).Rows.Count);
            Logistics third = new Logistics { tid = id + 2, shopid = id };
            // Post already has a row and third is new; the result is 1, while the row count below
            // rises to 3.
            Assert.Equal(1, logistics.UpdateLogicImportInfo(new List<Logistics> { post, third }, id, trade));
            Assert.Equal(3, Rows("PostList", id).Rows.Count);
            Assert.Equal(1, logistics.DeleteInportLogic(id, id + 2, trade));
        }

        [Fact]
        public void Queries_read_and_delete_one_trade_or_the_whole_shop()
        {
            long id = Database.NewId();
            new SetHisMainInformation().GetTradingList(new List<Trade> { new Trade { tid = id, shopid = id }, new Trade { tid = id + 1, shopid = id } }, trade);
            new SetHisChildInformation().GetTeadeDetail(new List<TradeDetail> { new TradeDetail { tid = id, oid = id, shopid = id, title = "a" }, new TradeDetail { tid = id, oid = id + 1, shopid = id, title = "b" }, new TradeDetail { tid = id + 1, oid = id + 2, shopid = id, title = "c" } }, trade);
            new SetLogicInformation().GetShipping(new List<Logistics> { new Logistics { tid = id, shopid = id } }, trade);
            QueryInformaotion query = new QueryInformaotion();
            using (SqlConnection conn = new SqlConnection(trade))
            {
                conn.Open();
                // An empty trade id widens each query to the whole shop, as the counts of 1 and 2
                // show.
                Assert.Equal(1, query.QueryTrade(id.ToString(), id, conn).Tables[0].Rows.Count);
                Assert.Equal(2, query.QueryTrade("", id, conn).Tables[0].Rows.Count);
                Assert.Equal(1, query.QueryTradeDetail(id.ToString(), (id + 1).ToString(), id, conn).Tables[0].Rows.Count);
                Assert.Equal(2, query.QueryTradeDetail(id.ToString(), "", id, conn).Tables[0].Rows.Count);
                Assert.Equal(1, query.GgetLogsic(id.ToString(), id, conn).Tables[0].Rows.Count);
                // Deletes step down from one order to one trade's orders to the whole shop; each
                // call removes the single order row still matching.
                Assert.Equal(1, query.DeleteTradedetail(id.ToString(), id.ToString(), id, conn));
                Assert.Equal(1, query.DeleteTradedetail(id.ToString(), "", id, conn));
                Assert.Equal(1, query.DeleteTradedetail("", "", id, conn));
                // The same narrowing applies to trades: first tid id, then the remaining trade of
                // the shop.
                Assert.Equal(1, query.DeleteTrade(id.ToString(), id, conn));
                Assert.Equal(1, query.DeleteTrade("", id, conn));
            }
        }

        [Fact]
        public void Users_log_in_and_their_times_are_recorded()
        {
            long id = Database.NewId();
            string name = "user" + id;
            // The user row is written to the shop-info database, which the login class reads.
            Database.Execute(Sqlserver.ConnectionShopinfo, "insert into UserInfo(UserId,UserName,UserPwd,IsDelete) values(@p0,@p1,'pw',0)", id, name);
            UserLogin login = new UserLogin();
            // CheckUser returns 1 for a matching name and password and 0 otherwise.
            Assert.Equal(1, login.CheckUser(name, "pw"));
            Assert.Equal(0, login.CheckUser(name, "wrong"));
            Assert.Equal(id, login.GetUserInfo(name).Tables[0].Rows[0]["UserId"]);
            Assert.Equal(1, login.UpdateUserLoginTime(id));
            Assert.IsType<DateTime>(login.GetUserInfo(name).Tables[0].Rows[0]["LastLoginTime"]);
            // 101 activity records are written for one user, and each insert still reports one
            // row.
            for (int i = 0; i < 101; i++)
            {
                Assert.Equal(1, login.InsertActivityUser(id, "10.0.0.1"));
            }
            Assert.Equal("10.0.0.1", Database.Select(Sqlserver.ConnectionShopinfo, "select LoginIP from ActivityUser where UserId=@p0", id).Rows[0][0]);
            // A ShopList row for the id must exist before UpdateShopLastServiceTime has a row to
            // change.
            new GetShopList().InsertShopinfo(id, "a", "", "k", "s", "x", 0);
            DateTime end = new DateTime(2027, 8, 9, 10, 11, 12);
            Assert.Equal(1, login.UpdateShopLastServiceTime(id, end));
            // The service end time is expected to round-trip exactly, down to the second.
            Assert.Equal(end, Database.Select(Sqlserver.ConnectionShopinfo, "select LastServiceTime from ShopList where ShopId=@p0", id).Rows[0][0]);
        }
    }
}
