// Stand-in for SQL Server, for running and testing the DAL library on a machine without one.
// It speaks the part of TDS 7.4 that System.Data.SqlClient uses: PRELOGIN without encryption,
// LOGIN7, SQL batches, sp_executesql RPC calls, transactions, result sets, row counts and errors.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SqlServerStandIn
{
    public static class TdsServer
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);
        private static long descriptors;

        /// <summary>
        /// Starts listening at the port that the settings' connection strings name; returns the port
        /// </summary>
        public static int Start(string settingsFile, string schemaFile)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = XDocument.Load(settingsFile).Descendants("add").First().Attribute("connectionString").Value;
            string[] source = builder["Data Source"].ToString().Split(',');
            int port = source.Length > 1 ? int.Parse(source[1]) : 1433;
            SqliteBackend backend = new SqliteBackend(File.ReadAllText(schemaFile));
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread accept = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client, backend)) { IsBackground = true }.Start();
                }
            });
            accept.IsBackground = true;
            accept.Start();
            return port;
        }

        private static void Serve(TcpClient client, SqliteBackend backend)
        {
            string catalog = "master";
            int packetSize = 4096;
            long transaction = 0;
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] message = ReadMessage(stream, out type);
                        if (message == null)
                        {
                            return;
                        }
                        TokenWriter w = new TokenWriter();
                        switch (type)
                        {
                            case 0x12:
                                WritePrelogin(w);
                                break;
                            // Any login is accepted here: no user name or password is read or
                            // checked, and the database name is not validated, unlike SQL Server,
                            // which rejects bad credentials or an unknown database.
                            case 0x10:
                                packetSize = BitConverter.ToInt32(message, 8);
                                catalog = Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, 68), BitConverter.ToUInt16(message, 70) * 2);
                                if (catalog == "")
                                {
                                    catalog = "master";
                                }
                                WriteLoginAck(w, catalog, packetSize);
                                break;
                            case 0x01:
                                int headers = BitConverter.ToInt32(message, 0);
                                string sql = Encoding.Unicode.GetString(message, headers, message.Length - headers);
                                Run(w, backend, catalog, sql, new Dictionary<string, object>(), false);
                                break;
                            case 0x03:
                                RunRpc(w, backend, catalog, new Reader(message));
                                break;
                            // Attention only gets an acknowledging DONE; each request has already
                            // run to its end before the next message is read, so nothing is
                            // cancelled, unlike SQL Server, which stops the running batch.
                            case 0x06:
                                w.Done(0xFD, 0x20, 0, 0);
                                break;
                            case 0x0E:
                                transaction = RunTransaction(w, backend, catalog, new Reader(message), transaction);
                                break;
                            default:
                                w.Done(0xFD, 0, 0, 0);
                                break;
                        }
                        Send(stream, w.ToArray(), packetSize);
                    }
                }
                catch (IOException)
                {
                }
                finally
                {
                    if (transaction != 0)
                    {
                        backend.Transaction(catalog, "rollback");
                    }
                }
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFully(stream, header, 8))
                {
                    return null;
                }
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(stream, body, body.Length))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                {
                    return message.ToArray();
                }
            }
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                {
                    return false;
                }
                done += n;
            }
            return true;
        }

        private static void Send(Stream stream, byte[] data, int packetSize)
        {
            int chunk = packetSize - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(chunk, data.Length - offset);
                bool last = offset + length >= data.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < data.Length);
        }

        private static void WritePrelogin(TokenWriter w)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, MARS, terminator
            byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
            byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Byte(tokens[i]);
                w.Byte((byte)(offset >> 8));
                w.Byte((byte)offset);
                w.Byte(0);
                w.Byte((byte)options[i].Length);
                offset += options[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] option in options)
            {
                w.Bytes(option);
            }
        }

        private static void WriteLoginAck(TokenWriter w, string catalog, int packetSize)
        {
            w.EnvChange(1, Encoding.Unicode.GetBytes(catalog), Encoding.Unicode.GetBytes("master"), true);
            w.EnvChange(7, Collation, new byte[0], false);
            w.EnvChange(4, Encoding.Unicode.GetBytes(packetSize.ToString()), Encoding.Unicode.GetBytes("4096"), true);
            TokenWriter ack = new TokenWriter();
            ack.Byte(0x01);
            ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.BVarChar("SQL Server stand-in");
            ack.Bytes(new byte[] { 16, 0, 0x10, 0x00 });
            w.Byte(0xAD);
            w.UShort(ack.Length);
            w.Bytes(ack.ToArray());
            w.Done(0xFD, 0, 0, 0);
        }

        /// <summary>
        /// A transaction manager request: TM_BEGIN_XACT (5), TM_COMMIT_XACT (7) or TM_ROLLBACK_XACT (8);
        /// returns the descriptor of the session's transaction, 0 when it has none
        /// </summary>
        private static long RunTransaction(TokenWriter w, SqliteBackend backend, string catalog, Reader r, long transaction)
        {
            r.Skip(r.Int() - 4);
            ushort request = r.UShort();
            try
            {
                if (request == 5 && transaction == 0)
                {
                    backend.Transaction(catalog, "begin");
                    transaction = Interlocked.Increment(ref descriptors);
                    w.EnvChange(8, BitConverter.GetBytes(transaction), new byte[0], false);
                }
                else if ((request == 7 || request == 8) && transaction != 0)
                {
                    long ended = transaction;
                    transaction = 0;
                    backend.Transaction(catalog, request == 7 ? "commit" : "rollback");
                    w.EnvChange((byte)(request + 2), new byte[0], BitConverter.GetBytes(ended), false);
                }
                else
                {
                    throw new NotSupportedException("Transaction request " + request + " is not supported here.");
                }
            }
            catch (Exception ex)
            {
                w.Error(ex.Message);
                w.Done(0xFD, 0x02, 0, 0);
                return transaction;
            }
            w.Done(0xFD, 0, 0, 0);
            return transaction;
        }

        private static void RunRpc(TokenWriter w, SqliteBackend backend, string catalog, Reader r)
        {
            r.Skip(r.Int() - 4);
            ushort nameLength = r.UShort();
            string procedure = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "?") : r.Unicode(nameLength);
            r.UShort();
            List<KeyValuePair<string, object>> args = new List<KeyValuePair<string, object>>();
            try
            {
                while (!r.AtEnd)
                {
                    string name = r.Unicode(r.Byte());
                    r.Byte();
                    args.Add(new KeyValuePair<string, object>(name, r.Value()));
                }
            }
            catch (NotSupportedException ex)
            {
                w.Error(ex.Message);
                w.Done(0xFE, 0x02, 0, 0);
                return;
            }
            // Only sp_executesql is run; any other procedure gets a not-found error here, where
            // SQL Server would execute it.
            if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || args.Count == 0)
            {
                w.Error("Could not find stored procedure '" + procedure + "'.");
                w.Done(0xFE, 0x02, 0, 0);
                return;
            }
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            for (int i = 2; i < args.Count; i++)
            {
                parameters[args[i].Key] = args[i].Value;
            }
            if (Run(w, backend, catalog, (string)args[0].Value, parameters, true))
            {
                // The return status is always 0 and output parameter values are never sent back,
                // unlike SQL Server, which returns the executed procedure's status and output
                // values.
                w.Byte(0x79);
                w.Int(0);
                w.Done(0xFE, 0, 0xE0, 0);
            }
            else
            {
                w.Done(0xFE, 0x02, 0xE0, 0);
            }
        }

        /// <summary>
        /// Writes the result of one statement: ERROR, or COLMETADATA and ROWs, then DONE (DONEINPROC inside an RPC)
        /// </summary>
        private static bool Run(TokenWriter w, SqliteBackend backend, string catalog, string sql, Dictionary<string, object> parameters, bool inProc)
        {
            byte done = (byte)(inProc ? 0xFF : 0xFD);
            byte more = (byte)(inProc ? 0x01 : 0x00);
            StatementResult result;
            try
            {
                result = backend.Execute(catalog, sql, parameters);
            }
            catch (Exception ex)
            {
                w.Error(ex.Message);
                w.Done(done, (ushort)(0x02 | more), 0, 0);
                return false;
            }
            if (result.Rows == null)
            {
                w.Done(done, (ushort)(0x10 | more), 0xC3, result.RecordsAffected);
                return true;
            }
            int[] scales = new int[result.Kinds.Length];
            for (int i = 0; i < scales.Length; i++)
            {
                // Decimal columns are described with precision 38 and the largest scale among the
                // returned values (0 when there are no rows), unlike SQL Server, which sends each
                // column's declared precision and scale.
                scales[i] = result.Rows.Select(row => row[i] is decimal d ? (decimal.GetBits(d)[3] >> 16) & 0xFF : 0).DefaultIfEmpty(0).Max();
            }
            w.Byte(0x81);
            w.UShort(result.Names.Length);
            for (int i = 0; i < result.Names.Length; i++)
            {
                w.Int(0);
                // Every column is flagged nullable with user type 0, unlike SQL Server, which
                // reports each column's real nullability.
                w.UShort(0x0001);
                w.TypeInfo(result.Kinds[i], scales[i]);
                w.BVarChar(result.Names[i]);
            }
            foreach (object[] row in result.Rows)
            {
                w.Byte(0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    w.Value(result.Kinds[i], scales[i], row[i]);
                }
            }
            w.Done(done, (ushort)(0x10 | more), 0xC1, result.Rows.Count);
            return true;
        }

        private class TokenWriter
        {
            private readonly MemoryStream data = new MemoryStream();

            public int Length
            {
                get { return (int)data.Length; }
            }

            public byte[] ToArray()
            {
                return data.ToArray();
            }

            public void Byte(byte value)
            {
                data.WriteByte(value);
            }

            public void Bytes(byte[] value)
            {
                data.Write(value, 0, value.Length);
            }

            public void UShort(int value)
            {
                Bytes(BitConverter.GetBytes((ushort)value));
            }

            public void Int(int value)
            {
                Bytes(BitConverter.GetBytes(value));
            }

            public void BVarChar(string value)
            {
                Byte((byte)value.Length);
                Bytes(Encoding.Unicode.GetBytes(value));
            }

            public void EnvChange(byte type, byte[] newValue, byte[] oldValue, bool unicode)
            {
                int divisor = unicode ? 2 : 1;
                Byte(0xE3);
                UShort(3 + newValue.Length + oldValue.Length);
                Byte(type);
                Byte((byte)(newValue.Length / divisor));
                Bytes(newValue);
                Byte((byte)(oldValue.Length / divisor));
                Bytes(oldValue);
            }

            public void Done(byte token, ushort status, ushort command, long count)
            {
                Byte(token);
                UShort(status);
                UShort(command);
                Bytes(BitConverter.GetBytes(count));
            }

            public void Error(string message)
            {
                TokenWriter body = new TokenWriter();
                body.Int(50000);
                body.Byte(1);
                body.Byte(16);
                body.UShort(message.Length);
                body.Bytes(Encoding.Unicode.GetBytes(message));
                body.BVarChar("stand-in");
                body.BVarChar("");
                body.Int(1);
                Byte(0xAA);
                UShort(body.Length);
                Bytes(body.ToArray());
            }

            public void TypeInfo(char kind, int scale)
            {
                switch (kind)
                {
                    case 'I':
                        Bytes(new byte[] { 0x26, 4 });
                        break;
                    case 'L':
                        Bytes(new byte[] { 0x26, 8 });
                        break;
                    case 'M':
                        Bytes(new byte[] { 0x6A, 17, 38, (byte)scale });
                        break;
                    case 'F':
                        Bytes(new byte[] { 0x6D, 8 });
                        break;
                    case 'D':
                        Bytes(new byte[] { 0x6F, 8 });
                        break;
                    // Any other kind, text included, is described as nvarchar(4000), and Value
                    // cuts longer strings to 4000 characters, unlike SQL Server, which returns
                    // longer values whole as nvarchar(max).
                    default:
                        Byte(0xE7);
                        UShort(8000);
                        Bytes(Collation);
                        break;
                }
            }

            public void Value(char kind, int scale, object value)
            {
                if (value == null)
                {
                    if (kind == 'S')
                    {
                        UShort(0xFFFF);
                    }
                    else
                    {
                        Byte(0);
                    }
                    return;
                }
                switch (kind)
                {
                    case 'I':
                        Byte(4);
                        Int((int)value);
                        break;
                    case 'L':
                        Byte(8);
                        Bytes(BitConverter.GetBytes((long)value));
                        break;
                    case 'M':
                        decimal number = (decimal)value;
                        byte[] magnitude = new BigInteger(Math.Abs(number) * (decimal)Math.Pow(10, scale)).ToByteArray();
                        Byte(17);
                        Byte((byte)(number < 0 ? 0 : 1));
                        Bytes(magnitude.Concat(new byte[16]).Take(16).ToArray());
                        break;
                    case 'F':
                        Byte(8);
                        Bytes(BitConverter.GetBytes((double)value));
                        break;
                    case 'D':
                        TimeSpan span = (DateTime)value - BaseDate;
                        Byte(8);
                        Int((int)Math.Floor(span.TotalDays));
                        Bytes(BitConverter.GetBytes((uint)Math.Round((span - TimeSpan.FromDays(Math.Floor(span.TotalDays))).TotalMilliseconds * 0.3)));
                        break;
                    default:
                        string text = (string)value;
                        if (text.Length > 4000)
                        {
                            text = text.Substring(0, 4000);
                        }
                        UShort(text.Length * 2);
                        Bytes(Encoding.Unicode.GetBytes(text));
                        break;
                }
            }
        }

        private class Reader
        {
            private readonly byte[] data;
            private int position;

            public Reader(byte[] message)
            {
                data = message;
            }

            public bool AtEnd
            {
                get { return position >= data.Length; }
            }

            public void Skip(int count)
            {
                position += count;
            }

            public byte Byte()
            {
                return data[position++];
            }

            public byte[] Bytes(int count)
            {
                byte[] value = new byte[count];
                Array.Copy(data, position, value, 0, count);
                position += count;
                return value;
            }

            public ushort UShort()
            {
                return BitConverter.ToUInt16(Bytes(2), 0);
            }

            public int Int()
            {
                return BitConverter.ToInt32(Bytes(4), 0);
            }

            public string Unicode(int chars)
            {
                return Encoding.Unicode.GetString(Bytes(chars * 2));
            }

            /// <summary>
            /// Reads the TYPE_INFO and the value of one RPC parameter
            /// </summary>
            public object Value()
            {
                byte type = Byte();
                switch (type)
                {
                    case 0x26:
                    case 0x68:
                    case 0x6D:
                    case 0x6F:
                        Byte();
                        byte length = Byte();
                        byte[] raw = Bytes(length);
                        if (length == 0)
                        {
                            return null;
                        }
                        if (type == 0x68)
                        {
                            return raw[0] != 0;
                        }
                        if (type == 0x6D)
                        {
                            return length == 4 ? BitConverter.ToSingle(raw, 0) : BitConverter.ToDouble(raw, 0);
                        }
                        if (type == 0x6F)
                        {
                            return length == 4
                                ? BaseDate.AddDays(BitConverter.ToUInt16(raw, 0)).AddMinutes(BitConverter.ToUInt16(raw, 2))
                                : BaseDate.AddDays(BitConverter.ToInt32(raw, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(raw, 4) / 0.3));
                        }
                        return length == 1 ? raw[0] : length == 2 ? BitConverter.ToInt16(raw, 0) : length == 4 ? BitConverter.ToInt32(raw, 0) : (object)BitConverter.ToInt64(raw, 0);
                    case 0x6A:
                    case 0x6C:
                        Byte();
                        Byte();
                        int scale = Byte();
                        int size = Byte();
                        if (size == 0)
                        {
                            return null;
                        }
                        bool positive = Byte() == 1;
                        decimal magnitude = (decimal)new BigInteger(Bytes(size - 1).Concat(new byte[] { 0 }).ToArray()) / (decimal)Math.Pow(10, scale);
                        return positive ? magnitude : -magnitude;
                    case 0xE7:
                    case 0xEF:
                        ushort maxLength = UShort();
                        Bytes(5);
                        if (maxLength == 0xFFFF)
                        {
                            return PartlyLengthPrefixed();
                        }
                        ushort bytes = UShort();
                        return bytes == 0xFFFF ? null : Encoding.Unicode.GetString(Bytes(bytes));
                    default:
                        // A parameter of any other type fails the whole call here, while SQL
                        // Server accepts the other TDS parameter types as well.
                        throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
                }
            }

            private string PartlyLengthPrefixed()
            {
                if (BitConverter.ToUInt64(Bytes(8), 0) == ulong.MaxValue)
                {
                    return null;
                }
                MemoryStream text = new MemoryStream();
                int chunk;
                while ((chunk = Int()) != 0)
                {
                    text.Write(Bytes(chunk), 0, chunk);
                }
                return Encoding.Unicode.GetString(text.ToArray());
            }
        }
    }
}
