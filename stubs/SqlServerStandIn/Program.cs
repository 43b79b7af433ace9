// Stand-in for SQL Server, for running and testing the DAL library on a machine without one.
// It listens on 127.0.0.1 at the port of the shipped settings and hands the SQL to SQLite.
using System;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        /// <summary>
        /// args: [settings file] [schema file], by default src/App.config and src/Schema.sql
        /// </summary>
        public static void Main(string[] args)
        {
            string settings = args.Length > 0 ? args[0] : "src/App.config";
            string schema = args.Length > 1 ? args[1] : "src/Schema.sql";
            int port = TdsServer.Start(settings, schema);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
