using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net.Sockets;
using SQLHelper;

namespace DAL.Tests
{
    /// <summary>
    /// Connects the tests to the SQL Server stand-in, starting it in this process when none is listening
    /// </summary>
    public static class Database
    {
        public static readonly string Trade;

        static Database()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(Sqlserver.connectionString);
            // The data source must be in host,port form; without a comma, source[1] doesn't exist
            // and the type fails to initialize.
            string[] source = builder.DataSource.Split(',');
            try
            {
                new TcpClient(source[0], int.Parse(source[1])).Dispose();
            }
            catch (SocketException)
            {
                SqlServerStandIn.TdsServer.Start(Path.Combine(AppContext.BaseDirectory, "testhost.dll.config"), Path.Combine(AppContext.BaseDirectory, "Schema.sql"));
            }
            builder.InitialCatalog = "TradeData";
            Trade = builder.ConnectionString;
        }

        /// <summary>
        /// The seed comes from the clock, so separate runs rarely reuse ids: ticks ending in
        /// 123456789 give 12345678900, and the first NewId returns 12345678901.
        /// </summary>
        private static long next = DateTime.Now.Ticks % 1000000000 * 100;

        public static long NewId()
        {
            return System.Threading.Interlocked.Increment(ref next);
        }

        public static long Execute(string connection, string sql, params object[] values)
        {
            using (SqlConnection conn = new SqlConnection(connection))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                }
                return cmd.ExecuteNonQuery();
            }
        }

        public static DataTable Select(string connection, string sql, params object[] values)
        {
            using (SqlConnection conn = new SqlConnection(connection))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                DataTable table = new DataTable();
                new SqlDataAdapter(cmd).Fill(table);
                return table;
            }
        }
    }
}
