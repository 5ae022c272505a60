// Stand-in for Microsoft SQL Server: the T-SQL to PostgreSQL rewrites, by general rules.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public static class Translator
{
    private const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.Singleline;

    private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';

    /// <summary>Index just past the quoted text, comment or bracketed name that starts at i, or i when none does.</summary>
    private static int SkipQuoted(string s, int i)
    {
        char c = s[i];
        if (c == '\'' || c == '"' || c == '[')
        {
            char close = c == '[' ? ']' : c;
            for (int j = i + 1; j < s.Length; j++)
            {
                if (s[j] != close) continue;
                if (j + 1 < s.Length && s[j + 1] == close) { j++; continue; }
                return j + 1;
            }
            return s.Length;
        }
        if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { int e = s.IndexOf('\n', i); return e < 0 ? s.Length : e; }
        if (c == '/' && i + 1 < s.Length && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); return e < 0 ? s.Length : e + 2; }
        return i;
    }

    /// <summary>Index of the parenthesis that closes the one at 'open'.</summary>
    public static int MatchParen(string s, int open)
    {
        int depth = 0;
        for (int i = open; i < s.Length;)
        {
            int j = SkipQuoted(s, i);
            if (j != i) { i = j; continue; }
            if (s[i] == '(') depth++;
            else if (s[i] == ')' && --depth == 0) return i;
            i++;
        }
        throw new FormatException("Incorrect syntax: unclosed parenthesis.");
    }

    /// <summary>Splits a batch into statements: on ';', before EXEC, USE and SET FMTONLY, and before INSERT,
    /// UPDATE, DELETE, CREATE, DROP, ALTER and TRUNCATE that start a line, at the outer level.</summary>
    public static List<string> Split(string batch)
    {
        List<string> statements = new List<string>();
        int start = 0, depth = 0;
        for (int i = 0; i < batch.Length;)
        {
            int j = SkipQuoted(batch, i);
            if (j != i) { i = j; continue; }
            char c = batch[i];
            if (c == '(') depth++;
            else if (c == ')') depth--;
            else if (c == ';' && depth == 0) { Add(statements, batch.Substring(start, i - start)); start = i + 1; }
            else if (depth == 0 && (i == 0 || !IsWordChar(batch[i - 1])) && batch.Substring(start, i - start).Trim().Length > 0
                && (Regex.IsMatch(batch.Substring(i, Math.Min(30, batch.Length - i)), @"^(EXEC(UTE)?|USE|SET\s+FMTONLY)\b", RegexOptions.IgnoreCase)
                    || (batch[i - 1] == '\n' && Regex.IsMatch(batch.Substring(i, Math.Min(30, batch.Length - i)), @"^(INSERT|UPDATE|DELETE|CREATE|DROP|ALTER|TRUNCATE)\b", RegexOptions.IgnoreCase)))
                && !Regex.IsMatch(batch.Substring(start, i - start), @"^\s*(IF|CREATE\s+(PROC|PROCEDURE|FUNCTION|TRIGGER|VIEW))\b", RegexOptions.IgnoreCase))
            {
                Add(statements, batch.Substring(start, i - start));
                start = i;
            }
            i++;
        }
        Add(statements, batch.Substring(start));
        return statements;
    }

    private static void Add(List<string> statements, string s)
    {
        if (s.Trim().Length > 0) statements.Add(s.Trim());
    }

    /// <summary>A T-SQL name, bracketed or not, as the PostgreSQL identifier it was created under.</summary>
    public static string Identifier(string name)
    {
        name = name.Trim();
        if (name.StartsWith('[')) name = name.Substring(1, name.Length - 2).Replace("]]", "]");
        else if (name.StartsWith('"')) name = name.Substring(1, name.Length - 2).Replace("\"\"", "\"");
        return "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
    }

    /// <summary>The last part of a dotted name (database.schema.object), unquoted.</summary>
    public static string ObjectName(string name)
    {
        string last = Regex.Match(name.Trim(), @"(\[[^\]]*\]|""[^""]*""|[^.\[\]""]+)$").Value;
        return Identifier(last).Trim('"');
    }

    /// <summary>Rewrites the T-SQL of one statement into PostgreSQL.</summary>
    public static string Translate(string sql, int tranCount)
    {
        StringBuilder output = new StringBuilder(), code = new StringBuilder();
        for (int i = 0; i < sql.Length;)
        {
            int j = SkipQuoted(sql, i);
            if (j == i)
            {
                // N'...' is a plain string literal here.
                if ((sql[i] == 'N' || sql[i] == 'n') && i + 1 < sql.Length && sql[i + 1] == '\'' && (i == 0 || !IsWordChar(sql[i - 1]))) { i++; continue; }
                code.Append(sql[i++]);
                continue;
            }
            string quoted = sql.Substring(i, j - i);
            if (quoted[0] == '[' || quoted[0] == '"') code.Append(Identifier(quoted));
            else
            {
                output.Append(RewriteCode(code.ToString(), tranCount));
                code.Clear();
                if (quoted[0] == '\'') output.Append(quoted);
            }
            i = j;
        }
        output.Append(RewriteCode(code.ToString(), tranCount));
        return RewriteStatement(output.ToString().Trim());
    }

    private static string RewriteCode(string code, int tranCount)
    {
        // Objects live in the database's own schema: database.dbo.name, database..name and dbo.name are name.
        code = Regex.Replace(code, @"(?<![\w"".])(\w+|""[^""]*"")\s*\.\s*(dbo|""dbo"")?\s*\.\s*(?=[\w""])", "", RegexOptions.IgnoreCase);
        code = Regex.Replace(code, @"(?<![\w"".])(dbo|""dbo"")\s*\.\s*(?=[\w""])", "", RegexOptions.IgnoreCase);
        code = Regex.Replace(code, @"@@trancount\b", tranCount.ToString(), RegexOptions.IgnoreCase);
        return code;
    }

    private static string RewriteStatement(string sql)
    {
        // T-SQL sets the isolation level for the session.
        Match m = Regex.Match(sql, @"^SET\s+TRANSACTION\s+ISOLATION\s+LEVEL\s+(.+)$", Opt);
        if (m.Success)
            return "SET SESSION CHARACTERISTICS AS TRANSACTION ISOLATION LEVEL " + Regex.Replace(m.Groups[1].Value, "SNAPSHOT", "REPEATABLE READ", RegexOptions.IgnoreCase);

        // UPDATE t SET ... FROM t AS a [INNER] JOIN u AS b ON c [WHERE w]  =>  UPDATE t AS a SET ... FROM u AS b WHERE c AND (w)
        m = Regex.Match(sql, @"^UPDATE\s+(?<t>\S+)\s+SET\s+(?<set>.+?)\s+FROM\s+(?<t2>\S+)\s+(AS\s+)?(?<a>\w+)\s+(INNER\s+)?JOIN\s+(?<u>\S+)\s+(AS\s+)?(?<b>\w+)\s+ON\s+(?<on>.+?)(\s+WHERE\s+(?<w>.+))?$", Opt);
        if (m.Success && string.Equals(m.Groups["t"].Value, m.Groups["t2"].Value, StringComparison.OrdinalIgnoreCase))
        {
            string where = "(" + m.Groups["on"].Value + ")" + (m.Groups["w"].Success ? " AND (" + m.Groups["w"].Value + ")" : "");
            return "UPDATE " + m.Groups["t"].Value + " AS " + m.Groups["a"].Value + " SET " + m.Groups["set"].Value
                + " FROM " + m.Groups["u"].Value + " AS " + m.Groups["b"].Value + " WHERE " + where;
        }
        return sql;
    }
}
