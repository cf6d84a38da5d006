// Stand-in for SQL Server, for the tests and the example: it is not SQL Server.
// It listens on 127.0.0.1 and speaks the part of TDS 7.4 that Mono's SqlClient uses (prelogin without
// encryption, login with no check, SQL batches and sp_executesql calls); every statement goes to SQLite
// with the same @names bound as parameters. Its tables come from db/schema.sql.
// Usage: dotnet sqlserver.dll [port, default 1433] [SQLite file, default in memory]
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

byte[] collation = { 9, 4, 0xD0, 0, 0x34 }; // the server's collation, sent at login and with each nvarchar column
var port = args.Length > 0 ? int.Parse(args[0]) : 1433;
var db = new SqliteConnection("Data Source=" + (args.Length > 1 ? args[1] : ":memory:"));
db.Open();
using (var create = db.CreateCommand())
{
    // SQLite has no identity: an integer primary key numbers its rows itself
    create.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"))
        .Replace("create table ", "create table if not exists ").Replace("int identity(1,1)", "integer");
    create.ExecuteNonQuery();
}
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port);
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => Serve(client)).Start();
}

void Serve(TcpClient client)
{
    using var s = client.GetStream();
    try
    {
        while (true)
        {
            var (type, m) = Receive(s);
            var o = new BinaryWriter(new MemoryStream());
            if (type == 0x12) // PRELOGIN: version 15.0, encryption not supported
                o.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2 });
            else if (type == 0x10) // LOGIN7: collation, LOGINACK for TDS 7.4, DONE
            {
                o.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
                o.Write(collation);
                o.Write((byte)0);
                o.Write(new byte[] { 0xAD, 18, 0, 1, 0x74, 0, 0, 4 });
                BVarChar(o, "stub");
                o.Write(new byte[] { 15, 0, 0, 0 });
                Done(o, 0xFD, 0, 0);
            }
            else if (type == 0x01) // SQL batch: ALL_HEADERS, then the text
            {
                int headers = BitConverter.ToInt32(m, 0);
                Execute(o, Encoding.Unicode.GetString(m, headers, m.Length - headers), new(), 0xFD);
            }
            else if (type == 0x03) // RPC: sp_executesql @stmt, @params, then the values
            {
                var r = new BinaryReader(new MemoryStream(m));
                r.ReadBytes(r.ReadInt32() - 4);
                var name = r.ReadUInt16();
                r.ReadBytes(name == 0xFFFF ? 4 : name * 2 + 2); // procedure id or name, option flags
                var values = new List<(string, object)>();
                while (r.BaseStream.Position < m.Length)
                {
                    var parameter = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                    r.ReadByte();
                    values.Add((parameter, Value(r)));
                }
                Execute(o, (string)values[0].Item2, values.Skip(2).ToList(), 0xFE);
            }
            else if (type == 0x06) // attention
                Done(o, 0xFD, 0x20, 0);
            Send(s, ((MemoryStream)o.BaseStream).ToArray());
        }
    }
    catch (Exception) { } // the client has gone, or sent what this stand-in does not read
}

(int, byte[]) Receive(Stream s)
{
    var message = new MemoryStream();
    byte[] header = new byte[8];
    do
    {
        s.ReadExactly(header);
        var body = new byte[(header[2] << 8 | header[3]) - 8];
        s.ReadExactly(body);
        message.Write(body);
    } while ((header[1] & 1) == 0);
    return (header[0], message.ToArray());
}

void Send(Stream s, byte[] data)
{
    for (int at = 0, id = 1; ; at += 4088, id++)
    {
        int n = Math.Min(4088, data.Length - at);
        bool last = at + n == data.Length;
        s.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id, 0 });
        s.Write(data, at, n);
        if (last) break;
    }
}

// a parameter's TYPE_INFO and value: NVARCHAR (E7, nvarchar(max) in chunks), INTN (26) or FLTN (6D)
object Value(BinaryReader r)
{
    int type = r.ReadByte();
    int size = type == 0xE7 ? r.ReadUInt16() : r.ReadByte();
    if (type == 0xE7) r.ReadBytes(5);
    if (size == 0xFFFF)
    {
        if (r.ReadUInt64() == ulong.MaxValue) return null;
        var text = new MemoryStream();
        for (int n; (n = r.ReadInt32()) > 0;) text.Write(r.ReadBytes(n));
        return Encoding.Unicode.GetString(text.ToArray());
    }
    int length = type == 0xE7 ? r.ReadUInt16() : r.ReadByte();
    if (type == 0xE7 ? length == 0xFFFF : length == 0) return null;
    var d = r.ReadBytes(length);
    if (type == 0xE7) return Encoding.Unicode.GetString(d);
    if (type == 0x6D) return length == 4 ? BitConverter.ToSingle(d) : BitConverter.ToDouble(d);
    if (type == 0x26) return length == 1 ? d[0] : length == 2 ? BitConverter.ToInt16(d) : length == 4 ? BitConverter.ToInt32(d) : BitConverter.ToInt64(d);
    throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
}

// runs one statement in SQLite; rows go back as bigint, float or nvarchar(max) columns
void Execute(BinaryWriter o, string sql, List<(string, object)> values, byte done)
{
    var rows = new List<object[]>();
    string[] names;
    int changed;
    try
    {
        lock (db)
        {
            using var command = db.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in values) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            using var reader = command.ExecuteReader();
            names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
            while (reader.Read())
            {
                var row = new object[names.Length];
                reader.GetValues(row);
                rows.Add(row);
            }
            changed = reader.RecordsAffected;
        }
    }
    catch (Exception e)
    {
        o.Write((byte)0xAA);
        o.Write((ushort)(14 + e.Message.Length * 2));
        o.Write(50000);
        o.Write(new byte[] { 1, 16 });
        o.Write((ushort)e.Message.Length);
        o.Write(Encoding.Unicode.GetBytes(e.Message));
        o.Write(new byte[] { 0, 0, 0, 0, 0, 0 });
        Done(o, done, 0x02, 0);
        return;
    }
    if (names.Length == 0)
    {
        Done(o, done, 0x10, changed);
        return;
    }
    var kinds = names.Select((_, i) => rows.Select(row => row[i]).FirstOrDefault(v => v is not DBNull)).ToArray();
    o.Write((byte)0x81);
    o.Write((ushort)names.Length);
    for (int i = 0; i < names.Length; i++)
    {
        o.Write(0);
        o.Write((ushort)1);
        if (kinds[i] is long || kinds[i] is double) o.Write(new byte[] { (byte)(kinds[i] is long ? 0x26 : 0x6D), 8 });
        else { o.Write(new byte[] { 0xE7, 0xFF, 0xFF }); o.Write(collation); }
        BVarChar(o, names[i]);
    }
    foreach (var row in rows)
    {
        o.Write((byte)0xD1);
        for (int i = 0; i < names.Length; i++)
        {
            var v = row[i];
            if (kinds[i] is long || kinds[i] is double)
            {
                o.Write((byte)(v is DBNull ? 0 : 8));
                if (v is DBNull) continue;
                if (kinds[i] is long) o.Write(Convert.ToInt64(v)); else o.Write(Convert.ToDouble(v));
            }
            else if (v is DBNull) o.Write(ulong.MaxValue);
            else
            {
                var text = Encoding.Unicode.GetBytes(Convert.ToString(v));
                o.Write((long)text.Length);
                if (text.Length > 0) { o.Write(text.Length); o.Write(text); }
                o.Write(0);
            }
        }
    }
    Done(o, done, 0x10, rows.Count);
}

void BVarChar(BinaryWriter o, string text)
{
    o.Write((byte)text.Length);
    o.Write(Encoding.Unicode.GetBytes(text));
}

void Done(BinaryWriter o, byte token, ushort status, long count)
{
    o.Write(token);
    o.Write(status);
    o.Write((ushort)0);
    o.Write(count);
}
