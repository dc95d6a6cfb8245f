// Stand-in for SQL Server (for the CRM's tests and local runs): the SQLite side — table types, dates stored as
// 'yyyy-MM-dd HH:mm:ss[.fff]' text, the T-SQL functions the translator calls, and running translated batches.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

sealed class Schema
{
    public static volatile Schema Current = new();
    readonly Dictionary<string, List<(string Name, string T)>> tables = new(StringComparer.OrdinalIgnoreCase);

    public List<(string Name, string T)> Columns(string tb) => tables.TryGetValue(tb, out var l) ? l : null;
    public string ColType(string tb, string col) =>
        Columns(tb)?.FirstOrDefault(c => c.Name.Equals(col, StringComparison.OrdinalIgnoreCase)).T;

    public static Schema Load(SqliteConnection c)
    {
        var s = new Schema(); var names = new List<string>();
        using (var cmd = c.CreateCommand())
        {
            cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";
            using var r = cmd.ExecuteReader(); while (r.Read()) names.Add(r.GetString(0));
        }
        foreach (var n in names)
        {
            using var cmd = c.CreateCommand();
            cmd.CommandText = $"PRAGMA table_info(\"{n}\")";
            using var r = cmd.ExecuteReader(); var cols = new List<(string, string)>();
            while (r.Read()) cols.Add((r.GetString(1), Norm(r.GetString(2))));
            s.tables[n] = cols;
        }
        return s;
    }

    // Declared SQL Server type -> the translator's type name.
    public static string Norm(string decl)
    {
        var d = decl.ToLowerInvariant().Replace(" ", "");
        if (d.Contains("char") || d.Contains("text"))
        {
            var m = Regex.Match(d, @"\((-?\d+|max)\)");
            return "str:" + (d.Contains("text") || m.Groups[1].Value is "max" or "-1" ? -1 : m.Success ? int.Parse(m.Groups[1].Value) : 1);
        }
        if (d.StartsWith("bigint")) return "bigint";
        if (d.Contains("int")) return "int";
        if (d.StartsWith("bit")) return "bit";
        if (d.Contains("date") || d.Contains("time")) return "datetime";
        if (d.Contains("money")) return "decimal(19,4)";
        if (d.StartsWith("decimal") || d.StartsWith("numeric"))
        {
            var m = Regex.Match(d, @"\((\d+)(?:,(\d+))?\)");
            return m.Success ? $"decimal({m.Groups[1].Value},{(m.Groups[2].Success ? m.Groups[2].Value : "0")})" : "decimal(18,0)";
        }
        if (d.StartsWith("float") || d == "real") return "float";
        return "str:-1";
    }
}

static class Dates
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly Regex R = new(@"^\s*(\d{4})([-/.]?)(\d{1,2})\2(\d{1,2})(?:(?:\s+|T)(\d{1,2}):(\d{1,2})(?::(\d{1,2})(?:[.:](\d{1,7}))?)?\s*([AaPp][Mm])?)?\s*$");
    static readonly DateTime Base = new(1900, 1, 1);

    public static DateTime? Parse(string s)
    {
        var m = R.Match(s);
        if (m.Success)
        {
            try
            {
                int G(int i) => m.Groups[i].Success ? int.Parse(m.Groups[i].Value) : 0;
                int h = G(5);
                if (m.Groups[9].Success) { bool pm = char.ToUpperInvariant(m.Groups[9].Value[0]) == 'P'; if (h == 12) h = 0; if (pm) h += 12; }
                var d = new DateTime(G(1), G(3), G(4), h, G(6), G(7));
                if (m.Groups[8].Success) d = d.AddTicks(long.Parse(m.Groups[8].Value.PadRight(7, '0')));
                return d;
            }
            catch (ArgumentException) { return null; }
        }
        return DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out var r) ? r : null;
    }

    // SQL Server datetime keeps 1/300 of a second: '23:59:59.999' becomes the next midnight.
    public static DateTime Round(DateTime d)
    {
        long t300 = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond, MidpointRounding.AwayFromZero);
        return d.Date.AddMilliseconds(Math.Round(t300 * 10 / 3.0, MidpointRounding.AwayFromZero));
    }

    public static string Format(DateTime d) => d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", Inv);

    public static SqlError Bad() => new("Conversion failed when converting date and/or time from character string.", 241);

    public static string NormLiteral(string s) => s.Trim() == "" ? Format(Base) : Format(Round(Parse(s) ?? throw Bad()));

    public static DateTime? FromValue(object v) => v switch
    {
        string s => s.Trim() == "" ? Base : Parse(s),
        long l => Base.AddDays(l),
        double x => Base.AddDays(x),
        DateTime d => d,
        _ => null
    };

    public static (int days, int t300) ToTds(DateTime d)
    {
        d = Round(d);
        return ((d.Date - Base).Days, (int)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3, MidpointRounding.AwayFromZero));
    }
    public static DateTime FromTds(int days, uint t300) => Base.AddDays(days).AddMilliseconds(Math.Round(t300 * 10 / 3.0));
}

sealed class Result { public char Kind; public List<OutCol> Cols; public List<object[]> Rows; public int Count = -1; }

sealed class Session : IDisposable
{
    public readonly SqliteConnection Conn;
    public bool InTran;
    static bool Nul(object x) => x is null or DBNull;

    public Session(string path)
    {
        Conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, DefaultTimeout = 60, Pooling = false }.ToString());
        Conn.Open();
        Exec("PRAGMA busy_timeout=60000");
        Conn.CreateFunction("tsql_dt", (object x) => Nul(x) ? null : (object)Dates.Format(Dates.Round(Dates.FromValue(x) ?? throw Dates.Bad())), true);
        Conn.CreateFunction("tsql_len", (object x, long n) => x is string s && s.Length > n ? throw Translator.Truncated() : x, true);
        Conn.CreateFunction("tsql_getdate", () => Dates.Format(Dates.Round(DateTime.Now)), false);
        Conn.CreateFunction("tsql_convert", (object x, long style, long len) => Nul(x) ? null : (object)ConvertDate(x, style, len), true);
        Conn.CreateFunction("tsql_dateadd", (string part, object n, object d) =>
        {
            if (Nul(n) || Nul(d)) return null;
            var t = Dates.FromValue(d) ?? throw Dates.Bad(); double k = Convert.ToDouble(n, CultureInfo.InvariantCulture);
            t = part.ToLowerInvariant() switch
            {
                "year" or "yy" or "yyyy" => t.AddYears((int)k),
                "month" or "mm" or "m" => t.AddMonths((int)k),
                "week" or "wk" or "ww" => t.AddDays(7 * (int)k),
                "hour" or "hh" => t.AddHours((int)k),
                "minute" or "mi" or "n" => t.AddMinutes((int)k),
                "second" or "ss" or "s" => t.AddSeconds((int)k),
                "millisecond" or "ms" => t.AddMilliseconds((int)k),
                _ => t.AddDays((int)k)
            };
            return (object)Dates.Format(Dates.Round(t));
        }, true);
        Conn.CreateFunction("tsql_datediff", (string part, object a, object b) =>
        {
            if (Nul(a) || Nul(b)) return null;
            DateTime x = Dates.FromValue(a) ?? throw Dates.Bad(), y = Dates.FromValue(b) ?? throw Dates.Bad();
            long Per(long unit) => y.Ticks / unit - x.Ticks / unit;   // boundaries crossed
            return (object)(part.ToLowerInvariant() switch
            {
                "year" or "yy" or "yyyy" => (long)(y.Year - x.Year),
                "month" or "mm" or "m" => (y.Year - x.Year) * 12L + y.Month - x.Month,
                "hour" or "hh" => Per(TimeSpan.TicksPerHour),
                "minute" or "mi" or "n" => Per(TimeSpan.TicksPerMinute),
                "second" or "ss" or "s" => Per(TimeSpan.TicksPerSecond),
                _ => Per(TimeSpan.TicksPerDay)
            });
        }, true);
    }

    static string ConvertDate(object x, long style, long len)
    {
        var d = Dates.FromValue(x);
        string s = d is not DateTime t ? Convert.ToString(x, CultureInfo.InvariantCulture) : style switch
        {
            111 => t.ToString("yyyy/MM/dd"), 112 => t.ToString("yyyyMMdd"), 23 => t.ToString("yyyy-MM-dd"),
            101 => t.ToString("MM/dd/yyyy"), 102 => t.ToString("yyyy.MM.dd"), 103 => t.ToString("dd/MM/yyyy"), 108 => t.ToString("HH:mm:ss"),
            120 or 20 => t.ToString("yyyy-MM-dd HH:mm:ss"), 121 or 21 => t.ToString("yyyy-MM-dd HH:mm:ss.fff"),
            126 => t.ToString("yyyy-MM-ddTHH:mm:ss.fff"),
            _ => t.ToString("MMM", CultureInfo.InvariantCulture) + " " + t.Day.ToString().PadLeft(2) + " " + t.Year + " " + t.ToString("h:mmtt", CultureInfo.InvariantCulture)
        };
        return len > 0 && s.Length > len ? s[..(int)len] : s;
    }

    public void Exec(string sql) { using var cmd = Conn.CreateCommand(); cmd.CommandText = sql; cmd.ExecuteNonQuery(); }
    public void Begin() { if (!InTran) { Exec("BEGIN IMMEDIATE"); InTran = true; } }
    public void Commit() { if (InTran) { InTran = false; Exec("COMMIT"); } }
    public void Rollback() { if (InTran) { InTran = false; try { Exec("ROLLBACK"); } catch (SqliteException) { } } }
    public void Dispose() { Rollback(); Conn.Dispose(); }

    // Runs a batch: the results of the statements that ran, and the error that stopped it, if any.
    public List<Result> Run(string sql, Dictionary<string, (object V, string T)> pars, out SqlError err)
    {
        var res = new List<Result>(); err = null;
        try
        {
            var types = pars.ToDictionary(kv => kv.Key, kv => kv.Value.T);
            foreach (var st in Translator.Translate(sql, types)) res.Add(RunOne(st, pars));
        }
        catch (Exception e) { err = Map(e); }
        return res;
    }

    Result RunOne(Stmt st, Dictionary<string, (object V, string T)> pars)
    {
        using var cmd = Conn.CreateCommand();
        cmd.CommandText = st.Sql;
        foreach (var kv in pars)
            if (st.Sql.Contains(kv.Key, StringComparison.Ordinal)) cmd.Parameters.AddWithValue(kv.Key, kv.Value.V ?? DBNull.Value);
        var res = new Result { Kind = st.Kind };
        if (st.Kind != 'S')
        {
            int n = cmd.ExecuteNonQuery();
            if (st.Kind == 'C') Schema.Current = Schema.Load(Conn); else res.Count = n;
            return res;
        }
        using var r = cmd.ExecuteReader();
        int fc = r.FieldCount;
        var cols = st.Cols != null && st.Cols.Count == fc ? st.Cols.Select(c => new OutCol { Name = c.Name, T = c.T }).ToList()
            : Enumerable.Range(0, fc).Select(i => new OutCol { Name = r.GetName(i) }).ToList();
        for (int i = 0; i < fc; i++)
            if (cols[i].T == null)
                try { var d = r.GetDataTypeName(i); if (d is not ("INTEGER" or "REAL" or "TEXT" or "BLOB")) cols[i].T = Schema.Norm(d); } catch (Exception) { }
        var rows = new List<object[]>();
        while (r.Read()) { var a = new object[fc]; r.GetValues(a); rows.Add(a); }
        for (int i = 0; i < fc; i++)
            if (cols[i].T == null)
            {
                var v = rows.Select(x => x[i]).FirstOrDefault(x => !Nul(x));
                cols[i].T = v switch { long l => l is > int.MaxValue or < int.MinValue ? "bigint" : "int", double => "float", _ => "str:-1" };
            }
        res.Cols = cols; res.Rows = rows; res.Count = rows.Count;
        return res;
    }

    // SQLite's errors, worded as SQL Server words the ones the CRM can meet.
    public static SqlError Map(Exception e)
    {
        if (e is SqlError se) return se;
        var msg = e is SqliteException ? Regex.Match(e.Message, @"^SQLite Error \d+: '(.*)'\.?$", RegexOptions.Singleline) is { Success: true } m ? m.Groups[1].Value : e.Message : e.Message;
        string Part(int i) => msg[(msg.IndexOf(':') + 1)..].Trim().Split('.', ',')[i].Trim();
        if (msg.StartsWith("UNIQUE constraint failed"))
            return new($"Violation of PRIMARY KEY constraint 'PK_{Part(0)}'. Cannot insert duplicate key in object 'dbo.{Part(0)}'.\r\nThe statement has been terminated.", 2627);
        if (msg.StartsWith("NOT NULL constraint failed"))
            return new($"Cannot insert the value NULL into column '{Part(1)}', table 'CRM.dbo.{Part(0)}'; column does not allow nulls. INSERT fails.\r\nThe statement has been terminated.", 515);
        if (msg.StartsWith("no such table:")) return new($"Invalid object name '{Part(0)}'.", 208);
        if (msg.StartsWith("no such column:")) return new($"Invalid column name '{msg[(msg.LastIndexOf('.') + 1)..].Replace("no such column:", "").Trim()}'.", 207);
        if (msg.StartsWith("ambiguous column name:")) return new($"Ambiguous column name '{msg[(msg.LastIndexOf('.') + 1)..].Replace("ambiguous column name:", "").Trim()}'.", 209);
        if (msg.StartsWith("Conversion failed")) return new(msg, 241);
        if (msg.StartsWith("String or binary data")) return new(msg, 8152);
        return new(msg, 50000);
    }
}
