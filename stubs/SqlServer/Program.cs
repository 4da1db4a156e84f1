// Stand-in for SQL Server, for runs and tests where no SQL Server can be had. It speaks the TDS 7.4
// that System.Data.SqlClient sends for stored procedure calls (PRELOGIN, LOGIN7, RPC) and runs each
// procedure on one in-memory SQLite database. No TLS, no SQL batches, no credential check.
// Start: SqlServer PORT SCRIPT.sql...   (listens on 127.0.0.1:PORT; every catalog is the one database)
// Scripts: batches split by lines that hold only GO. "CREATE PROCEDURE name ... AS body" stores body,
// SQLite statements using the parameters by their @names; any other batch runs as it is. In a body,
// a result column named RETURN_VALUE is the return status and one named after an OUTPUT parameter
// is that parameter's value.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    class Program
    {
        static readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        static readonly Dictionary<string, string> procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        static void Main(string[] args)
        {
            db.Open();
            foreach (string script in args.Skip(1))
            {
                foreach (string batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    Match procedure = Regex.Match(batch, @"^(?:\s|--[^\n]*)*CREATE\s+PROC(?:EDURE)?\s+(\S+).*?\bAS\b(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    if (procedure.Success)
                        procedures[Unbracket(procedure.Groups[1].Value)] = procedure.Groups[2].Value;
                    else if (batch.Trim() != "")
                        new SqliteCommand(batch, db).ExecuteNonQuery();
                }
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static string Unbracket(string name)
        {
            return name.Replace("[", "").Replace("]", "");
        }

        // nvarchar or xml text: USHORT length and chars, or PLP chunks; null for NULL
        static string Text(byte[] m, ref int p, bool plp)
        {
            MemoryStream text = new MemoryStream();
            if (!plp)
            {
                int length = BitConverter.ToUInt16(m, p);
                p += 2;
                if (length == 0xFFFF)
                    return null;
                text.Write(m, p, length);
                p += length;
            }
            else
            {
                bool isNull = BitConverter.ToUInt64(m, p) == ulong.MaxValue;
                p += 8;
                if (isNull)
                    return null;
                for (int length; (length = BitConverter.ToInt32(m, p)) != 0; p += 4 + length)
                    text.Write(m, p + 4, length);
                p += 4;
            }
            return Encoding.Unicode.GetString(text.ToArray()).TrimStart('\uFEFF');
        }

        static void Serve(TcpClient client)
        {
            int packetSize = 4096;
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        MemoryStream message = new MemoryStream();
                        byte[] header = new byte[8];
                        do
                        {
                            stream.ReadExactly(header);
                            byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                            stream.ReadExactly(payload);
                            message.Write(payload);
                        } while ((header[1] & 1) == 0);

                        byte[] m = message.ToArray();
                        Reply reply = new Reply();
                        switch (header[0])
                        {
                            case 0x12: // PRELOGIN: version 11.0, encryption not supported
                                reply.W.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 11, 0, 0, 0, 0, 0, 2 });
                                break;
                            case 0x10: // LOGIN7
                                packetSize = BitConverter.ToInt32(m, 8);
                                string database = Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 68), BitConverter.ToUInt16(m, 70) * 2);
                                reply.Token(0xAD, w =>
                                {
                                    w.Write((byte)1);
                                    w.Write(new byte[] { 0x74, 0, 0, 4 });
                                    Reply.BVarChar(w, "SQL Server stand-in");
                                    w.Write(new byte[] { 11, 0, 0, 0 });
                                });
                                reply.EnvChange(1, database, "master");
                                reply.Token(0xE3, w =>
                                {
                                    w.Write((byte)7);
                                    w.Write((byte)collation.Length);
                                    w.Write(collation);
                                    w.Write((byte)0);
                                });
                                reply.EnvChange(4, packetSize.ToString(), "4096");
                                reply.Done(0xFD, 0, 0);
                                break;
                            case 0x03: // RPC
                                // All RPCs from every connection run one at a time under this
                                // lock, unlike SQL Server, which runs requests from different
                                // sessions concurrently.
                                lock (db)
                                {
                                    Rpc(m, reply);
                                }
                                break;
                            default:
                                reply.Error("The SQL Server stand-in answers stored procedure calls only");
                                reply.Done(0xFD, 2, 0);
                                break;
                        }
                        reply.Send(stream, packetSize);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        static void Rpc(byte[] m, Reply reply)
        {
            int p = BitConverter.ToInt32(m, 0); // past ALL_HEADERS
            int length = BitConverter.ToUInt16(m, p);
            string name = Encoding.Unicode.GetString(m, p + 2, length * 2);
            p += 2 + length * 2 + 2; // name, option flags
            SqliteCommand cmd = db.CreateCommand();
            List<(string Name, byte Type, byte Length)> outputs = new List<(string, byte, byte)>();
            while (p < m.Length)
            {
                string parameter = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
                p += 1 + m[p] * 2;
                bool output = (m[p++] & 1) != 0;
                byte type = m[p++];
                byte maxLength = m[p];
                object value = null;
                if (type == 0xE7 || type == 0xF1) // nvarchar: max length, collation; xml: schema flag
                {
                    bool plp = type == 0xF1 || BitConverter.ToUInt16(m, p) == 0xFFFF;
                    p += type == 0xF1 ? 1 : 7;
                    value = Text(m, ref p, plp);
                }
                else // uniqueidentifier, intn, datetimen: max length, then length and bytes
                {
                    byte size = m[p + 1];
                    byte[] bytes = m.Skip(p + 2).Take(size).ToArray();
                    p += 2 + size;
                    if (size == 0)
                        value = null;
                    else if (type == 0x24)
                        value = new Guid(bytes).ToString();
                    else if (type == 0x6F)
                        value = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(bytes, 0)).AddMilliseconds(BitConverter.ToInt32(bytes, 4) * 10 / 3.0).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    else
                        value = size == 8 ? BitConverter.ToInt64(bytes) : size == 4 ? BitConverter.ToInt32(bytes) : size == 2 ? BitConverter.ToInt16(bytes) : bytes[0];
                }
                if (output) // an nvarchar or xml output goes back as nvarchar
                    outputs.Add((parameter, type == 0xF1 ? (byte)0xE7 : type, maxLength));
                cmd.Parameters.AddWithValue(parameter, value ?? DBNull.Value);
            }

            int status = 0;
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // The name is matched as written, with only brackets dropped and case ignored, so
                // a procedure created as dbo.X is found only when called as dbo.X, unlike SQL
                // Server, which also resolves X through the default schema.
                if (!procedures.TryGetValue(Unbracket(name), out string body))
                    throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
                cmd.CommandText = body;
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount == 0)
                            continue;
                        string[] columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                        if (columns.Any(c => c == "RETURN_VALUE" || outputs.Any(o => o.Name.Equals("@" + c, StringComparison.OrdinalIgnoreCase))))
                        {
                            if (reader.Read())
                            {
                                for (int i = 0; i < columns.Length; i++)
                                    values["@" + columns[i]] = reader.GetValue(i);
                            }
                            continue;
                        }
                        reply.Token(0x81, columns.Length);
                        foreach (string column in columns)
                        {
                            reply.W.Write(0);
                            reply.W.Write((ushort)1); // nullable
                            reply.NVarCharType();
                            Reply.BVarChar(reply.W, column);
                        }
                        long rows = 0;
                        for (; reader.Read(); rows++)
                        {
                            reply.W.Write((byte)0xD1);
                            for (int i = 0; i < columns.Length; i++)
                                reply.NVarChar(reader.GetValue(i));
                        }
                        reply.Done(0xFF, 0x11, rows);
                    } while (reader.NextResult());
                }
                if (values.TryGetValue("@RETURN_VALUE", out object returned))
                    status = Convert.ToInt32(returned);
            }
            catch (Exception e)
            {
                reply.Error(e.Message);
                reply.Done(0xFE, 2, 0);
                return;
            }

            reply.W.Write((byte)0x79); // RETURNSTATUS
            reply.W.Write(status);
            for (ushort ordinal = 0; ordinal < outputs.Count; ordinal++)
            {
                var o = outputs[ordinal];
                values.TryGetValue(o.Name, out object value);
                reply.W.Write((byte)0xAC); // RETURNVALUE
                reply.W.Write(ordinal);
                Reply.BVarChar(reply.W, o.Name);
                reply.W.Write((byte)1);
                reply.W.Write(0);
                reply.W.Write((ushort)0);
                if (o.Type == 0xE7)
                {
                    reply.NVarCharType();
                    reply.NVarChar(value);
                    continue;
                }
                reply.W.Write(o.Type);
                reply.W.Write(o.Length);
                if (value == null || value is DBNull)
                {
                    reply.W.Write((byte)0);
                    continue;
                }
                reply.W.Write(o.Length);
                reply.W.Write(BitConverter.GetBytes(Convert.ToInt64(value)), 0, o.Length);
            }
            reply.Done(0xFE, 0, 0);
        }
    }

    class Reply
    {
        readonly MemoryStream buffer = new MemoryStream();
        public readonly BinaryWriter W;

        public Reply()
        {
            W = new BinaryWriter(buffer, Encoding.Unicode);
        }

        public static void BVarChar(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        // TYPE_INFO of nvarchar(4000), the type every value travels as
        public void NVarCharType()
        {
            W.Write((byte)0xE7);
            W.Write((ushort)8000);
            W.Write(Program.collation);
        }

        // an nvarchar value: its length in bytes and its chars, or 0xFFFF for NULL
        public void NVarChar(object value)
        {
            if (value == null || value is DBNull)
            {
                W.Write((ushort)0xFFFF);
                return;
            }
            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
            W.Write((ushort)text.Length);
            W.Write(text);
        }

        public void Token(byte token, int count)
        {
            W.Write(token);
            W.Write((ushort)count);
        }

        // a token whose body is preceded by its length
        public void Token(byte token, Action<BinaryWriter> body)
        {
            MemoryStream part = new MemoryStream();
            body(new BinaryWriter(part, Encoding.Unicode));
            Token(token, (int)part.Length);
            W.Write(part.ToArray());
        }

        public void EnvChange(byte type, string value, string old)
        {
            Token(0xE3, w =>
            {
                w.Write(type);
                BVarChar(w, value);
                BVarChar(w, old);
            });
        }

        public void Error(string message)
        {
            Token(0xAA, w =>
            {
                w.Write(50000);
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)message.Length);
                w.Write(Encoding.Unicode.GetBytes(message));
                BVarChar(w, "SqlServer");
                BVarChar(w, "");
                w.Write(1);
            });
        }

        public void Done(byte token, ushort status, long rows)
        {
            W.Write(token);
            W.Write(status);
            W.Write((ushort)0);
            W.Write(rows);
        }

        // cuts the reply into tabular result packets of the negotiated size
        public void Send(Stream stream, int packetSize)
        {
            byte[] data = buffer.ToArray();
            int offset = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(packetSize - 8, data.Length - offset);
                bool last = offset + n == data.Length;
                stream.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
                stream.Write(data, offset, n);
                offset += n;
            } while (offset < data.Length);
        }
    }
}
