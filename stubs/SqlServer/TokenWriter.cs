// Stand-in for Microsoft SQL Server: the TDS tokens of its replies, and the values of RPC
// parameters as the client sends them.
using System.Buffers.Binary;
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Every login is acknowledged with this fixed program name, TDS 7.4 and a fixed version, unlike
/// SQL Server, which negotiates the TDS version and reports its own product name and build.
/// </summary>
class TokenWriter
{
    /// <summary>Latin1_General, case-insensitive, sort id 52 (code page 1252).</summary>
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime BaseDate = new DateTime(1900, 1, 1);
    readonly MemoryStream ms = new MemoryStream();

    public byte[] ToArray() => ms.ToArray();
    public void Byte(int b) => ms.WriteByte((byte)b);
    public void Bytes(byte[] b) => ms.Write(b);
    public void UShort(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); }
    public void Int(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); ms.Write(b); }
    public void Long(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); ms.Write(b); }

    /// <summary>B_VARCHAR: a length in characters, then UTF-16.</summary>
    public static byte[] VarChar(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();
    public static byte[] VarByte(byte[] b) => new[] { (byte)b.Length }.Concat(b).ToArray();

    public void Done(byte token, int status, int command, long count)
    {
        Byte(token);
        UShort(status);
        UShort(command);
        Long(count);
    }

    public void EnvChange(int type, byte[] newValue, byte[] oldValue)
    {
        Byte(0xE3);
        UShort(1 + newValue.Length + oldValue.Length);
        Byte(type);
        Bytes(newValue);
        Bytes(oldValue);
    }

    public void LoginAck()
    {
        byte[] name = VarChar("SQLite stand-in");
        Byte(0xAD);
        UShort(1 + 4 + name.Length + 4);
        Byte(1); // T-SQL
        Bytes(new byte[] { 0x74, 0, 0, 4 }); // TDS 7.4, high byte first
        Bytes(name);
        Bytes(new byte[] { 11, 0, 0, 0 });
    }

    public void ReturnStatus(int status)
    {
        Byte(0x79);
        Int(status);
    }

    /// <summary>Class 16, so the client raises a SqlException; the session goes on.</summary>
    public void Error(string message)
    {
        if (message.Length > 4000) message = message.Substring(0, 4000);
        byte[] server = VarChar("stand-in");
        Byte(0xAA);
        UShort(4 + 1 + 1 + 2 + message.Length * 2 + server.Length + 1 + 4);
        Int(50000);
        Byte(1);
        Byte(16);
        UShort(message.Length);
        Bytes(Encoding.Unicode.GetBytes(message));
        Bytes(server);
        Byte(0); // procedure name
        Int(1);
    }

    /// <summary>A statement's rows (COLMETADATA, ROWs) and its DONE with the count.</summary>
    public void Statement(StatementResult r, byte doneToken, int status)
    {
        if (r.Rows != null)
        {
            Columns(r.Rows);
            foreach (object[] row in r.Rows.Rows)
            {
                Byte(0xD1);
                for (int i = 0; i < row.Length; i++) Value(r.Rows.Types[i], row[i]);
            }
            Done(doneToken, status | 0x10, r.Command, r.Rows.Rows.Count);
        }
        else if (r.Affected >= 0) Done(doneToken, status | 0x10, r.Command, r.Affected);
        else Done(doneToken, status, r.Command, 0);
    }

    void Columns(ResultSet set)
    {
        Byte(0x81);
        UShort(set.Names.Length);
        for (int i = 0; i < set.Names.Length; i++)
        {
            Int(0); // user type
            // Every column is flagged nullable, unlike SQL Server, which flags each column by its
            // own nullability.
            UShort(0x0001); // nullable
            switch (set.Types[i])
            {
                case ColumnType.SmallInt: Byte(0x26); Byte(2); break;
                case ColumnType.Int: Byte(0x26); Byte(4); break;
                case ColumnType.BigInt: Byte(0x26); Byte(8); break;
                case ColumnType.Bit: Byte(0x68); Byte(1); break;
                case ColumnType.Float: Byte(0x6D); Byte(8); break;
                case ColumnType.DateTime: Byte(0x6F); Byte(8); break;
                case ColumnType.NVarChar: Byte(0xE7); UShort(0xFFFF); Bytes(Collation); break; // nvarchar(max)
                default: Byte(0xA5); UShort(0xFFFF); break; // varbinary(max)
            }
            string name = set.Names[i].Length > 128 ? "" : set.Names[i];
            Bytes(VarChar(name));
        }
    }

    void Value(ColumnType type, object v)
    {
        if (v == null || v == DBNull.Value)
        {
            if (type == ColumnType.NVarChar || type == ColumnType.VarBinary) Long(-1); // PLP null
            else Byte(0);
            return;
        }
        switch (type)
        {
            case ColumnType.SmallInt: Byte(2); UShort((short)Convert.ToInt64(v)); break;
            case ColumnType.Int: Byte(4); Int((int)Convert.ToInt64(v)); break;
            case ColumnType.BigInt: Byte(8); Long(Convert.ToInt64(v)); break;
            case ColumnType.Bit: Byte(1); Byte(Convert.ToInt64(v) != 0 ? 1 : 0); break;
            case ColumnType.Float: Byte(8); Long(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v))); break;
            case ColumnType.DateTime:
                DateTime date = DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                long ticks = (long)Math.Round(date.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond); // 1/300 s
                Byte(8);
                Int((date.Date - BaseDate).Days);
                Int((int)ticks);
                break;
            case ColumnType.NVarChar: Plp(Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture))); break;
            default: Plp(v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture))); break;
        }
    }

    /// <summary>A (max) value: its total length, one chunk, and the terminator.</summary>
    void Plp(byte[] data)
    {
        Long(data.Length);
        if (data.Length > 0)
        {
            Int(data.Length);
            Bytes(data);
        }
        Int(0);
    }
}

static class ParameterValue
{
    static readonly DateTime BaseDate = new DateTime(1900, 1, 1);

    /// <summary>Reads a parameter's TYPE_INFO and value; the result is what SQLite binds (dates as text).</summary>
    public static object Read(byte[] data, ref int pos)
    {
        byte type = data[pos++];
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: // INTN, BITN, FLTN, DATETIMN
            {
                pos++; // maximum length
                int length = data[pos++];
                var v = data.AsSpan(pos, length);
                pos += length;
                if (length == 0) return DBNull.Value;
                if (type == 0x68) return v[0] != 0 ? 1L : 0L;
                if (type == 0x6D) return length == 4 ? BinaryPrimitives.ReadSingleLittleEndian(v) : BinaryPrimitives.ReadDoubleLittleEndian(v);
                if (type == 0x6F)
                {
                    DateTime date = BaseDate.AddDays(BinaryPrimitives.ReadInt32LittleEndian(v))
                        .AddTicks((long)Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(v.Slice(4)) * (double)TimeSpan.TicksPerSecond / 300));
                    return date.ToString(Engine.DateFormat, CultureInfo.InvariantCulture);
                }
                return length switch
                {
                    1 => (long)v[0],
                    2 => (long)BinaryPrimitives.ReadInt16LittleEndian(v),
                    4 => (long)BinaryPrimitives.ReadInt32LittleEndian(v),
                    _ => BinaryPrimitives.ReadInt64LittleEndian(v),
                };
            }
            case 0xE7: case 0xA5: // NVARCHAR, VARBINARY
            {
                int max = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(pos));
                pos += 2;
                if (type == 0xE7) pos += 5; // collation
                byte[] bytes;
                if (max == 0xFFFF) bytes = ReadPlp(data, ref pos);
                else
                {
                    int length = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(pos));
                    pos += 2;
                    bytes = length == 0xFFFF ? null : data.AsSpan(pos, length).ToArray();
                    if (bytes != null) pos += length;
                }
                return Decode(type, bytes);
            }
            case 0x63: // NTEXT
            {
                pos += 9; // maximum length, collation
                int length = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(pos));
                pos += 4;
                if (length == -1) return DBNull.Value;
                byte[] bytes = data.AsSpan(pos, length).ToArray();
                pos += length;
                return Decode(type, bytes);
            }
            // Only the integer, bit, float, datetime, nvarchar, varbinary and ntext parameter
            // types are read; any other type throws, whereas SQL Server accepts the full set of
            // TDS types.
            default:
                throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
        }
    }

    static object Decode(byte type, byte[] bytes)
    {
        if (bytes == null) return DBNull.Value;
        return type == 0xA5 ? bytes : Encoding.Unicode.GetString(bytes);
    }

    static byte[] ReadPlp(byte[] data, ref int pos)
    {
        long total = BinaryPrimitives.ReadInt64LittleEndian(data.AsSpan(pos));
        pos += 8;
        if (total == -1) return null;
        var value = new MemoryStream();
        while (true)
        {
            int chunk = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(pos));
            pos += 4;
            if (chunk == 0) return value.ToArray();
            value.Write(data, pos, chunk);
            pos += chunk;
        }
    }
}
