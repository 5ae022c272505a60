// Stand-in for Microsoft SQL Server: stored procedures, called by RPC requests or by EXEC. A
// PostgreSQL procedure stands for a T-SQL procedure (its INOUT parameters for OUTPUT ones), a
// PostgreSQL function for a procedure that returns rows.
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn;

public partial class Session
{
    private class Parameter
    {
        public string Name;
        public bool Output;
        public TdsColumn Column;
        public object Value;
    }

    private void Rpc(byte[] data, TokenWriter w)
    {
        TdsReader r = new TdsReader(data);
        r.SkipAllHeaders();
        ushort length = r.UInt16();
        string name = length == 0xFFFF ? "procedure id " + r.UInt16() : Translator.ObjectName(r.Unicode(length));
        r.UInt16();
        List<Parameter> parameters = new List<Parameter>();
        while (!r.AtEnd && r.Peek() != 0x80 && r.Peek() != 0xFF)
        {
            Parameter p = new Parameter { Name = r.BVarChar(), Output = (r.Byte() & 1) != 0, Column = TdsColumn.ReadTypeInfo(r) };
            p.Value = p.Column.ReadValue(r);
            parameters.Add(p);
        }
        try
        {
            if (name.Equals("sp_procedure_params_100_managed", StringComparison.OrdinalIgnoreCase)) ProcedureParameters(parameters, w);
            else Call(name, parameters, null, w, 0);
        }
        catch (Exception ex) when (ex is NpgsqlException || ex is InvalidOperationException)
        {
            Fail(w, ex);
        }
    }

    /// <summary>EXEC name arguments: the arguments are T-SQL literals, by position or as @name = value.</summary>
    private bool CallProcedure(string name, string args, TokenWriter w, ushort status)
    {
        List<string> literals = new List<string>();
        foreach (Match a in Regex.Matches(args, @"(?:@\w+\s*=\s*)?(?<v>N?'(?:[^']|'')*'|[^,\s]+)"))
            literals.Add(Translator.Translate(a.Groups["v"].Value, TranCount));
        return Call(name, new List<Parameter>(), literals, w, status);
    }

    private bool Call(string name, List<Parameter> parameters, List<string> literals, TokenWriter w, ushort status)
    {
        string kind;
        using (NpgsqlCommand find = new NpgsqlCommand("SELECT p.prokind::text FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace "
            + "WHERE n.nspname = current_schema() AND p.proname = @name LIMIT 1", _conn, _tx))
        {
            find.Parameters.AddWithValue("name", name.ToLowerInvariant());
            kind = find.ExecuteScalar() as string;
        }
        if (kind == null)
        {
            Fail(w, 2812, "Could not find stored procedure '" + name + "'.");
            return false;
        }
        string args = string.Join(", ", literals ?? parameters.Select((p, i) => "@p" + i));
        string sql = (kind == "p" ? "CALL " : "SELECT * FROM ") + Translator.Identifier(name) + "(" + args + ")";
        List<Parameter> outputs = parameters.Where(p => p.Output).ToList();
        if (kind == "p")
        {
            using NpgsqlCommand cmd = new NpgsqlCommand(sql, _conn, _tx);
            for (int i = 0; i < parameters.Count; i++) cmd.Parameters.Add(new NpgsqlParameter("p" + i, parameters[i].Value ?? DBNull.Value));
            using NpgsqlDataReader reader = cmd.ExecuteReader();
            // CALL hands back the INOUT parameters as one row, in order.
            if (reader.Read())
                for (int i = 0; i < Math.Min(outputs.Count, reader.FieldCount); i++) outputs[i].Value = reader.GetValue(i);
        }
        else
        {
            Run(sql, parameters.Select((p, i) => new NpgsqlParameter("p" + i, p.Value ?? DBNull.Value)), w, TokenWriter.DONE_MORE, TokenWriter.DONEINPROC);
        }
        w.Byte(0x79);
        w.Int32(0);
        for (int i = 0; i < outputs.Count; i++)
        {
            Parameter p = outputs[i];
            w.Byte(0xAC);
            w.UInt16((ushort)parameters.IndexOf(p));
            w.BVarChar(p.Name);
            w.Byte(1);
            w.UInt32(0);
            w.UInt16(0);
            p.Column.WriteTypeInfo(w);
            p.Column.WriteValue(w, p.Value);
        }
        w.Done(TokenWriter.DONEPROC, status, null);
        return true;
    }

    /// <summary>sys.sp_procedure_params_100_managed: @RETURN_VALUE, then the procedure's parameters, from PostgreSQL's catalog.</summary>
    private void ProcedureParameters(List<Parameter> parameters, TokenWriter w)
    {
        const string columns = "NULL::text AS \"TYPE_CATALOG_NAME\", NULL::text AS \"TYPE_SCHEMA_NAME\", {0} AS \"TYPE_NAME\", NULL::text AS \"XML_CATALOGNAME\", "
            + "NULL::text AS \"XML_SCHEMANAME\", NULL::text AS \"XML_SCHEMACOLLECTIONNAME\", NULL::int AS \"SS_DATETIME_PRECISION\"";
        string sql = "SELECT '@RETURN_VALUE'::text AS \"PARAMETER_NAME\", 4::smallint AS \"PARAMETER_TYPE\", 8::smallint AS \"MANAGED_DATA_TYPE\", "
            + "0 AS \"CHARACTER_MAXIMUM_LENGTH\", 10::smallint AS \"NUMERIC_PRECISION\", 0::smallint AS \"NUMERIC_SCALE\", " + string.Format(columns, "'int'::text")
            + " WHERE EXISTS (SELECT 1 FROM information_schema.routines WHERE routine_schema = current_schema() AND routine_name = @name)"
            + " UNION ALL SELECT * FROM (SELECT '@' || p.parameter_name::text, "
            + "(CASE p.parameter_mode WHEN 'INOUT' THEN 2 WHEN 'OUT' THEN 3 ELSE 1 END)::smallint, "
            // SqlDbType: Int, BigInt, SmallInt, Decimal, Bit, DateTime, Float, Real, VarBinary, UniqueIdentifier, else NVarChar.
            + "(CASE p.data_type WHEN 'integer' THEN 8 WHEN 'bigint' THEN 0 WHEN 'smallint' THEN 16 WHEN 'numeric' THEN 5 WHEN 'boolean' THEN 2 "
            + "WHEN 'timestamp without time zone' THEN 4 WHEN 'date' THEN 4 WHEN 'double precision' THEN 6 WHEN 'real' THEN 13 WHEN 'bytea' THEN 21 "
            + "WHEN 'uuid' THEN 14 ELSE 12 END)::smallint, "
            + "(CASE WHEN p.data_type = 'bytea' THEN 8000 ELSE 4000 END), 18::smallint, 4::smallint, " + string.Format(columns, "p.data_type::text")
            + " FROM information_schema.routines r JOIN information_schema.parameters p ON p.specific_schema = r.specific_schema AND p.specific_name = r.specific_name"
            + " WHERE r.routine_schema = current_schema() AND r.routine_name = @name AND (r.routine_type = 'PROCEDURE' OR p.parameter_mode <> 'OUT')"
            + " ORDER BY p.ordinal_position) AS params";
        Run(sql, new[] { new NpgsqlParameter("name", Translator.ObjectName(Convert.ToString(parameters[0].Value))) }, w, TokenWriter.DONE_MORE, TokenWriter.DONEINPROC);
        w.Byte(0x79);
        w.Int32(0);
        w.Done(TokenWriter.DONEPROC, 0, null);
    }
}
