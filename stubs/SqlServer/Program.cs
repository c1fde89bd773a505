// Stand-in for Microsoft SQL Server, which cannot be had here: a small server that speaks the part of
// TDS 7.4 that Mono's System.Data.SqlClient uses (PRELOGIN without encryption, LOGIN7 accepting any
// login, SQL batches, RPC calls of stored procedures by name and sp_executesql) and keeps its data in
// an in-memory SQLite database (Database.cs). Usage: SqlServer PORT SCHEMA.sql (T-SQL, batches split
// on GO lines). Prints one line with "ready" when it accepts connections on 127.0.0.1:PORT.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Threading;

namespace SqlServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            Database db = new Database();
            db.LoadSchema(args[1]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in ready on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client, db).Serve()) { IsBackground = true }.Start();
            }
        }
    }

    // The TYPE_INFO of a parameter as the client sent it, kept to answer an output parameter in kind.
    class TypeInfo
    {
        public byte Type;
        public int Length;
        public byte Scale;
        public byte[] Raw;
        public bool Sized => Type == 0xE7 || Type == 0xA7 || Type == 0xEF || Type == 0xAF || Type == 0xA5 || Type == 0xAD;
        public bool Plp => Length == 0xFFFF && Sized;
    }

    class Session
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS
        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly Database db;
        string login = "sa";
        byte[] data;
        int pos;

        public Session(TcpClient client, Database db)
        {
            this.client = client;
            this.db = db;
            stream = client.GetStream();
        }

        public void Serve()
        {
            try
            {
                byte type;
                while ((type = ReadMessage()) != 0)
                {
                    MemoryStream output = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(output, Encoding.Unicode);
                    switch (type)
                    {
                        case 0x12: PreLogin(w); break;
                        case 0x10: Login(w); break;
                        case 0x01: Batch(w); break;
                        case 0x03: Rpc(w); break;
                        // An attention is acknowledged at once; each command has already run to
                        // its end under Database's lock, so nothing is cancelled as SQL Server
                        // would cancel a running command.
                        case 0x06: Done(w, 0xFD, 0x20, 0, 0); break;
                        default: Done(w, 0xFD, 0, 0, 0); break;
                    }
                    Send(output.ToArray());
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                client.Close();
            }
        }

        byte ReadMessage()
        {
            MemoryStream message = new MemoryStream();
            byte type, status;
            do
            {
                byte[] header = ReadExactly(8);
                if (header == null) return 0;
                type = header[0];
                status = header[1];
                byte[] body = ReadExactly((header[2] << 8 | header[3]) - 8) ?? throw new IOException();
                message.Write(body, 0, body.Length);
            } while ((status & 0x01) == 0);
            data = message.ToArray();
            pos = 0;
            return type;
        }

        byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0) return null;
                read += n;
            }
            return buffer;
        }

        void Send(byte[] payload)
        {
            // Responses always go out in packets of at most 4096 bytes, whatever packet size the
            // client asked for at login, unlike SQL Server, which uses the negotiated size.
            const int size = 4096 - 8;
            byte id = 1;
            int offset = 0;
            do
            {
                int length = Math.Min(size, payload.Length - offset);
                bool last = offset + size >= payload.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[5] = 0x33;
                packet[6] = id++;
                Array.Copy(payload, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            } while (offset < payload.Length);
        }

        void PreLogin(BinaryWriter w)
        {
            // VERSION at 11 (6 bytes), ENCRYPTION at 17 (1 byte: ENCRYPT_NOT_SUP), terminator.
            w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
        }

        void Login(BinaryWriter w)
        {
            // Only the user name is taken from LOGIN7; the password and other fields are not
            // checked, so any login succeeds, and this name is what SYSTEM_USER later yields.
            int offset = BitConverter.ToUInt16(data, 40), length = BitConverter.ToUInt16(data, 42);
            if (length > 0)
            {
                login = Encoding.Unicode.GetString(data, offset, length * 2);
            }
            // The database change is reported with the same fixed names whatever database the
            // login asked for.
            EnvChange(w, 1, Unicode("DBantlr"), Unicode("master"));
            EnvChange(w, 7, Collation, new byte[0]);
            byte[] name = Unicode("Microsoft SQL Server");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write((byte)(name.Length / 2));
            w.Write(name);
            w.Write(new byte[] { 16, 0, 0, 0 });
            Done(w, 0xFD, 0, 0, 0);
        }

        static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            bool text = type == 1;
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write((byte)(text ? newValue.Length / 2 : newValue.Length));
            w.Write(newValue);
            w.Write((byte)(text ? oldValue.Length / 2 : oldValue.Length));
            w.Write(oldValue);
        }

        static byte[] Unicode(string s) => Encoding.Unicode.GetBytes(s);

        static void Done(BinaryWriter w, byte token, ushort status, ushort curCmd, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write(curCmd);
            w.Write(count);
        }

        void SkipAllHeaders()
        {
            pos = BitConverter.ToInt32(data, 0);
        }

        void Batch(BinaryWriter w)
        {
            SkipAllHeaders();
            string text = Encoding.Unicode.GetString(data, pos, data.Length - pos);
            CallResult result = db.Execute(text, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), login);
            WriteOutcomes(w, result, 0xFD);
            if (result.Error != null)
            {
                Error(w, result.Error, "");
                Done(w, 0xFD, 0x02, 0, 0);
            }
            else
            {
                Done(w, 0xFD, 0, 0, 0);
            }
        }

        void Rpc(BinaryWriter w)
        {
            SkipAllHeaders();
            ushort nameLength = ReadUInt16();
            string name;
            if (nameLength == 0xFFFF)
            {
                ushort id = ReadUInt16();
                // Procedure IDs other than sp_executesql's become a name such as #7 that no
                // procedure has, so Call fails with 2812, where SQL Server serves the other system
                // procedures called by ID.
                name = id == 10 ? "sp_executesql" : "#" + id;
            }
            else
            {
                name = Encoding.Unicode.GetString(data, pos, nameLength * 2);
                pos += nameLength * 2;
            }
            pos += 2; // option flags
            List<(string Name, TypeInfo Type, object Value, bool Output)> parameters = new List<(string, TypeInfo, object, bool)>();
            CallResult result;
            try
            {
                while (pos < data.Length)
                {
                    int length = data[pos++];
                    string paramName = Encoding.Unicode.GetString(data, pos, length * 2);
                    pos += length * 2;
                    bool output = (data[pos++] & 0x01) != 0;
                    TypeInfo type = ReadTypeInfo();
                    parameters.Add((paramName, type, ReadValue(type), output));
                }
                Dictionary<string, object> args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    // The second sp_executesql parameter, the declaration list, is skipped, so the
                    // arguments keep the types they were sent with instead of being converted to
                    // the declared ones as SQL Server does.
                    foreach (var p in parameters.Skip(2))
                    {
                        args[p.Name] = p.Value;
                    }
                    result = db.Execute((string)parameters[0].Value, args, login);
                }
                else
                {
                    foreach (var p in parameters)
                    {
                        args[p.Name] = p.Value;
                    }
                    result = db.Call(name, args, login);
                }
            }
            catch (NotSupportedException e)
            {
                result = new CallResult { Error = new SqlError(8016, e.Message) };
            }
            WriteOutcomes(w, result, 0xFF);
            if (result.Error != null)
            {
                Error(w, result.Error, name);
                Done(w, 0xFE, 0x02, 0, 0);
                return;
            }
            w.Write((byte)0x79);
            w.Write(result.ReturnStatus);
            for (int i = 0; i < parameters.Count; i++)
            {
                if (!parameters[i].Output) continue;
                byte[] pname = Unicode(parameters[i].Name);
                w.Write((byte)0xAC);
                w.Write((ushort)i);
                w.Write((byte)(pname.Length / 2));
                w.Write(pname);
                w.Write((byte)0x01);
                w.Write(0u);
                w.Write((ushort)0);
                w.Write(parameters[i].Type.Raw);
                result.Vars.TryGetValue(parameters[i].Name, out object value);
                WriteValue(w, parameters[i].Type, value);
            }
            Done(w, 0xFE, 0, 0, 0);
        }

        static void Error(BinaryWriter w, SqlError error, string procedure)
        {
            byte[] message = Unicode(error.Message), server = Unicode("DBANTLR"), proc = Unicode(procedure);
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length + 1 + server.Length + 1 + proc.Length + 4));
            // Every error carries the same fixed state, severity and line values and the same
            // server name, where SQL Server reports each error's own.
            w.Write(error.Number);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)(message.Length / 2));
            w.Write(message);
            w.Write((byte)(server.Length / 2));
            w.Write(server);
            w.Write((byte)(proc.Length / 2));
            w.Write(proc);
            w.Write(1);
        }

        static void WriteOutcomes(BinaryWriter w, CallResult result, byte doneToken)
        {
            foreach (Outcome outcome in result.Outcomes)
            {
                if (outcome.Names != null)
                {
                    // Columns are described only as int, bigint, float or nvarchar(max), following
                    // Database's inferred kinds rather than the tables' declared types.
                    w.Write((byte)0x81);
                    w.Write((ushort)outcome.Names.Length);
                    for (int i = 0; i < outcome.Names.Length; i++)
                    {
                        w.Write(0u);
                        w.Write((ushort)0x0001);
                        w.Write(ColumnType(outcome.Kinds[i]).Raw);
                        byte[] name = Unicode(outcome.Names[i]);
                        w.Write((byte)(name.Length / 2));
                        w.Write(name);
                    }
                    foreach (object[] row in outcome.Rows)
                    {
                        w.Write((byte)0xD1);
                        for (int i = 0; i < row.Length; i++)
                        {
                            WriteValue(w, ColumnType(outcome.Kinds[i]), row[i]);
                        }
                    }
                }
                Done(w, doneToken, (ushort)(0x01 | (outcome.Counted ? 0x10 : 0)), (ushort)outcome.CurCmd, outcome.Count);
            }
        }

        static TypeInfo ColumnType(char kind)
        {
            switch (kind)
            {
                case 'i': return new TypeInfo { Type = 0x26, Length = 4, Raw = new byte[] { 0x26, 4 } };
                case 'l': return new TypeInfo { Type = 0x26, Length = 8, Raw = new byte[] { 0x26, 8 } };
                case 'f': return new TypeInfo { Type = 0x6D, Length = 8, Raw = new byte[] { 0x6D, 8 } };
                default: return new TypeInfo { Type = 0xE7, Length = 0xFFFF, Raw = new byte[] { 0xE7, 0xFF, 0xFF }.Concat(Collation).ToArray() };
            }
        }

        ushort ReadUInt16()
        {
            ushort value = BitConverter.ToUInt16(data, pos);
            pos += 2;
            return value;
        }

        TypeInfo ReadTypeInfo()
        {
            int start = pos;
            TypeInfo t = new TypeInfo { Type = data[pos++] };
            switch (t.Type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                    t.Length = data[pos++];
                    break;
                case 0x6A: case 0x6C:
                    t.Length = data[pos++];
                    pos++; // precision
                    t.Scale = data[pos++];
                    break;
                case 0xE7: case 0xA7: case 0xEF: case 0xAF:
                    t.Length = ReadUInt16();
                    pos += 5; // collation
                    break;
                case 0xA5: case 0xAD:
                    t.Length = ReadUInt16();
                    break;
                default:
                    throw new NotSupportedException("The stand-in does not take parameters of TDS type 0x" + t.Type.ToString("X2") + ".");
            }
            t.Raw = data.Skip(start).Take(pos - start).ToArray();
            return t;
        }

        object ReadValue(TypeInfo t)
        {
            if (t.Plp)
            {
                ulong total = BitConverter.ToUInt64(data, pos);
                pos += 8;
                if (total == ulong.MaxValue) return null;
                MemoryStream bytes = new MemoryStream();
                uint chunk;
                while ((chunk = BitConverter.ToUInt32(data, pos)) != 0)
                {
                    bytes.Write(data, pos + 4, (int)chunk);
                    pos += 4 + (int)chunk;
                }
                pos += 4;
                return Decode(t, bytes.ToArray());
            }
            if (t.Sized)
            {
                int length = ReadUInt16();
                if (length == 0xFFFF) return null;
                byte[] bytes = data.Skip(pos).Take(length).ToArray();
                pos += length;
                return Decode(t, bytes);
            }
            int size = data[pos++];
            int at = pos;
            pos += size;
            if (size == 0) return null;
            switch (t.Type)
            {
                case 0x26:
                    return size == 1 ? data[at] : size == 2 ? BitConverter.ToInt16(data, at) : size == 4 ? BitConverter.ToInt32(data, at) : (object)BitConverter.ToInt64(data, at);
                case 0x68:
                    return data[at] != 0;
                case 0x6D:
                    return size == 4 ? BitConverter.ToSingle(data, at) : BitConverter.ToDouble(data, at);
                case 0x6A: case 0x6C:
                    decimal magnitude = (decimal)new BigInteger(data.Skip(at + 1).Take(size - 1).Concat(new byte[] { 0 }).ToArray());
                    return (data[at] == 1 ? magnitude : -magnitude) / (decimal)Math.Pow(10, t.Scale);
                case 0x6F:
                    return size == 4
                        ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(data, at)).AddMinutes(BitConverter.ToUInt16(data, at + 2))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(data, at)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(data, at + 4) * 10 / 3.0));
                case 0x24:
                    return new Guid(data.Skip(at).Take(16).ToArray());
                default:
                    throw new NotSupportedException("The stand-in does not take values of TDS type 0x" + t.Type.ToString("X2") + ".");
            }
        }

        static object Decode(TypeInfo t, byte[] bytes)
        {
            return t.Type == 0xE7 || t.Type == 0xEF ? Encoding.Unicode.GetString(bytes) : t.Type == 0xA7 || t.Type == 0xAF ? Encoding.Latin1.GetString(bytes) : (object)bytes;
        }

        // Writes a value in the given TYPE_INFO: result columns and output parameters alike.
        static void WriteValue(BinaryWriter w, TypeInfo t, object value)
        {
            bool isNull = value == null || value is DBNull;
            if (t.Type == 0xE7 || t.Type == 0xA7 || t.Type == 0xEF || t.Type == 0xAF)
            {
                string s = isNull ? null : value is double d ? d.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
                byte[] bytes = s == null ? null : t.Type == 0xE7 || t.Type == 0xEF ? Unicode(s) : Encoding.Latin1.GetBytes(s);
                if (t.Plp)
                {
                    if (bytes == null)
                    {
                        w.Write(ulong.MaxValue);
                        return;
                    }
                    w.Write((ulong)bytes.Length);
                    if (bytes.Length > 0)
                    {
                        w.Write((uint)bytes.Length);
                        w.Write(bytes);
                    }
                    w.Write(0u);
                    return;
                }
                if (bytes == null)
                {
                    w.Write((ushort)0xFFFF);
                    return;
                }
                bytes = bytes.Take(t.Length).ToArray();
                w.Write((ushort)bytes.Length);
                w.Write(bytes);
                return;
            }
            if (isNull)
            {
                w.Write((byte)0);
                return;
            }
            switch (t.Type)
            {
                case 0x26:
                    long l = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    w.Write((byte)t.Length);
                    w.Write(BitConverter.GetBytes(l).Take(t.Length).ToArray());
                    break;
                case 0x68:
                    w.Write((byte)1);
                    w.Write((byte)(Convert.ToBoolean(value is string b ? (object)(b == "1" || b.Equals("true", StringComparison.OrdinalIgnoreCase)) : value) ? 1 : 0));
                    break;
                case 0x6D:
                    w.Write((byte)t.Length);
                    if (t.Length == 4) w.Write(Convert.ToSingle(value, CultureInfo.InvariantCulture));
                    else w.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;
                case 0x6A: case 0x6C:
                    decimal m = Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal)Math.Pow(10, t.Scale);
                    byte[] magnitude = BigInteger.Abs(new BigInteger(decimal.Round(m))).ToByteArray();
                    w.Write((byte)t.Length);
                    w.Write((byte)(m < 0 ? 0 : 1));
                    w.Write(magnitude.Concat(new byte[16]).Take(t.Length - 1).ToArray());
                    break;
                case 0x6F:
                    DateTime time = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                    w.Write((byte)8);
                    w.Write((int)(time.Date - new DateTime(1900, 1, 1)).TotalDays);
                    w.Write((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 3 / 10));
                    break;
                default:
                    w.Write((byte)0);
                    break;
            }
        }
    }
}
