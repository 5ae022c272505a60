// Stand-in for Microsoft SQL Server: one client connection, its login and its requests, each
// carried out on a PostgreSQL connection made as the login's role.
using System.Data;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn;

public partial class Session
{
    private const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    private readonly TcpClient _client;
    private readonly TdsChannel _tds;
    private readonly string _pgHost;
    private readonly int _pgPort;
    private NpgsqlConnection _conn;
    private NpgsqlTransaction _tx;
    private string _user, _password, _loginDatabase, _database;
    private bool _fmtOnly;
    private long _txId;
    private string _bulkTable;

    public Session(TcpClient client, string pgHost, int pgPort)
    {
        _client = client;
        _tds = new TdsChannel(client.GetStream());
        _pgHost = pgHost;
        _pgPort = pgPort;
    }

    private int TranCount => _tx == null ? 0 : 1;

    public void Run()
    {
        try
        {
            while (true)
            {
                (byte type, byte status, byte[] data) = _tds.Read();
                if (data == null) break;
                if ((status & 0x08) != 0) ResetConnection();
                TokenWriter w = new TokenWriter();
                switch (type)
                {
                    case 0x12: _tds.Write(0x04, PreLoginResponse()); continue;
                    case 0x10: Login(data, w); break;
                    case 0x01: Batch(data, w); break;
                    case 0x03: Rpc(data, w); break;
                    case 0x0E: TransactionRequest(data, w); break;
                    case 0x07: BulkLoad(data, w); break;
                    case 0x06: w.Done(TokenWriter.DONE, 0x20, null); break;
                    default: Fail(w, 50000, "Unsupported TDS message type " + type + "."); break;
                }
                _tds.Write(0x04, w.ToArray());
                if (type == 0x10 && _conn == null) break;
            }
        }
        catch (Exception ex) when (ex is IOException || ex is SocketException) { }
        catch (Exception ex) { Console.Error.WriteLine(ex); }
        finally
        {
            _conn?.Dispose();
            _client.Dispose();
        }
    }

    private static byte[] PreLoginResponse()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS; then the terminator.
        byte[][] values = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        MemoryStream ms = new MemoryStream();
        int offset = values.Length * 5 + 1;
        for (int i = 0; i < values.Length; i++)
        {
            ms.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)values[i].Length });
            offset += values[i].Length;
        }
        ms.WriteByte(0xFF);
        foreach (byte[] v in values) ms.Write(v);
        return ms.ToArray();
    }

    private void Login(byte[] data, TokenWriter w)
    {
        string Field(int at) => Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, at), BitConverter.ToUInt16(data, at + 2) * 2);
        _user = Field(40);
        byte[] pwd = new byte[BitConverter.ToUInt16(data, 46) * 2];
        Array.Copy(data, BitConverter.ToUInt16(data, 44), pwd, 0, pwd.Length);
        for (int i = 0; i < pwd.Length; i++)
        {
            int b = pwd[i] ^ 0xA5;
            pwd[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF);
        }
        _password = Encoding.Unicode.GetString(pwd);
        _loginDatabase = Field(68);
        if (_loginDatabase.Length == 0) _loginDatabase = "postgres";
        try
        {
            // Integrated security: the SSPI exchange names the user, and the password is not used.
            if ((data[25] & 0x80) != 0 && !Authenticate(data, w)) return;
            _conn = Connect(_loginDatabase);
        }
        catch (PostgresException ex)
        {
            if (ex.SqlState == "3D000")
                w.Error(4060, 11, "Cannot open database \"" + _loginDatabase + "\" requested by the login. The login failed.");
            w.Error(18456, 14, "Login failed for user '" + _user + "'.");
            w.Done(TokenWriter.DONE, TokenWriter.DONE_ERROR, null);
            return;
        }
        w.EnvChange(1, _loginDatabase, "master");
        w.EnvChange(7, TdsColumn.Collation, Array.Empty<byte>());
        w.EnvChange(2, "us_english", "");
        w.Sized(0xAD, a =>
        {
            a.Byte(1);
            a.Bytes(new byte[] { 0x74, 0, 0, 4 });
            a.BVarChar("Microsoft SQL Server");
            a.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        });
        w.EnvChange(4, BitConverter.ToUInt32(data, 8).ToString(), "4096");
        w.Done(TokenWriter.DONE, 0, null);
    }

    private NpgsqlConnection Connect(string database)
    {
        NpgsqlConnectionStringBuilder b = new NpgsqlConnectionStringBuilder
        {
            Host = _password == null ? PgSocket : _pgHost, Port = _pgPort, Username = _user, Password = _password,
            Database = database.ToLowerInvariant(), Pooling = false, Enlist = false,
        };
        NpgsqlConnection conn = new NpgsqlConnection(b.ConnectionString);
        conn.Open();
        // Databases are laid anew by the setup script; types such as citext then have new OIDs.
        conn.ReloadTypes();
        _database = database;
        return conn;
    }

    private void ResetConnection()
    {
        _tx?.Rollback();
        _tx = null;
        _fmtOnly = false;
        if (!string.Equals(_database, _loginDatabase, StringComparison.OrdinalIgnoreCase))
        {
            _conn.Dispose();
            _conn = Connect(_loginDatabase);
        }
    }

    private void Fail(TokenWriter w, int number, string message)
    {
        w.Error(number, 16, message);
        w.Done(TokenWriter.DONE, TokenWriter.DONE_ERROR, null);
    }

    private void Fail(TokenWriter w, Exception ex)
    {
        int number = ex is PostgresException pg ? pg.SqlState switch
        {
            "42P01" => 208, "42703" => 207, "42883" => 2812, "42P07" => 2714, "23505" => 2627, "28P01" or "28000" => 18456, _ => 50000,
        } : 50000;
        Fail(w, number, ex is PostgresException p ? p.MessageText : ex.Message);
    }

    private void Batch(byte[] data, TokenWriter w)
    {
        TdsReader r = new TdsReader(data);
        r.SkipAllHeaders();
        List<string> statements = Translator.Split(r.Rest());
        if (statements.Count == 0) w.Done(TokenWriter.DONE, 0, null);
        for (int i = 0; i < statements.Count; i++)
        {
            if (!Execute(statements[i], w, i < statements.Count - 1)) break;
        }
    }

    /// <summary>Carries out one T-SQL statement; false when it failed, which ends the batch.</summary>
    private bool Execute(string sql, TokenWriter w, bool more)
    {
        ushort status = more ? TokenWriter.DONE_MORE : (ushort)0;
        try
        {
            Match m = Regex.Match(sql, @"^SET\s+FMTONLY\s+(ON|OFF)\b\s*(?<rest>.*)$", Opt);
            if (m.Success)
            {
                _fmtOnly = m.Groups[1].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
                if (m.Groups["rest"].Value.Length > 0) return Execute(m.Groups["rest"].Value, w, more);
                w.Done(TokenWriter.DONE, status, null);
                return true;
            }
            m = Regex.Match(sql, @"^IF\s+(?<not>NOT\s+)?EXISTS\s*\(", Opt);
            if (m.Success)
            {
                int close = Translator.MatchParen(sql, m.Length - 1);
                string query = sql.Substring(m.Length, close - m.Length);
                bool exists = (bool)Scalar("SELECT EXISTS(" + Translator.Translate(query, TranCount) + ")");
                if (exists != m.Groups["not"].Success) return Execute(sql.Substring(close + 1).Trim(), w, more);
                w.Done(TokenWriter.DONE, status, null);
                return true;
            }
            m = Regex.Match(sql, @"^insert\s+bulk\s+(?<t>.+?)\s*\(", Opt);
            if (m.Success)
            {
                _bulkTable = Translator.Translate(m.Groups["t"].Value, TranCount);
                w.Done(TokenWriter.DONE, status, null);
                return true;
            }
            m = Regex.Match(sql, @"^EXEC(UTE)?\s+(?<name>(\[[^\]]*\]|""[^""]*""|[^\s(])+)\s*(?<args>.*)$", Opt);
            if (m.Success) return ExecuteProcedure(Translator.ObjectName(m.Groups["name"].Value), m.Groups["args"].Value, w, status);
            m = Regex.Match(sql, @"^USE\s+(?<db>.+?)\s*$", Opt);
            if (m.Success)
            {
                ChangeDatabase(Translator.ObjectName(m.Groups["db"].Value), w);
                w.Done(TokenWriter.DONE, status, null);
                return true;
            }
            string pg = Translator.Translate(sql, TranCount);
            if (_fmtOnly && Regex.IsMatch(pg, @"^SELECT\b", Opt)) pg = "SELECT * FROM (" + pg + ") AS fmtonly WHERE false";
            Run(pg, null, w, status);
            return true;
        }
        catch (Exception ex) when (ex is PostgresException || ex is NpgsqlException || ex is FormatException || ex is InvalidOperationException)
        {
            Fail(w, ex);
            return false;
        }
    }

    private object Scalar(string sql)
    {
        using NpgsqlCommand cmd = new NpgsqlCommand(sql, _conn, _tx);
        return cmd.ExecuteScalar();
    }

    /// <summary>Runs PostgreSQL SQL and writes its result sets (or its row count) as TDS tokens.</summary>
    private void Run(string sql, IEnumerable<NpgsqlParameter> parameters, TokenWriter w, ushort status, byte done = TokenWriter.DONE)
    {
        using NpgsqlCommand cmd = new NpgsqlCommand(sql, _conn, _tx);
        if (parameters != null) cmd.Parameters.AddRange(parameters.ToArray());
        using NpgsqlDataReader reader = cmd.ExecuteReader();
        bool results = false;
        do
        {
            if (reader.FieldCount == 0) continue;
            results = true;
            List<TdsColumn> columns = reader.GetColumnSchema().Select(c =>
                TdsColumn.For(c.ColumnName, c.DataType, c.DataTypeName, c.ColumnSize, c.NumericPrecision, c.NumericScale)).ToList();
            w.ColMetadata(columns);
            object[] values = new object[reader.FieldCount];
            long rows = 0;
            while (reader.Read())
            {
                reader.GetValues(values);
                w.Row(columns, values);
                rows++;
            }
            w.Done(done, status, rows, 0xC1);
        } while (reader.NextResult());
        reader.Close();
        if (!results) w.Done(done, status, reader.RecordsAffected >= 0 ? reader.RecordsAffected : null);
    }

    private void ChangeDatabase(string database, TokenWriter w)
    {
        if (_tx != null) throw new InvalidOperationException("USE is not allowed in a transaction.");
        NpgsqlConnection conn = Connect(database);
        _conn.Dispose();
        _conn = conn;
        w.EnvChange(1, database, _database);
        _database = database;
    }

    private bool ExecuteProcedure(string name, string args, TokenWriter w, ushort status)
    {
        if (name.StartsWith("sp_tablecollations_", StringComparison.OrdinalIgnoreCase))
        {
            // One row a column: colid, name, tds_collation_100, collation_name (character types only).
            string table = Translator.ObjectName(Regex.Match(args, @"'(?<n>.*)'", Opt).Groups["n"].Value);
            Run("SELECT ordinal_position::int AS colid, column_name::text AS name, NULL::bytea AS tds_collation_100, "
                + "CASE WHEN data_type IN ('character', 'character varying', 'text') THEN 'SQL_Latin1_General_CP1_CI_AS' END AS collation_name "
                + "FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = @table ORDER BY ordinal_position",
                new[] { new NpgsqlParameter("table", table) }, w, status);
            return true;
        }
        return CallProcedure(name, args, w, status);
    }

    private void TransactionRequest(byte[] data, TokenWriter w)
    {
        TdsReader r = new TdsReader(data);
        r.SkipAllHeaders();
        ushort request = r.UInt16();
        try
        {
            switch (request)
            {
                case 5:
                    byte level = r.Byte();
                    _tx = _conn.BeginTransaction(level switch
                    {
                        1 => IsolationLevel.ReadUncommitted, 2 => IsolationLevel.ReadCommitted, 3 => IsolationLevel.RepeatableRead,
                        4 => IsolationLevel.Serializable, 5 => IsolationLevel.Snapshot, _ => IsolationLevel.Unspecified,
                    });
                    w.EnvChange(8, BitConverter.GetBytes(++_txId), Array.Empty<byte>());
                    break;
                case 7:
                case 8:
                    if (_tx == null) throw new InvalidOperationException("There is no transaction to end.");
                    if (request == 7) _tx.Commit(); else _tx.Rollback();
                    _tx = null;
                    w.EnvChange((byte)(request == 7 ? 9 : 10), Array.Empty<byte>(), BitConverter.GetBytes(_txId));
                    break;
                default:
                    throw new InvalidOperationException("Unsupported transaction request " + request + ".");
            }
            w.Done(TokenWriter.DONE, 0, null);
        }
        catch (Exception ex) when (ex is NpgsqlException || ex is InvalidOperationException)
        {
            Fail(w, ex);
        }
    }

    /// <summary>BULK LOAD: the column metadata, then rows, inserted into the table named by 'insert bulk'.</summary>
    private void BulkLoad(byte[] data, TokenWriter w)
    {
        TdsReader r = new TdsReader(data);
        try
        {
            if (r.Byte() != 0x81 || _bulkTable == null) throw new InvalidOperationException("Bulk load without insert bulk.");
            int count = r.UInt16();
            List<TdsColumn> columns = new List<TdsColumn>();
            for (int i = 0; i < count; i++) columns.Add(TdsColumn.ReadMetadata(r));
            string sql = "INSERT INTO " + _bulkTable + " (" + string.Join(", ", columns.Select(c => Translator.Identifier(c.Name)))
                + ") VALUES (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
            long rows = 0;
            while (!r.AtEnd && r.Byte() == 0xD1)
            {
                using NpgsqlCommand cmd = new NpgsqlCommand(sql, _conn, _tx);
                for (int i = 0; i < columns.Count; i++) cmd.Parameters.Add(new NpgsqlParameter("p" + i, columns[i].ReadValue(r)));
                rows += cmd.ExecuteNonQuery();
            }
            _bulkTable = null;
            w.Done(TokenWriter.DONE, 0, rows);
        }
        catch (Exception ex) when (ex is NpgsqlException || ex is InvalidOperationException)
        {
            _bulkTable = null;
            Fail(w, ex);
        }
    }
}
