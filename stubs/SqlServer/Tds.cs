// Stand-in for Microsoft SQL Server: TDS packets, tokens and the column types this stand-in speaks.
using System.Buffers.Binary;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Reads and writes whole TDS messages (packets of an 8-byte header and a payload).</summary>
public class TdsChannel
{
    private readonly Stream _stream;
    public int PacketSize = 4096;

    public TdsChannel(Stream stream) { _stream = stream; }

    public (byte Type, byte Status, byte[] Data) Read()
    {
        MemoryStream data = new MemoryStream();
        byte[] header = new byte[8];
        byte type, status;
        do
        {
            if (!Fill(header)) return (0, 0, null);
            type = header[0];
            status = header[1];
            byte[] payload = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            if (!Fill(payload)) return (0, 0, null);
            data.Write(payload);
        } while ((status & 1) == 0);
        return (type, status, data.ToArray());
    }

    private bool Fill(byte[] buffer)
    {
        int done = 0;
        while (done < buffer.Length)
        {
            int n = _stream.Read(buffer, done, buffer.Length - done);
            if (n == 0) return false;
            done += n;
        }
        return true;
    }

    public void Write(byte type, byte[] data)
    {
        int chunk = PacketSize - 8, offset = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(chunk, data.Length - offset);
            byte[] packet = new byte[n + 8];
            packet[0] = type;
            packet[1] = (byte)(offset + n == data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)(n + 8));
            // Only the type, status, length and packet ID are set. The SPID in bytes 4 and 5 stays
            // zero, whereas SQL Server puts the session's process ID there in the packets it
            // sends.
            packet[6] = id++;
            Array.Copy(data, offset, packet, 8, n);
            _stream.Write(packet);
            offset += n;
        } while (offset < data.Length);
        _stream.Flush();
    }
}

/// <summary>A result column as TDS describes it.</summary>
public class TdsColumn
{
    public const byte INTN = 0x26, GUID = 0x24, BITN = 0x68, DECIMALN = 0x6A, NUMERICN = 0x6C, FLTN = 0x6D, DATETIMN = 0x6F,
        BIGVARBINARY = 0xA5, BIGVARCHAR = 0xA7, BIGBINARY = 0xAD, BIGCHAR = 0xAF, NVARCHAR = 0xE7, NCHAR = 0xEF;
    // SQL_Latin1_General_CP1_CI_AS
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public string Name;
    public byte Type;
    public int Length;
    public byte Precision, Scale;

    public bool IsChar => Type == BIGCHAR || Type == BIGVARCHAR || Type == NVARCHAR || Type == NCHAR;
    public bool IsShortLength => IsChar || Type == BIGVARBINARY || Type == BIGBINARY;
    /// <summary>
    /// varchar and char text is encoded as Latin-1. SQL Server uses the code page 1252 of the
    /// collation sent, which differs from Latin-1 for bytes 0x80 to 0x9F.
    /// </summary>
    private Encoding TextEncoding => Type == NVARCHAR || Type == NCHAR ? Encoding.Unicode : Encoding.Latin1;

    /// <summary>The TDS column for a CLR type as PostgreSQL returns it.</summary>
    public static TdsColumn For(string name, Type type, string pgType, int? size, int? precision, int? scale)
    {
        TdsColumn c = new TdsColumn { Name = name };
        if (type == typeof(int)) { c.Type = INTN; c.Length = 4; }
        else if (type == typeof(long)) { c.Type = INTN; c.Length = 8; }
        else if (type == typeof(short)) { c.Type = INTN; c.Length = 2; }
        else if (type == typeof(bool)) { c.Type = BITN; c.Length = 1; }
        else if (type == typeof(double)) { c.Type = FLTN; c.Length = 8; }
        else if (type == typeof(float)) { c.Type = FLTN; c.Length = 4; }
        else if (type == typeof(Guid)) { c.Type = GUID; c.Length = 16; }
        else if (type == typeof(DateTime)) { c.Type = DATETIMN; c.Length = 8; }
        else if (type == typeof(decimal))
        {
            // Every decimal column gets length 17, and WriteValue always sends 17 bytes, whereas
            // SQL Server uses 5, 9, 13 or 17 bytes according to the precision.
            c.Type = DECIMALN; c.Length = 17;
            c.Precision = (byte)(precision is > 0 and <= 38 ? precision.Value : 38);
            c.Scale = (byte)(precision is > 0 and <= 38 ? scale ?? 0 : 10);
        }
        else if (type == typeof(byte[])) { c.Type = BIGVARBINARY; c.Length = 8000; }
        else if (pgType.StartsWith("character(") || pgType == "character") { c.Type = BIGCHAR; c.Length = size is > 0 and <= 8000 ? size.Value : 1; }
        else if (pgType.StartsWith("character varying") && size is > 0 and <= 8000) { c.Type = BIGVARCHAR; c.Length = size.Value; }
        else { c.Type = NVARCHAR; c.Length = 8000; }
        return c;
    }

    public bool IsPlp => IsShortLength && Length == 0xFFFF;

    public void WriteTypeInfo(TokenWriter w)
    {
        w.Byte(Type);
        if (IsShortLength) w.UInt16((ushort)Length); else w.Byte((byte)Length);
        if (Type == DECIMALN || Type == NUMERICN) { w.Byte(Precision); w.Byte(Scale); }
        // Every character column carries this one fixed collation, whereas SQL Server sends each
        // column's own collation.
        if (IsChar) w.Bytes(Collation);
    }

    public static TdsColumn ReadTypeInfo(TdsReader r)
    {
        TdsColumn c = new TdsColumn { Type = r.Byte() };
        c.Length = c.IsShortLength ? r.UInt16() : r.Byte();
        if (c.Type == DECIMALN || c.Type == NUMERICN) { c.Precision = r.Byte(); c.Scale = r.Byte(); }
        if (c.IsChar) r.Bytes(5);
        return c;
    }

    public void WriteMetadata(TokenWriter w)
    {
        w.UInt32(0);
        w.UInt16(0x0009);
        WriteTypeInfo(w);
        w.BVarChar(Name);
    }

    public static TdsColumn ReadMetadata(TdsReader r)
    {
        r.UInt32();
        r.UInt16();
        TdsColumn c = ReadTypeInfo(r);
        c.Name = r.BVarChar();
        return c;
    }

    public void WriteValue(TokenWriter w, object value)
    {
        if (value == null || value is DBNull)
        {
            if (IsPlp) w.Int64(-1); else if (IsShortLength) w.UInt16(0xFFFF); else w.Byte(0);
            return;
        }
        switch (Type)
        {
            case INTN:
                w.Byte((byte)Length);
                if (Length == 8) w.Int64(Convert.ToInt64(value));
                else if (Length == 2) w.UInt16((ushort)Convert.ToInt16(value));
                else w.Int32(Convert.ToInt32(value));
                break;
            case BITN: w.Byte(1); w.Byte((byte)(Convert.ToBoolean(value) ? 1 : 0)); break;
            case FLTN:
                w.Byte((byte)Length);
                if (Length == 4) w.Bytes(BitConverter.GetBytes(Convert.ToSingle(value))); else w.Bytes(BitConverter.GetBytes(Convert.ToDouble(value)));
                break;
            case GUID: w.Byte(16); w.Bytes(((Guid)value).ToByteArray()); break;
            case DATETIMN:
                DateTime d = Convert.ToDateTime(value);
                w.Byte(8);
                w.Int32((d.Date - new DateTime(1900, 1, 1)).Days);
                w.UInt32((uint)Math.Round(d.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0)));
                break;
            case DECIMALN:
            case NUMERICN:
                BigInteger units = new BigInteger(Math.Round(Convert.ToDecimal(value), Scale) * (decimal)Math.Pow(10, Scale));
                byte[] magnitude = BigInteger.Abs(units).ToByteArray(isUnsigned: true);
                w.Byte(17);
                w.Byte((byte)(units.Sign < 0 ? 0 : 1));
                w.Bytes(magnitude);
                w.Bytes(new byte[16 - magnitude.Length]);
                break;
            case BIGVARBINARY:
            case BIGBINARY:
                WriteShort(w, (byte[])value);
                break;
            default:
                string s = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                if (Type == BIGCHAR) s = s.PadRight(Length);
                WriteShort(w, TextEncoding.GetBytes(s));
                break;
        }
    }

    private void WriteShort(TokenWriter w, byte[] b)
    {
        if (IsPlp) { w.Int64(b.Length); if (b.Length > 0) { w.Int32(b.Length); w.Bytes(b); } w.Int32(0); }
        else { w.UInt16((ushort)b.Length); w.Bytes(b); }
    }

    public object ReadValue(TdsReader r)
    {
        byte[] b;
        if (IsPlp)
        {
            if (r.UInt64() == ulong.MaxValue) return DBNull.Value;
            MemoryStream chunks = new MemoryStream();
            for (uint n = r.UInt32(); n > 0; n = r.UInt32()) chunks.Write(r.Bytes((int)n));
            b = chunks.ToArray();
        }
        else
        {
            int n = IsShortLength ? r.UInt16() : r.Byte();
            if ((IsShortLength && n == 0xFFFF) || (!IsShortLength && n == 0)) return DBNull.Value;
            b = r.Bytes(n);
        }
        int len = b.Length;
        switch (Type)
        {
            case INTN: return len == 8 ? BitConverter.ToInt64(b) : len == 4 ? BitConverter.ToInt32(b) : len == 2 ? BitConverter.ToInt16(b) : (object)(int)b[0];
            case BITN: return b[0] != 0;
            case FLTN: return len == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
            case GUID: return new Guid(b);
            case DATETIMN:
                if (len == 4) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2));
                return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * (TimeSpan.TicksPerSecond / 300.0)));
            case DECIMALN:
            case NUMERICN:
                decimal v = (decimal)new BigInteger(b.AsSpan(1), isUnsigned: true) / (decimal)Math.Pow(10, Scale);
                return b[0] == 0 ? -v : v;
            case BIGVARBINARY:
            case BIGBINARY: return b;
            default: return TextEncoding.GetString(b);
        }
    }
}

/// <summary>Little-endian writer for a TDS token stream.</summary>
public class TokenWriter
{
    private readonly MemoryStream _ms = new MemoryStream();
    public const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
    public const ushort DONE_MORE = 0x01, DONE_ERROR = 0x02, DONE_COUNT = 0x10;

    public byte[] ToArray() => _ms.ToArray();
    public void Byte(byte b) => _ms.WriteByte(b);
    public void Bytes(byte[] b) => _ms.Write(b);
    public void UInt16(ushort v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, v); _ms.Write(s); }
    public void Int32(int v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(s, v); _ms.Write(s); }
    public void UInt32(uint v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(s, v); _ms.Write(s); }
    public void Int64(long v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(s, v); _ms.Write(s); }
    public void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { UInt16((ushort)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    /// <summary>Writes a token whose USHORT length prefix covers what 'body' writes.</summary>
    public void Sized(byte token, Action<TokenWriter> body)
    {
        TokenWriter inner = new TokenWriter();
        body(inner);
        byte[] b = inner.ToArray();
        Byte(token);
        UInt16((ushort)b.Length);
        Bytes(b);
    }

    /// <summary>DONE and its kin; curCmd 0xC1 (SELECT) keeps a result set's rows out of the rows affected.</summary>
    public void Done(byte token, ushort status, long? rowCount, ushort curCmd = 0)
    {
        Byte(token);
        UInt16((ushort)(status | (rowCount.HasValue ? DONE_COUNT : 0)));
        UInt16(curCmd);
        Int64(rowCount ?? 0);
    }

    /// <summary>An ERROR token.</summary>
    public void Error(int number, byte severity, string text)
    {
        // The state is always 1, the server name SQLSTANDIN, the procedure name empty and the line
        // number 1. SQL Server instead reports its own server name, the procedure and the line
        // within the batch.
        Sized(0xAA, w =>
        {
            w.Int32(number); w.Byte(1); w.Byte(severity);
            w.UsVarChar(text); w.BVarChar("SQLSTANDIN"); w.BVarChar(""); w.Int32(1);
        });
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        Sized(0xE3, w => { w.Byte(type); w.BVarChar(newValue); w.BVarChar(oldValue); });
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        Sized(0xE3, w => { w.Byte(type); w.Byte((byte)newValue.Length); w.Bytes(newValue); w.Byte((byte)oldValue.Length); w.Bytes(oldValue); });
    }

    public void ColMetadata(IList<TdsColumn> columns)
    {
        Byte(0x81);
        UInt16((ushort)columns.Count);
        foreach (TdsColumn c in columns) c.WriteMetadata(this);
    }

    public void Row(IList<TdsColumn> columns, object[] values)
    {
        Byte(0xD1);
        for (int i = 0; i < columns.Count; i++) columns[i].WriteValue(this, values[i]);
    }
}

/// <summary>Little-endian reader over a TDS message.</summary>
public class TdsReader
{
    private readonly byte[] _data;
    public int Position;

    public TdsReader(byte[] data) { _data = data; }
    public bool AtEnd => Position >= _data.Length;
    public byte Byte() => _data[Position++];
    public byte[] Bytes(int n) { byte[] b = _data.AsSpan(Position, n).ToArray(); Position += n; return b; }
    public ushort UInt16() { ushort v = BinaryPrimitives.ReadUInt16LittleEndian(_data.AsSpan(Position)); Position += 2; return v; }
    public ulong UInt64() { ulong v = BinaryPrimitives.ReadUInt64LittleEndian(_data.AsSpan(Position)); Position += 8; return v; }
    public byte Peek() => _data[Position];
    public uint UInt32() { uint v = BinaryPrimitives.ReadUInt32LittleEndian(_data.AsSpan(Position)); Position += 4; return v; }
    public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public string BVarChar() => Unicode(Byte());
    public string UsVarChar() => Unicode(UInt16());
    public string Rest() => Encoding.Unicode.GetString(_data, Position, _data.Length - Position);

    /// <summary>Skips ALL_HEADERS, which leads SQL batch, RPC and transaction manager requests.</summary>
    public void SkipAllHeaders() => Position += (int)BinaryPrimitives.ReadUInt32LittleEndian(_data.AsSpan(Position));
}
