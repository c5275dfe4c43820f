// Stand-in for SQL Server: listens on localhost and speaks just enough TDS for System.Data.SqlClient (no encryption,
// SQL logins of any user, SQL batches, sp_executesql with nvarchar and int parameters, int and nvarchar results).
// Each session runs its statements on the SQLite files of one folder. A plain working replacement, not Microsoft's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServer
{
    /// <summary>
    /// Serves TDS on loopback. One thread per connection reads whole messages, answers prelogin and
    /// login, and runs batches and sp_executesql calls through a Session. It writes the tokens back
    /// in 4096-byte packets, and any failure becomes an error token.
    /// </summary>
    public sealed class TdsServer : IDisposable
    {
        const byte Tabular = 0x04, Prelogin = 0x12, Login = 0x10, Batch = 0x01, Rpc = 0x03, Attention = 0x06;
        const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        const int PacketSize = 4096, ExecuteSql = 10;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        readonly string folder;
        TcpListener listener;

        /// <summary>A server on the database files of a folder.</summary>
        public TdsServer(string folder) { this.folder = folder; }

        public int Port { get; private set; }

        /// <summary>Starts listening on localhost (port 0: a free one).</summary>
        public void Start(int port)
        {
            Directory.CreateDirectory(folder);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener?.Stop();
        }

        public void Dispose()
        {
            Stop();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                Session session = null;
                try
                {
                    byte type, status;
                    byte[] message;
                    while ((message = Receive(stream, out type, out status)) != null)
                    {
                        var answer = new Tokens();
                        try
                        {
                            if ((status & 0x08) != 0) session?.Reset();
                            switch (type)
                            {
                                case Prelogin: answer.Prelogin(); break;
                                case Login: session = SignIn(message, answer); break;
                                case Batch:
                                    Run(session, Encoding.Unicode.GetString(message, Headers(message), message.Length - Headers(message)), null, answer);
                                    break;
                                case Rpc: Call(session, message, answer); break;
                                // Each connection handles one message at a time, so an attention
                                // is read only after the request before it has finished. Unlike
                                // SQL Server, nothing is cancelled; the attention is just
                                // acknowledged.
                                case Attention: answer.Done(DoneAttention, 0, 0); break;
                                default: throw new NotSupportedException("Unsupported TDS message type " + type + ".");
                            }
                        }
                        catch (Exception ex) when (!(ex is IOException))
                        {
                            answer = new Tokens();
                            answer.Error(ex.Message);
                        }
                        Send(stream, answer.ToArray());
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
        }

        /// <summary>
        /// No password is checked; only the database name is read from the login.
        /// </summary>
        Session SignIn(byte[] login, Tokens answer)
        {
            // LOGIN7's fixed part: offset and length (in characters) of the database name at 68
            string database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), 2 * BitConverter.ToUInt16(login, 70));
            var session = new Session(folder, database);
            if (database.Length == 0) database = "master";
            answer.EnvChange(1, database, "master");
            answer.Collation();
            answer.LoginAck();
            answer.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
            answer.Done(0, 0, 0);
            return session;
        }

        // RPC: only sp_executesql (statement, declarations, then the parameters).
        static void Call(Session session, byte[] message, Tokens answer)
        {
            var reader = new BinaryReader(new MemoryStream(message, Headers(message), message.Length - Headers(message)), Encoding.Unicode);
            int nameLength = reader.ReadUInt16();
            string procedure = nameLength == 0xFFFF ? (reader.ReadUInt16() == ExecuteSql ? "sp_executesql" : "") : new string(reader.ReadChars(nameLength));
            reader.ReadUInt16();
            if (!string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase)) throw new NotSupportedException("Could not find stored procedure '" + procedure + "'.");
            var values = new List<KeyValuePair<string, object>>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                string name = new string(reader.ReadChars(reader.ReadByte()));
                reader.ReadByte();
                values.Add(new KeyValuePair<string, object>(name, Value(reader)));
            }
            Run(session, values.Count > 0 ? values[0].Value as string : "", values.Skip(2).ToDictionary(v => v.Key, v => v.Value), answer);
        }

        // A parameter's TYPE_INFO and value: int (INTN) and nvarchar/nchar.
        static object Value(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0x26:
                    reader.ReadByte();
                    switch (reader.ReadByte())
                    {
                        case 0: return null;
                        case 1: return (int)reader.ReadByte();
                        case 2: return (int)reader.ReadInt16();
                        case 4: return reader.ReadInt32();
                        default: return reader.ReadInt64();
                    }
                case 0xE7: case 0xEF:
                    int max = reader.ReadUInt16();
                    reader.ReadBytes(Collation.Length);
                    byte[] bytes;
                    if (max == 0xFFFF)
                    {
                        if (reader.ReadUInt64() == ulong.MaxValue) return null;
                        var plp = new MemoryStream();
                        for (int chunk = reader.ReadInt32(); chunk > 0; chunk = reader.ReadInt32())
                            plp.Write(reader.ReadBytes(chunk), 0, chunk);
                        bytes = plp.ToArray();
                    }
                    else
                    {
                        int length = reader.ReadUInt16();
                        if (length == 0xFFFF) return null;
                        bytes = reader.ReadBytes(length);
                    }
                    return Encoding.Unicode.GetString(bytes);
                default:
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
        }

        static void Run(Session session, string batch, IDictionary<string, object> parameters, Tokens answer)
        {
            if (session == null) throw new InvalidOperationException("The session is not signed in.");
            List<Result> results = session.Run(batch, parameters);
            if (results.Count == 0) answer.Done(0, 0, 0);
            for (int i = 0; i < results.Count; i++)
            {
                Result result = results[i];
                if (result.Columns != null) answer.Rows(result);
                answer.Done((ushort)(DoneCount | (i < results.Count - 1 ? DoneMore : 0)), (ushort)(result.Columns != null ? 0xC1 : 0), result.Count);
            }
        }

        // ALL_HEADERS of a batch or RPC: its first 4 bytes are its whole length.
        static int Headers(byte[] message)
        {
            return message.Length >= 4 ? BitConverter.ToInt32(message, 0) : 0;
        }

        // A message: the data of its packets, read up to the one whose status marks the end.
        static byte[] Receive(Stream stream, out byte type, out byte status)
        {
            var data = new MemoryStream();
            type = status = 0;
            var header = new byte[8];
            bool first = true;
            while (true)
            {
                if (!ReadFully(stream, header, header.Length)) return null;
                if (first) { type = header[0]; status = header[1]; first = false; }
                var body = new byte[(header[2] << 8 | header[3]) - header.Length];
                if (!ReadFully(stream, body, body.Length)) return null;
                data.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return data.ToArray();
            }
        }

        static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0) return false;
            return true;
        }

        static void Send(Stream stream, byte[] data)
        {
            byte id = 1;
            int offset = 0;
            do
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + length == data.Length;
                var packet = new byte[length + 8];
                packet[0] = Tabular;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = id++;
                Buffer.BlockCopy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < data.Length);
        }

        // The tokens of one answer, little-endian.
        sealed class Tokens
        {
            readonly MemoryStream data = new MemoryStream();
            readonly BinaryWriter writer;

            public Tokens() { writer = new BinaryWriter(data, Encoding.Unicode); }

            public byte[] ToArray() { return data.ToArray(); }

            // PRELOGIN: VERSION, ENCRYPTION (not supported: no TLS follows), INSTOPT, THREADID, MARS.
            public void Prelogin()
            {
                byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
                int offset = options.Length * 5 + 1;
                for (int i = 0; i < options.Length; i++)
                {
                    writer.Write((byte)i);
                    writer.Write(BigEndian(offset));
                    writer.Write(BigEndian(options[i].Length));
                    offset += options[i].Length;
                }
                writer.Write((byte)0xFF);
                foreach (byte[] option in options) writer.Write(option);
            }

            public void EnvChange(byte type, string value, string old)
            {
                writer.Write((byte)0xE3);
                writer.Write((ushort)(3 + 2 * (value.Length + old.Length)));
                writer.Write(type);
                Text(value);
                Text(old);
            }

            // The SQL collation: without it the client fails on the first string parameter.
            public void Collation()
            {
                writer.Write((byte)0xE3);
                writer.Write((ushort)(3 + TdsServer.Collation.Length));
                writer.Write((byte)7);
                writer.Write((byte)TdsServer.Collation.Length);
                writer.Write(TdsServer.Collation);
                writer.Write((byte)0);
            }

            public void LoginAck()
            {
                const string program = "Microsoft SQL Server";
                writer.Write((byte)0xAD);
                writer.Write((ushort)(1 + 4 + 1 + 2 * program.Length + 4));
                writer.Write((byte)1);
                writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                Text(program);
                writer.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            }

            // COLMETADATA and ROWs: a column of ints (and nulls) is INTN, any other column NVARCHAR.
            public void Rows(Result result)
            {
                // Types are chosen from the values, not the columns. A result with no rows
                // declares every column int, and reals, dates and values beyond int range go out
                // as nvarchar text, where SQL Server sends each column's own type.
                bool[] ints = result.Columns.Select((c, i) => result.Rows.All(r => r[i] is DBNull || (r[i] is long && (long)r[i] >= int.MinValue && (long)r[i] <= int.MaxValue) || r[i] is int)).ToArray();
                writer.Write((byte)0x81);
                writer.Write((ushort)result.Columns.Length);
                for (int i = 0; i < result.Columns.Length; i++)
                {
                    writer.Write(0);
                    writer.Write((ushort)0x0009);
                    if (ints[i]) writer.Write(new byte[] { 0x26, 4 });
                    else
                    {
                        writer.Write((byte)0xE7);
                        writer.Write((ushort)8000);
                        writer.Write(TdsServer.Collation);
                    }
                    Text(result.Columns[i]);
                }
                foreach (object[] row in result.Rows)
                {
                    writer.Write((byte)0xD1);
                    for (int i = 0; i < row.Length; i++)
                    {
                        if (ints[i])
                        {
                            writer.Write((byte)(row[i] is DBNull ? 0 : 4));
                            if (!(row[i] is DBNull)) writer.Write(Convert.ToInt32(row[i]));
                        }
                        else if (row[i] is DBNull) writer.Write((ushort)0xFFFF);
                        else
                        {
                            string text = Convert.ToString(row[i], System.Globalization.CultureInfo.InvariantCulture);
                            writer.Write((ushort)(2 * text.Length));
                            writer.Write(text.ToCharArray());
                        }
                    }
                }
            }

            public void Done(ushort status, ushort command, long count)
            {
                writer.Write((byte)0xFD);
                writer.Write(status);
                writer.Write(command);
                writer.Write(count);
            }

            // ERROR (class 16, a user's error; the client raises SqlException with its message), then the end of the request.
            public void Error(string message)
            {
                writer.Write((byte)0xAA);
                writer.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 1 + 4));
                writer.Write(50000);
                writer.Write((byte)1);
                writer.Write((byte)16);
                writer.Write((ushort)message.Length);
                writer.Write(message.ToCharArray());
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write(0);
                Done(DoneError, 0, 0);
            }

            void Text(string value)
            {
                writer.Write((byte)value.Length);
                writer.Write(value.ToCharArray());
            }

            static byte[] BigEndian(int value)
            {
                return new[] { (byte)(value >> 8), (byte)value };
            }
        }
    }
}
