// Stand-in for Microsoft SQL Server: runs the T-SQL that the project sends on SQLite, translating
// only what SQLite doesn't take (dbo., 0x literals, GETDATE(), IDENTITY, CREATE PROCEDURE).
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn;

/// <summary>How a result column goes over TDS.</summary>
enum ColumnType { SmallInt, Int, BigInt, Bit, Float, DateTime, NVarChar, VarBinary }

class ResultSet
{
    public string[] Names;
    public ColumnType[] Types;
    public List<object[]> Rows = new List<object[]>();
}

/// <summary>What one statement gave: its rows, or how many rows it changed.</summary>
class StatementResult
{
    public ResultSet Rows;
    public int Affected;
    /// <summary>TDS CurCmd: 0xC1 SELECT, 0xC3 INSERT, 0xC4 DELETE, 0xC5 UPDATE.</summary>
    public ushort Command;
}

class Engine
{
    /// <summary>Dates are stored as text in this form, which also sorts and compares in order.</summary>
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
    readonly string connectionString;

    public Engine(string file)
    {
        connectionString = new SqliteConnectionStringBuilder { DataSource = file, DefaultTimeout = 30 }.ToString();
        using var session = OpenSession();
        session.Execute("PRAGMA journal_mode=WAL");
        session.Execute("CREATE TABLE IF NOT EXISTS stub_procedure (name TEXT PRIMARY KEY, params TEXT, body TEXT)");
    }

    public Session OpenSession() => new Session(connectionString);

    /// <summary>Runs the schema file, batch by batch (GO lines), when the database has no tables yet.</summary>
    public void EnsureSchema(string schemaFile)
    {
        using var session = OpenSession();
        if (session.Count("SELECT count(*) FROM sqlite_master WHERE type='table' AND name NOT IN ('stub_procedure','sqlite_sequence')") > 0)
            return;
        foreach (string batch in Regex.Split(File.ReadAllText(schemaFile), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            if (batch.Trim().Length > 0) session.Run(batch, null, r => { });
    }
}

/// <summary>One client's connection to the database, with its own transaction.</summary>
class Session : IDisposable
{
    static readonly Regex Literal = new Regex("'(?:[^']|'')*'");
    static readonly Regex CreateProcedure = new Regex(@"^\s*CREATE\s+PROC(?:EDURE)?\s+(\S+)(.*?)\s+AS\s+(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
    static readonly Regex DateText = new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d(\.\d+)?$");
    readonly SqliteConnection conn;

    public Session(string connectionString)
    {
        conn = new SqliteConnection(connectionString);
        conn.Open();
    }

    public bool InTransaction => raw.sqlite3_get_autocommit(conn.Handle) == 0;

    public void Execute(string sql)
    {
        using var cmd = new SqliteCommand(sql, conn);
        cmd.ExecuteNonQuery();
    }

    public long Count(string sql)
    {
        using var cmd = new SqliteCommand(sql, conn);
        return (long)cmd.ExecuteScalar();
    }

    // IMMEDIATE takes the write lock at once, so a later write in the transaction can't fail on
    // another session's snapshot.
    public void Begin() => Execute("BEGIN IMMEDIATE");
    public void Commit() => Execute("COMMIT");
    public void Rollback() { if (InTransaction) Execute("ROLLBACK"); }

    /// <summary>
    /// Runs a T-SQL batch statement by statement, handing each result on as it comes. A batch that
    /// is a CREATE PROCEDURE stores the procedure.
    /// </summary>
    public void Run(string sql, IDictionary<string, object> parameters, Action<StatementResult> each)
    {
        sql = Translate(sql);
        Match proc = CreateProcedure.Match(sql);
        if (proc.Success)
        {
            var names = Regex.Matches(proc.Groups[2].Value, @"@\w+").Select(m => m.Value);
            using var cmd = new SqliteCommand("INSERT OR REPLACE INTO stub_procedure (name, params, body) VALUES (@name, @params, @body)", conn);
            cmd.Parameters.AddWithValue("@name", ProcedureKey(proc.Groups[1].Value));
            cmd.Parameters.AddWithValue("@params", string.Join(",", names));
            cmd.Parameters.AddWithValue("@body", proc.Groups[3].Value);
            cmd.ExecuteNonQuery();
            each(new StatementResult { Affected = -1 });
            return;
        }
        foreach (string statement in Split(sql))
            each(RunStatement(statement, parameters));
    }

    /// <summary>Runs a stored procedure's body with its declared parameters bound; those not sent are NULL.</summary>
    public void Call(string name, IDictionary<string, object> parameters, Action<StatementResult> each)
    {
        using var cmd = new SqliteCommand("SELECT params, body FROM stub_procedure WHERE name = @name", conn);
        cmd.Parameters.AddWithValue("@name", ProcedureKey(name));
        string declared, body;
        using (var reader = cmd.ExecuteReader())
        {
            if (!reader.Read()) throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
            declared = reader.GetString(0);
            body = reader.GetString(1);
        }
        var bound = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (string p in declared.Split(',', StringSplitOptions.RemoveEmptyEntries))
            bound[p] = parameters.TryGetValue(p, out object v) ? v : DBNull.Value;
        foreach (string statement in Split(body))
            each(RunStatement(statement, bound));
    }

    StatementResult RunStatement(string statement, IDictionary<string, object> parameters)
    {
        using var cmd = new SqliteCommand(statement, conn);
        if (parameters != null)
            foreach (var p in parameters) cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
        var result = new StatementResult();
        switch (Regex.Match(statement, @"^\s*(\w+)").Groups[1].Value.ToUpperInvariant())
        {
            case "SELECT": result.Command = 0xC1; break;
            case "INSERT": result.Command = 0xC3; break;
            case "DELETE": result.Command = 0xC4; break;
            case "UPDATE": result.Command = 0xC5; break;
        }
        using var reader = cmd.ExecuteReader();
        if (reader.FieldCount > 0)
        {
            int n = reader.FieldCount;
            var set = new ResultSet { Names = new string[n], Types = new ColumnType[n] };
            // Before the first Read this is the declared type, or else the first row's storage class.
            var declared = new string[n];
            for (int i = 0; i < n; i++)
            {
                set.Names[i] = reader.GetName(i);
                try { declared[i] = reader.GetDataTypeName(i).ToUpperInvariant(); } catch (InvalidOperationException) { declared[i] = ""; }
            }
            while (reader.Read())
            {
                var row = new object[n];
                reader.GetValues(row);
                set.Rows.Add(row);
            }
            for (int i = 0; i < n; i++) set.Types[i] = TypeOf(declared[i], set.Rows, i);
            result.Rows = set;
        }
        reader.Close();
        result.Affected = reader.RecordsAffected;
        return result;
    }

    static ColumnType TypeOf(string declared, List<object[]> rows, int column)
    {
        var values = rows.Select(r => r[column]).Where(v => v != DBNull.Value).ToList();
        if (declared.Contains("DATE") || declared.Contains("TIME")) return ColumnType.DateTime;
        if (declared.Contains("BIT")) return ColumnType.Bit;
        if (declared.Contains("SMALLINT")) return ColumnType.SmallInt;
        if (declared.Contains("INT"))
            return values.All(v => v is long l && l >= int.MinValue && l <= int.MaxValue) ? ColumnType.Int : ColumnType.BigInt;
        if (declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB")) return ColumnType.Float;
        if (declared.Contains("BIN") || declared.Contains("IMAGE") || declared == "BLOB") return ColumnType.VarBinary;
        // An expression such as GETDATE() has no declared type: its text tells a date.
        if (declared == "TEXT" && values.Count > 0 && values.All(v => v is string s && DateText.IsMatch(s))) return ColumnType.DateTime;
        return ColumnType.NVarChar;
    }

    static string ProcedureKey(string name) => name.Replace("[", "").Replace("]", "").ToLowerInvariant() is var n && n.StartsWith("dbo.") ? n.Substring(4) : n;

    /// <summary>Splits at semicolons outside string literals.</summary>
    static IEnumerable<string> Split(string sql)
    {
        var statement = new StringBuilder();
        bool quoted = false;
        foreach (char c in sql)
        {
            if (c == '\'') quoted = !quoted;
            if (c == ';' && !quoted)
            {
                if (statement.ToString().Trim().Length > 0) yield return statement.ToString();
                statement.Clear();
            }
            else statement.Append(c);
        }
        if (statement.ToString().Trim().Length > 0) yield return statement.ToString();
    }

    /// <summary>Translates the T-SQL outside string literals.</summary>
    static string Translate(string sql)
    {
        var result = new StringBuilder();
        int last = 0;
        foreach (Match m in Literal.Matches(sql))
        {
            result.Append(TranslateCode(sql.Substring(last, m.Index - last))).Append(m.Value);
            last = m.Index + m.Length;
        }
        return result.Append(TranslateCode(sql.Substring(last))).ToString();
    }

    static string TranslateCode(string code)
    {
        code = Regex.Replace(code, @"--[^\n]*", "");
        code = Regex.Replace(code, @"(\[dbo\]|\bdbo)\.", "", RegexOptions.IgnoreCase);
        code = Regex.Replace(code, @"\b0x([0-9A-Fa-f]*)", m => "X'" + (m.Groups[1].Length % 2 == 1 ? "0" : "") + m.Groups[1].Value + "'");
        code = Regex.Replace(code, @"\bGETDATE\s*\(\s*\)", "(strftime('%Y-%m-%d %H:%M:%f','now','localtime'))", RegexOptions.IgnoreCase);
        return Regex.Replace(code, @"\bINT\s+IDENTITY(\s*\(\s*\d+\s*,\s*\d+\s*\))?(\s+NOT\s+NULL)?\s+PRIMARY\s+KEY",
            "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
    }

    public void Dispose()
    {
        conn.Dispose();
    }
}
