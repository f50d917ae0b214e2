// Stand-in for SQL Server (no SQL Server runs here): a TDS 7.4 listener on 127.0.0.1 that answers
// System.Data.SqlClient. Each stored procedure call is run as the SQL file named like the procedure
// (owner and brackets left off), with the call's parameters bound by name; each SQL batch and each
// sp_executesql call is run as it is. The SQL work is done by SQLite; every statement that returns
// rows gives one result set.
//
//   SqlServer --port 14330 --db site.db [--init file.sql ...] [--procedures folder ...]
//
// --init runs the given SQL files against a new database (an existing one is replaced) before
// listening; the text columns of the tables they make compare case-insensitively, as SQL Server's
// default collation does.
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

internal static class Program
{
    private static int Main(string[] args)
    {
        int port = 14330;
        string db = "site.db";
        var init = new List<string>();
        var procedureFolders = new List<string>();
        List<string>? current = null;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[++i]); current = null; break;
                case "--db": db = args[++i]; current = null; break;
                case "--init": current = init; break;
                case "--procedures": current = procedureFolders; break;
                default:
                    if (current == null)
                    {
                        Console.Error.WriteLine("unknown argument " + args[i]);
                        return 2;
                    }
                    current.Add(args[i]);
                    break;
            }
        }
        string connectionString = new SqliteConnectionStringBuilder { DataSource = Path.GetFullPath(db) }.ToString();
        if (init.Count > 0)
        {
            SqliteConnection.ClearAllPools();
            File.Delete(db);
            using var connection = new SqliteConnection(connectionString);
            connection.Open();
            foreach (string file in init)
            {
                // SQL Server's default collation compares text case-insensitively: so do the text
                // columns of the tables made here
                string sql = Regex.Replace(File.ReadAllText(file), @"CREATE TABLE[^;]*", table => Regex.Replace(table.Value, @"\bN?(VAR)?CHAR\b(\s*\([^)]*\))?|\bN?TEXT\b", "$0 COLLATE NOCASE", RegexOptions.IgnoreCase), RegexOptions.IgnoreCase);
                // SQLite's NOCASE folds only the ASCII letters, so text with other letters still
                // compares case-sensitively, unlike SQL Server's case-insensitive default
                // collation.
                using var command = new SqliteCommand(sql, connection);
                command.ExecuteNonQuery();
            }
        }
        var procedures = new ProcedureFiles(procedureFolders);
        // Only loopback connections are accepted, where SQL Server can listen on every interface.
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", database " + Path.GetFullPath(db));
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            var session = new TdsSession(client, connectionString, procedures);
            new Thread(session.Run) { IsBackground = true }.Start();
        }
    }
}

/// <summary>
/// The procedure files: "{name}.sql" in the given folders, the first found wins.
/// </summary>
internal sealed class ProcedureFiles(List<string> folders)
{
    public string? Find(string procedureName)
    {
        string name = procedureName;
        int dot = name.LastIndexOf('.');
        if (dot >= 0)
        {
            name = name.Substring(dot + 1);
        }
        name = name.Trim('[', ']');
        foreach (string folder in folders)
        {
            string path = Path.Combine(folder, name + ".sql");
            if (File.Exists(path))
            {
                return File.ReadAllText(path);
            }
        }
        return null;
    }
}

/// <summary>
/// One client connection: reads TDS messages and answers them.
/// </summary>
internal sealed class TdsSession(TcpClient client, string connectionString, ProcedureFiles procedures)
{
    private const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
    private const int PacketSize = 4096;
    private readonly NetworkStream stream = client.GetStream();

    public void Run()
    {
        try
        {
            using var connection = new SqliteConnection(connectionString);
            connection.Open();
            // Each session has its own SQLite connection; a write blocked by another session's
            // lock waits at most 5 seconds and then fails with SQLite's busy error, where SQL
            // Server by default waits for the lock without limit.
            using (var pragma = new SqliteCommand("PRAGMA busy_timeout = 5000;", connection))
            {
                pragma.ExecuteNonQuery();
            }
            while (true)
            {
                (byte type, byte[] message)? read = ReadMessage();
                if (read == null)
                {
                    return;
                }
                (byte type, byte[] message) = read.Value;
                var reply = new TokenWriter();
                switch (type)
                {
                    case PreLogin:
                        Send(PreLoginReply());
                        continue;
                    case Login7:
                        // Every login is accepted: the user name, the password and the requested
                        // database are not checked, unlike SQL Server.
                        reply.LoginAck();
                        break;
                    case SqlBatch:
                        RunBatch(connection, message, reply);
                        break;
                    case Rpc:
                        RunRpc(connection, message, reply);
                        break;
                    case Attention:
                        // Requests are answered one at a time, so an attention arrives only after
                        // its request has finished; the acknowledging DONE is sent and nothing is
                        // cancelled.
                        reply.Done(0xFD, 0x0020, 0, 0);
                        break;
                    default:
                        // Any other message, such as the transaction manager request that
                        // SqlClient sends for BeginTransaction, gets an error, where SQL Server
                        // would carry it out.
                        reply.Error(50000, "Unsupported TDS message " + type);
                        reply.Done(0xFD, 0x0002, 0, 0);
                        break;
                }
                Send(reply.ToArray());
            }
        }
        catch (IOException)
        {
        }
        catch (SocketException)
        {
        }
        finally
        {
            client.Close();
        }
    }

    #region Packets
    private (byte, byte[])? ReadMessage()
    {
        var message = new MemoryStream();
        byte type = 0;
        var header = new byte[8];
        while (true)
        {
            if (!ReadExactly(header))
            {
                return null;
            }
            type = header[0];
            int length = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            var body = new byte[length - 8];
            if (!ReadExactly(body))
            {
                return null;
            }
            message.Write(body);
            if ((header[1] & 0x01) != 0)
            {
                return (type, message.ToArray());
            }
        }
    }

    private bool ReadExactly(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = stream.Read(buffer, read, buffer.Length - read);
            if (n == 0)
            {
                return false;
            }
            read += n;
        }
        return true;
    }

    private void Send(byte[] data)
    {
        int offset = 0;
        byte packetId = 1;
        do
        {
            int chunk = Math.Min(PacketSize - 8, data.Length - offset);
            var packet = new byte[chunk + 8];
            packet[0] = Reply;
            packet[1] = (byte)(offset + chunk == data.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            packet[6] = packetId++;
            Array.Copy(data, offset, packet, 8, chunk);
            stream.Write(packet);
            offset += chunk;
        }
        while (offset < data.Length);
    }

    /// <summary>
    /// VERSION, ENCRYPTION = not supported (the session stays in clear), INSTOPT, THREADID, MARS.
    /// </summary>
    private static byte[] PreLoginReply()
    {
        byte[][] options = [[0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00], [0x02], [0x00], [0x00, 0x00, 0x00, 0x00], [0x00]];
        var reply = new MemoryStream();
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            reply.WriteByte((byte)i);
            reply.WriteByte((byte)(offset >> 8));
            reply.WriteByte((byte)offset);
            reply.WriteByte(0);
            reply.WriteByte((byte)options[i].Length);
            offset += options[i].Length;
        }
        reply.WriteByte(0xFF);
        foreach (byte[] option in options)
        {
            reply.Write(option);
        }
        return reply.ToArray();
    }
    #endregion

    #region Requests
    private static int SkipAllHeaders(byte[] message)
    {
        return (int)BinaryPrimitives.ReadUInt32LittleEndian(message);
    }

    private void RunBatch(SqliteConnection connection, byte[] message, TokenWriter reply)
    {
        string sql = Encoding.Unicode.GetString(message, SkipAllHeaders(message), message.Length - SkipAllHeaders(message));
        Execute(connection, sql, [], reply, false);
    }

    private void RunRpc(SqliteConnection connection, byte[] message, TokenWriter reply)
    {
        var reader = new TdsReader(message, SkipAllHeaders(message));
        string? procedureName = null;
        int nameLength = reader.UInt16();
        int procedureId = 0;
        if (nameLength == 0xFFFF)
        {
            procedureId = reader.UInt16();
        }
        else
        {
            procedureName = reader.Unicode(nameLength);
        }
        reader.UInt16();
        var parameters = new List<(string Name, object? Value)>();
        while (!reader.AtEnd)
        {
            string name = reader.Unicode(reader.Byte());
            // The status flags are skipped, so output parameters are never sent back, unlike SQL
            // Server, which returns their values after the call.
            reader.Byte();
            parameters.Add((name, reader.TypedValue()));
        }

        string? sql;
        if (procedureId == 10 || string.Equals(procedureName, "sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            sql = parameters.Count > 0 ? parameters[0].Value as string : null;
            parameters = parameters.Skip(2).ToList();
        }
        else
        {
            // Only a procedure given by name is looked up; a call by any id other than 10
            // (sp_executesql), such as the sp_prepare family, ends in error 2812, where SQL Server
            // runs it.
            sql = procedureName == null ? null : procedures.Find(procedureName);
            if (sql == null)
            {
                reply.Error(2812, "Could not find stored procedure '" + (procedureName ?? procedureId.ToString()) + "'.");
                reply.Done(0xFE, 0x0002, 0, 0);
                return;
            }
        }
        Execute(connection, sql ?? "", parameters, reply, true);
    }

    /// <summary>
    /// Runs the SQL; a result set for each statement that returns rows.
    /// </summary>
    private static void Execute(SqliteConnection connection, string sql, List<(string Name, object? Value)> parameters, TokenWriter reply, bool isRpc)
    {
        long affected = 0;
        try
        {
            // The text goes to SQLite as it is, so it must be SQL that SQLite understands: T-SQL
            // that SQLite does not know fails instead of running.
            using var command = new SqliteCommand(sql, connection);
            foreach ((string name, object? value) in parameters)
            {
                string parameterName = name.StartsWith('@') ? name : "@" + name;
                command.Parameters.AddWithValue(parameterName, ToSqlite(value));
            }
            using SqliteDataReader dataReader = command.ExecuteReader();
            do
            {
                if (dataReader.FieldCount == 0)
                {
                    continue;
                }
                var rows = new List<object?[]>();
                var declaredTypes = new string[dataReader.FieldCount];
                while (dataReader.Read())
                {
                    if (rows.Count == 0)
                    {
                        for (int i = 0; i < declaredTypes.Length; i++)
                        {
                            declaredTypes[i] = dataReader.GetDataTypeName(i);
                        }
                    }
                    var row = new object?[dataReader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                    {
                        row[i] = dataReader.IsDBNull(i) ? null : dataReader.GetValue(i);
                    }
                    rows.Add(row);
                }
                reply.ResultSet(dataReader, declaredTypes, rows);
                reply.Done(isRpc ? (byte)0xFF : (byte)0xFD, 0x0011, 0xC1, rows.Count);
            }
            while (dataReader.NextResult());
            affected = Math.Max(0, dataReader.RecordsAffected);
        }
        catch (SqliteException ex)
        {
            // Every failure is reported as error 50000, severity 16, with SQLite's message, not
            // the number and text SQL Server would give for that error.
            reply.Error(50000, ex.Message);
            reply.Done(isRpc ? (byte)0xFE : (byte)0xFD, 0x0002, 0, 0);
            return;
        }
        if (isRpc)
        {
            // The return status is always 0, whatever the procedure file does, unlike a SQL Server
            // procedure's RETURN value.
            reply.ReturnStatus(0);
            reply.Done(0xFE, 0x0010, 0, affected);
        }
        else
        {
            reply.Done(0xFD, 0x0010, 0, affected);
        }
    }

    private static object ToSqlite(object? value)
    {
        return value switch
        {
            null => DBNull.Value,
            bool b => b ? 1L : 0L,
            DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
            Guid g => g.ToString().ToUpperInvariant(),
            _ => value,
        };
    }
    #endregion
}

/// <summary>
/// Reads the parameter values of an RPC request.
/// </summary>
internal sealed class TdsReader(byte[] data, int position)
{
    private int pos = position;

    public bool AtEnd => pos >= data.Length;

    public byte Byte() => data[pos++];

    public int UInt16()
    {
        int value = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(pos));
        pos += 2;
        return value;
    }

    public uint UInt32()
    {
        uint value = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(pos));
        pos += 4;
        return value;
    }

    public byte[] Bytes(int count)
    {
        byte[] value = data.AsSpan(pos, count).ToArray();
        pos += count;
        return value;
    }

    public string Unicode(int characters) => Encoding.Unicode.GetString(Bytes(characters * 2));

    /// <summary>
    /// A TYPE_INFO followed by its value, for the types that SqlClient sends.
    /// </summary>
    public object? TypedValue()
    {
        byte type = Byte();
        switch (type)
        {
            case 0x26: // INTN
            {
                Byte();
                int length = Byte();
                byte[] v = Bytes(length);
                return length switch
                {
                    0 => null,
                    1 => (long)v[0],
                    2 => (long)BinaryPrimitives.ReadInt16LittleEndian(v),
                    4 => (long)BinaryPrimitives.ReadInt32LittleEndian(v),
                    _ => BinaryPrimitives.ReadInt64LittleEndian(v),
                };
            }
            case 0x68: // BITN
            {
                Byte();
                int length = Byte();
                return length == 0 ? null : Bytes(length)[0] != 0;
            }
            case 0x6D: // FLTN
            {
                Byte();
                int length = Byte();
                byte[] v = Bytes(length);
                return length switch { 0 => null, 4 => (double)BitConverter.ToSingle(v), _ => BitConverter.ToDouble(v) };
            }
            case 0x6F: // DATETIMN
            {
                Byte();
                int length = Byte();
                if (length == 0)
                {
                    return null;
                }
                byte[] v = Bytes(length);
                if (length == 4)
                {
                    return new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadUInt16LittleEndian(v)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(v.AsSpan(2)));
                }
                return new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(v)).AddMilliseconds(BinaryPrimitives.ReadUInt32LittleEndian(v.AsSpan(4)) * 10 / 3.0);
            }
            case 0x24: // GUIDN
            {
                Byte();
                int length = Byte();
                return length == 0 ? null : new Guid(Bytes(16));
            }
            case 0x6A: // DECIMALN
            case 0x6C: // NUMERICN
            {
                Byte();
                Byte();
                int scale = Byte();
                int length = Byte();
                if (length == 0)
                {
                    return null;
                }
                byte sign = Byte();
                byte[] v = Bytes(length - 1);
                // The decimal comes back as a double, so digits past a double's precision are
                // lost, where SQL Server keeps the exact value.
                var magnitude = new System.Numerics.BigInteger(v, isUnsigned: true);
                double value = (double)magnitude / Math.Pow(10, scale);
                return sign == 1 ? value : -value;
            }
            case 0xE7: // NVARCHAR
            case 0xA7: // VARCHAR
            case 0xEF: // NCHAR
            case 0xAF: // CHAR
            {
                int maxLength = UInt16();
                Bytes(5);
                byte[]? v = maxLength == 0xFFFF ? Plp() : ShortValue();
                if (v == null)
                {
                    return null;
                }
                return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v);
            }
            case 0xA5: // VARBINARY
            case 0xAD: // BINARY
            {
                int maxLength = UInt16();
                return maxLength == 0xFFFF ? Plp() : ShortValue();
            }
            case 0x63: // NTEXT
            case 0x23: // TEXT
            {
                UInt32();
                Bytes(5);
                int length = (int)UInt32();
                if (length == -1 || length == unchecked((int)0xFFFFFFFF))
                {
                    return null;
                }
                byte[] v = Bytes(length);
                return type == 0x63 ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v);
            }
            // Types not listed, such as date, datetime2, time or money parameters, are refused,
            // though SQL Server accepts them.
            default:
                throw new NotSupportedException("TDS parameter type 0x" + type.ToString("X2") + " is not supported");
        }
    }

    private byte[]? ShortValue()
    {
        int length = UInt16();
        return length == 0xFFFF ? null : Bytes(length);
    }

    private byte[]? Plp()
    {
        ulong total = BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(pos));
        pos += 8;
        if (total == ulong.MaxValue)
        {
            return null;
        }
        var value = new MemoryStream();
        while (true)
        {
            int chunk = (int)UInt32();
            if (chunk == 0)
            {
                return value.ToArray();
            }
            value.Write(Bytes(chunk));
        }
    }
}

/// <summary>
/// Writes the token stream of a reply.
/// </summary>
internal sealed class TokenWriter
{
    private enum ColumnType { Int, BigInt, Bit, Float, DateTime, Guid, NVarChar }

    private static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    private readonly MemoryStream output = new();

    public byte[] ToArray() => output.ToArray();

    private void UInt16(int value)
    {
        Span<byte> b = stackalloc byte[2];
        BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)value);
        output.Write(b);
    }

    private void Int32(int value)
    {
        Span<byte> b = stackalloc byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(b, value);
        output.Write(b);
    }

    private void Int64(long value)
    {
        Span<byte> b = stackalloc byte[8];
        BinaryPrimitives.WriteInt64LittleEndian(b, value);
        output.Write(b);
    }

    private static byte[] BVarChar(string text)
    {
        byte[] chars = Encoding.Unicode.GetBytes(text);
        return [(byte)text.Length, .. chars];
    }

    public void LoginAck()
    {
        byte[] program = BVarChar("SQL Server stand-in");
        output.WriteByte(0xAD);
        UInt16(1 + 4 + program.Length + 4);
        output.WriteByte(0x01);
        output.Write([0x74, 0x00, 0x00, 0x04]);
        output.Write(program);
        output.Write([0x0F, 0x00, 0x07, 0xD0]);
        EnvChange(1, BVarChar("master"), BVarChar("master"));
        EnvChange(7, [0x05, .. Collation], [0x00]);
        EnvChange(4, BVarChar("4096"), BVarChar("4096"));
        Done(0xFD, 0x0000, 0, 0);
    }

    private void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        output.WriteByte(0xE3);
        UInt16(1 + newValue.Length + oldValue.Length);
        output.WriteByte(type);
        output.Write(newValue);
        output.Write(oldValue);
    }

    public void Done(byte token, int status, int command, long rowCount)
    {
        output.WriteByte(token);
        UInt16(status);
        UInt16(command);
        Int64(rowCount);
    }

    public void ReturnStatus(int value)
    {
        output.WriteByte(0x79);
        Int32(value);
    }

    public void Error(int number, string message)
    {
        byte[] text = Encoding.Unicode.GetBytes(message);
        byte[] server = BVarChar("standin");
        output.WriteByte(0xAA);
        UInt16(4 + 1 + 1 + 2 + text.Length + server.Length + 1 + 4);
        Int32(number);
        output.WriteByte(1);
        output.WriteByte(16);
        UInt16(message.Length);
        output.Write(text);
        output.Write(server);
        output.WriteByte(0);
        Int32(1);
    }

    /// <summary>
    /// COLMETADATA and the ROWs. A column's type comes from its declared type in the table
    /// (INT, BIGINT, BIT, DATETIME, UNIQUEIDENTIFIER, FLOAT/REAL/DECIMAL, else text); SQLite names
    /// an expression's column by the storage class of its value, and INTEGER becomes int.
    /// </summary>
    public void ResultSet(SqliteDataReader reader, string[] declaredTypes, List<object?[]> rows)
    {
        var types = new ColumnType[reader.FieldCount];
        output.WriteByte(0x81);
        UInt16(types.Length);
        for (int i = 0; i < types.Length; i++)
        {
            types[i] = GetColumnType(declaredTypes[i] ?? "", rows, i);
            Int32(0);
            UInt16(0x0001);
            switch (types[i])
            {
                case ColumnType.Int: output.Write([0x26, 4]); break;
                case ColumnType.BigInt: output.Write([0x26, 8]); break;
                case ColumnType.Bit: output.Write([0x68, 1]); break;
                case ColumnType.Float: output.Write([0x6D, 8]); break;
                case ColumnType.DateTime: output.Write([0x6F, 8]); break;
                case ColumnType.Guid: output.Write([0x24, 16]); break;
                default:
                    output.WriteByte(0xE7);
                    UInt16(0xFFFF);
                    output.Write(Collation);
                    break;
            }
            output.Write(BVarChar(reader.GetName(i)));
        }
        foreach (object?[] row in rows)
        {
            output.WriteByte(0xD1);
            for (int i = 0; i < types.Length; i++)
            {
                WriteValue(types[i], row[i]);
            }
        }
    }

    /// <summary>
    /// SMALLINT and TINYINT columns are sent as int, DECIMAL, NUMERIC and MONEY as float, DATE and
    /// TIME as datetime, and every other declared type as nvarchar(max), so the client sees other
    /// types than SQL Server would report.
    /// </summary>
    private static ColumnType GetColumnType(string declared, List<object?[]> rows, int column)
    {
        string d = declared.ToUpperInvariant();
        if (d.Contains("BIGINT")) return ColumnType.BigInt;
        if (d.Contains("INT")) return ColumnType.Int;
        if (d.Contains("BIT") || d.Contains("BOOL")) return ColumnType.Bit;
        if (d.Contains("DATE") || d.Contains("TIME")) return ColumnType.DateTime;
        if (d.Contains("UNIQUEIDENTIFIER") || d.Contains("GUID")) return ColumnType.Guid;
        if (d.Contains("FLOAT") || d.Contains("REAL") || d.Contains("DOUBLE") || d.Contains("DECIMAL") || d.Contains("NUMERIC") || d.Contains("MONEY")) return ColumnType.Float;
        if (d.Length > 0) return ColumnType.NVarChar;
        object? first = rows.Select(r => r[column]).FirstOrDefault(v => v != null);
        return first switch
        {
            long => rows.All(r => r[column] == null || (long)r[column]! is >= int.MinValue and <= int.MaxValue) ? ColumnType.Int : ColumnType.BigInt,
            double => ColumnType.Float,
            _ => ColumnType.NVarChar,
        };
    }

    private void WriteValue(ColumnType type, object? value)
    {
        if (type == ColumnType.NVarChar)
        {
            if (value == null)
            {
                Int64(-1);
                return;
            }
            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)!);
            Int64(text.Length);
            if (text.Length > 0)
            {
                Int32(text.Length);
                output.Write(text);
            }
            Int32(0);
            return;
        }
        if (value == null)
        {
            output.WriteByte(0);
            return;
        }
        switch (type)
        {
            case ColumnType.Int:
                output.WriteByte(4);
                Int32((int)Convert.ToInt64(value, CultureInfo.InvariantCulture));
                break;
            case ColumnType.BigInt:
                output.WriteByte(8);
                Int64(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                break;
            case ColumnType.Bit:
                output.WriteByte(1);
                output.WriteByte(value is string s ? (byte)(s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0) : (byte)(Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0 ? 1 : 0));
                break;
            case ColumnType.Float:
                output.WriteByte(8);
                output.Write(BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                break;
            case ColumnType.DateTime:
                DateTime date = value is string text ? DateTime.Parse(text, CultureInfo.InvariantCulture) : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                TimeSpan since = date - new DateTime(1900, 1, 1);
                output.WriteByte(8);
                Int32((int)Math.Floor(since.TotalDays));
                Int32((int)Math.Round((since - TimeSpan.FromDays(Math.Floor(since.TotalDays))).TotalMilliseconds * 3 / 10));
                break;
            case ColumnType.Guid:
                output.WriteByte(16);
                output.Write((value is string g ? Guid.Parse(g) : (Guid)value).ToByteArray());
                break;
        }
    }
}
