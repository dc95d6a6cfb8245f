// Stand-in for SQL Server (for the CRM's tests and local runs): translates the T-SQL subset the CRM sends
// into SQLite SQL, and works out the SQL Server type of every result column.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Statements are rewritten into SQLite text, so whatever this parser does not change is then
/// evaluated by SQLite's rules, not SQL Server's.
/// </summary>
sealed class SqlError(string msg, int number = 50000) : Exception(msg) { public int Number = number; }

enum TK { Id, Num, Str, Par, Op }
sealed class Tok { public TK K; public string V; public bool Quoted; }

// An expression: its SQLite text, its SQL Server type ("bigint", "int", "bit", "datetime", "decimal(p,s)",
// "float", "str:N" with N = -1 for max, or null when unknown) and the literal it is, if it is a string literal.
sealed class Ex { public string Sql, T, Lit, Col; }
sealed class OutCol { public string Name, T; }
sealed class Stmt { public string Sql; public char Kind; public List<OutCol> Cols; }

static class Lexer
{
    public static List<Tok> Lex(string s)
    {
        var r = new List<Tok>(); int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
            // The N prefix is dropped, so N'x' and 'x' give the same token and type, unlike SQL
            // Server, where the first is nvarchar and the second varchar.
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; continue; }
            if (c == '\'')
            {
                var sb = new StringBuilder(); i++;
                while (true)
                {
                    if (i >= n) throw new SqlError($"Unclosed quotation mark after the character string '{sb}'.", 105);
                    if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                r.Add(new Tok { K = TK.Str, V = sb.ToString() }); continue;
            }
            if (c == '[' || c == '"')
            {
                // The first closing bracket ends the name, so ]] inside brackets is not read as
                // one escaped ], as SQL Server reads it.
                int e = s.IndexOf(c == '[' ? ']' : '"', i + 1);
                if (e < 0) throw new SqlError("Incorrect syntax near '" + s[i..] + "'.", 102);
                r.Add(new Tok { K = TK.Id, V = s.Substring(i + 1, e - i - 1), Quoted = true }); i = e + 1; continue;
            }
            int st = i;
            // Only digits and dots form a number, so 1E5, a float literal in SQL Server, lexes as
            // 1 followed by the identifier E5.
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                r.Add(new Tok { K = TK.Num, V = s[st..i] }); continue;
            }
            if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                r.Add(new Tok { K = c == '@' ? TK.Par : TK.Id, V = s[st..i] }); continue;
            }
            string two = i + 1 < n ? s.Substring(i, 2) : "";
            if (two is "<>" or "!=" or "<=" or ">=" or "||") { r.Add(new Tok { K = TK.Op, V = two }); i += 2; continue; }
            if ("=<>+-*/%(),.;".IndexOf(c) >= 0) { r.Add(new Tok { K = TK.Op, V = c.ToString() }); i++; continue; }
            // The characters &, |, ^ and ~ end here with error 102, though SQL Server accepts them
            // as bitwise operators.
            throw new SqlError($"Incorrect syntax near '{c}'.", 102);
        }
        return r;
    }
}

sealed class Translator
{
    static readonly HashSet<string> Reserved = new(StringComparer.OrdinalIgnoreCase) {
        "from","where","order","group","having","union","inner","left","right","outer","full","cross","join","on","and","or",
        "not","then","else","end","when","asc","desc","select","insert","update","delete","values","set","into","by","is",
        "null","like","between","in","exists","case","top","distinct","as","create","with" };
    static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase) { "select", "insert", "update", "delete", "create", "drop" };

    readonly List<Tok> t; int p; readonly Schema db; readonly Dictionary<string, string> parTypes;
    readonly List<List<(string Alias, string Table)>> scopes = new();

    Translator(List<Tok> toks, Schema db, Dictionary<string, string> parTypes) { t = toks; this.db = db; this.parTypes = parTypes; }

    // Splits a batch into statements (by ';' or by a statement keyword at paren depth 0); each is translated
    // when it is reached, against the tables as they are then.
    public static IEnumerable<Stmt> Translate(string sql, Dictionary<string, string> parTypes)
    {
        var parts = new List<List<Tok>>(); var cur = new List<Tok>();
        int depth = 0; bool insertBody = false;
        void Flush() { if (cur.Count > 0) parts.Add(cur); cur = new List<Tok>(); insertBody = false; }
        foreach (var k in Lexer.Lex(sql))
        {
            if (k.K == TK.Op && k.V == ";" && depth == 0) { Flush(); continue; }
            depth += Paren(k);
            if (depth == 0 && k.K == TK.Id && !k.Quoted && cur.Count > 0)
            {
                if (Is(k, "values")) insertBody = true;
                else if (Is(k, "select") && Is(cur[0], "insert") && !insertBody) insertBody = true;
                else if (Starters.Contains(k.V)) Flush();
            }
            cur.Add(k);
        }
        Flush();
        foreach (var part in parts) yield return new Translator(part, Schema.Current, parTypes).Statement();
    }

    static int Paren(Tok k) => k.K != TK.Op ? 0 : k.V == "(" ? 1 : k.V == ")" ? -1 : 0;
    static bool Is(Tok k, string w) => k.K == TK.Id && !k.Quoted && k.V.Equals(w, StringComparison.OrdinalIgnoreCase);
    Tok Cur => p < t.Count ? t[p] : new Tok { K = TK.Op, V = "" };
    bool Peek(string w) => p < t.Count && Is(t[p], w);
    bool Accept(string w) { if (Peek(w)) { p++; return true; } return false; }
    void Expect(string w) { if (!Accept(w)) throw Syntax(); }
    bool IsOp(string o) => p < t.Count && t[p].K == TK.Op && t[p].V == o;
    bool AcceptOp(string o) { if (IsOp(o)) { p++; return true; } return false; }
    void ExpectOp(string o) { if (!AcceptOp(o)) throw Syntax(); }
    SqlError Syntax() => new(p < t.Count ? $"Incorrect syntax near '{t[p].V}'." : "Incorrect syntax near the end of the statement.", 102);
    string Ident() { var k = Cur; if (k.K != TK.Id) throw Syntax(); p++; return k.V; }
    static string Q(string s) => "'" + s.Replace("'", "''") + "'";
    static string Qid(Tok k) => k.Quoted ? "[" + k.V + "]" : k.V;
    bool AliasNext() => p < t.Count && (t[p].K == TK.Str || (t[p].K == TK.Id && (t[p].Quoted || !Reserved.Contains(t[p].V))));

    Stmt Statement()
    {
        Stmt s;
        if (Peek("select")) s = Select(null);
        else if (Peek("insert")) s = Insert();
        else if (Accept("update")) s = Update();
        else if (Accept("delete")) s = Delete();
        else if (Accept("create") && Accept("table")) s = CreateTable();
        else { p = 0; s = new Stmt { Kind = 'C', Sql = Raw() }; }
        if (p < t.Count) throw Syntax();
        return s;
    }

    string Raw()
    {
        var sb = new StringBuilder();
        for (; p < t.Count; p++) sb.Append(t[p].K == TK.Str ? Q(t[p].V) : t[p].K == TK.Id ? Qid(t[p]) : t[p].V).Append(' ');
        return sb.ToString();
    }

    string TableName() { string n = Ident(); while (AcceptOp(".")) n = Ident(); return n; }

    // ---------- SELECT ----------
    Stmt Select(List<string> target)
    {
        Expect("select");
        bool distinct = Accept("distinct");
        string limit = null;
        if (Accept("top")) { bool par = AcceptOp("("); limit = Cur.V; p++; if (par) ExpectOp(")"); }
        scopes.Add(PrescanFrom());
        var items = new List<string>(); var cols = new List<OutCol>(); bool star = false;
        do
        {
            if (AcceptOp("*")) { items.Add("*"); star = true; continue; }
            if (p + 2 < t.Count && t[p].K == TK.Id && t[p + 1].V == "." && t[p + 2].V == "*") { items.Add(Qid(t[p]) + ".*"); p += 3; star = true; continue; }
            var e = Expr();
            string alias = null;
            if (Accept("as") || AliasNext()) { alias = Cur.V; p++; }
            string sql = target != null && items.Count < target.Count ? Assign(e, target[items.Count]) : e.Sql;
            items.Add(alias != null ? sql + " AS \"" + alias.Replace("\"", "\"\"") + "\"" : sql);
            cols.Add(new OutCol { Name = alias ?? e.Col ?? "", T = e.T });
        } while (AcceptOp(","));
        var sb = new StringBuilder("SELECT ").Append(distinct ? "DISTINCT " : "").Append(string.Join(", ", items));
        if (Accept("from")) sb.Append(" FROM ").Append(From());
        if (Accept("where")) sb.Append(" WHERE ").Append(Expr().Sql);
        if (Accept("group")) { Expect("by"); sb.Append(" GROUP BY ").Append(List(() => Expr().Sql)); }
        if (Accept("having")) sb.Append(" HAVING ").Append(Expr().Sql);
        if (Accept("order"))
        {
            Expect("by");
            sb.Append(" ORDER BY ").Append(List(() => Expr().Sql + (Accept("desc") ? " DESC" : Accept("asc") ? " ASC" : "")));
        }
        if (limit != null) sb.Append(" LIMIT ").Append(limit);
        scopes.RemoveAt(scopes.Count - 1);
        return new Stmt { Kind = 'S', Sql = sb.ToString(), Cols = star ? null : cols };
    }

    string List(Func<string> item) { var l = new List<string>(); do l.Add(item()); while (AcceptOp(",")); return string.Join(", ", l); }

    // Looks ahead for this SELECT's FROM clause and collects its tables and aliases (the select list needs them first).
    List<(string, string)> PrescanFrom()
    {
        var scope = new List<(string, string)>(); int i = p, depth = 0;
        for (; i < t.Count; i++)
        {
            if ((depth += Paren(t[i])) < 0) return scope;
            if (t[i].K == TK.Op) continue;
            if (depth == 0 && Is(t[i], "from")) break;
        }
        bool expectTable = true;
        for (i++; i < t.Count; i++)
        {
            var k = t[i];
            if (k.K == TK.Op && k.V == "(")
            {
                int d = 0; do { d += Paren(t[i]); i++; } while (i < t.Count && d > 0);
                if (!expectTable) { i--; continue; }
                if (i < t.Count && Is(t[i], "as")) i++;
                if (i < t.Count && t[i].K == TK.Id) scope.Add((t[i].V, null));
                expectTable = false; continue;
            }
            if (k.K == TK.Op && k.V == ")") return scope;
            if (k.K == TK.Op && k.V == ",") { expectTable = true; continue; }
            if (Is(k, "where") || Is(k, "order") || Is(k, "group") || Is(k, "having")) return scope;
            if (Is(k, "join")) { expectTable = true; continue; }
            if (expectTable && k.K == TK.Id && !(!k.Quoted && Reserved.Contains(k.V)))
            {
                string name = k.V;
                while (i + 2 < t.Count && t[i + 1].V == "." && t[i + 2].K == TK.Id) { i += 2; name = t[i].V; }
                string alias = name;
                if (i + 1 < t.Count && Is(t[i + 1], "as")) i++;
                if (i + 1 < t.Count && t[i + 1].K == TK.Id && (t[i + 1].Quoted || !Reserved.Contains(t[i + 1].V))) alias = t[++i].V;
                scope.Add((alias, name)); expectTable = false;
            }
        }
        return scope;
    }

    string From()
    {
        var sb = new StringBuilder(TableRef());
        while (true)
        {
            string j;
            if (AcceptOp(",")) { sb.Append(", ").Append(TableRef()); continue; }
            // Only inner, left, cross and plain joins are read. RIGHT and FULL joins, which SQL
            // Server accepts, stop this loop and leave tokens that are then rejected with error
            // 102.
            if (Accept("inner")) { Expect("join"); j = "INNER JOIN"; }
            else if (Accept("left")) { Accept("outer"); Expect("join"); j = "LEFT JOIN"; }
            else if (Accept("cross")) { Expect("join"); j = "CROSS JOIN"; }
            else if (Accept("join")) j = "JOIN";
            else break;
            sb.Append(' ').Append(j).Append(' ').Append(TableRef());
            if (Accept("on")) sb.Append(" ON ").Append(Expr().Sql);
        }
        return sb.ToString();
    }

    string TableRef()
    {
        string r;
        if (AcceptOp("(")) { r = "(" + Select(null).Sql + ")"; ExpectOp(")"); }
        else r = TableName();
        Accept("as");
        if (AliasNext()) r += " " + Qid(t[p++]);
        return r;
    }

    // ---------- INSERT / UPDATE / DELETE / CREATE TABLE ----------
    Stmt Insert()
    {
        Expect("insert"); Accept("into");
        string tb = TableName(); List<string> cols = null;
        if (IsOp("(") && !(p + 1 < t.Count && Is(t[p + 1], "select"))) { p++; cols = new List<string>(); do cols.Add(Ident()); while (AcceptOp(",")); ExpectOp(")"); }
        var names = cols ?? db.Columns(tb)?.Select(c => c.Name).ToList() ?? throw new SqlError($"Invalid object name '{tb}'.", 208);
        var types = names.Select(c => db.ColType(tb, c)).ToList();
        var sb = new StringBuilder("INSERT INTO ").Append(tb);
        if (cols != null) sb.Append(" (").Append(string.Join(", ", cols)).Append(')');
        if (Accept("values"))
        {
            sb.Append(" VALUES ");
            sb.Append(List(() =>
            {
                ExpectOp("("); int i = 0;
                string row = List(() => { var e = Expr(); return i < types.Count ? Assign(e, types[i++]) : e.Sql; });
                ExpectOp(")"); return "(" + row + ")";
            }));
        }
        else
        {
            bool par = AcceptOp("(");
            sb.Append(' ').Append(Select(types).Sql);
            if (par) ExpectOp(")");
        }
        return new Stmt { Kind = 'I', Sql = sb.ToString() };
    }

    Stmt Update()
    {
        string tb = TableName(); Expect("set");
        scopes.Add(new() { (tb, tb) });
        var sb = new StringBuilder("UPDATE ").Append(tb).Append(" SET ");
        sb.Append(List(() =>
        {
            string col = Ident(); while (AcceptOp(".")) col = Ident();
            ExpectOp("=");
            return col + " = " + Assign(Expr(), db.ColType(tb, col));
        }));
        if (Accept("where")) sb.Append(" WHERE ").Append(Expr().Sql);
        return new Stmt { Kind = 'U', Sql = sb.ToString() };
    }

    Stmt Delete()
    {
        Accept("from"); string tb = TableName();
        scopes.Add(new() { (tb, tb) });
        var sql = "DELETE FROM " + tb + (Accept("where") ? " WHERE " + Expr().Sql : "");
        return new Stmt { Kind = 'D', Sql = sql };
    }

    Stmt CreateTable()
    {
        string tb = TableName(); ExpectOp("(");
        var defs = new List<string>();
        while (!IsOp(")"))
        {
            if (Peek("primary") || Peek("constraint") || Peek("unique"))
            {   // table constraint: copied as written
                var sbc = new StringBuilder(); int d = 0;
                while (p < t.Count && !(d == 0 && (IsOp(",") || IsOp(")"))))
                { d += Paren(Cur); sbc.Append(Cur.K == TK.Id ? Qid(Cur) : Cur.V).Append(' '); p++; }
                defs.Add(sbc.ToString().Replace("CLUSTERED", "", StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                var nameTok = Cur; Ident();
                string type = Ident();
                if (AcceptOp("(")) { var a = new List<string>(); do { a.Add(Cur.V); p++; } while (AcceptOp(",")); ExpectOp(")"); type += "(" + string.Join(",", a).Replace("max", "-1", StringComparison.OrdinalIgnoreCase) + ")"; }
                var sb = new StringBuilder(Qid(nameTok)).Append(' ');
                string ty = Schema.Norm(type), rest = ""; bool identity = false;
                while (p < t.Count && !IsOp(",") && !IsOp(")"))
                {
                    // The seed and increment given to IDENTITY are skipped. The column becomes an
                    // SQLite AUTOINCREMENT primary key, so it starts at 1 and steps by 1, and it
                    // is the key even where SQL Server would make it none.
                    if (Accept("identity")) { identity = true; if (AcceptOp("(")) { while (!AcceptOp(")")) p++; } }
                    else if (Accept("not")) { Expect("null"); rest += " NOT NULL"; }
                    else if (Accept("null")) { }
                    else if (Accept("primary")) { Expect("key"); Accept("clustered"); Accept("nonclustered"); rest += " PRIMARY KEY"; }
                    else if (Accept("unique")) rest += " UNIQUE";
                    else if (Accept("constraint")) Ident();
                    else if (Accept("collate")) Ident();
                    else if (Accept("default"))
                    {
                        int st = p; var e = Expr();
                        // A GETDATE anywhere in a default turns the whole default into the current
                        // local time to the second. For DATEADD(day, 1, GETDATE()), SQL Server
                        // would add the day, and its datetime keeps fractions of a second.
                        bool now = t.Skip(st).Take(p - st).Any(k => Is(k, "getdate"));
                        rest += " DEFAULT " + (now ? "(strftime('%Y-%m-%d %H:%M:%S','now','localtime'))" : "(" + e.Sql + ")");
                    }
                    else throw Syntax();
                }
                if (identity) sb.Append("INTEGER PRIMARY KEY AUTOINCREMENT");
                else sb.Append(type).Append(ty.StartsWith("str") ? " COLLATE NOCASE" : "").Append(rest);
                defs.Add(sb.ToString());
            }
            if (!AcceptOp(",")) break;
        }
        ExpectOp(")");
        return new Stmt { Kind = 'C', Sql = $"CREATE TABLE {tb} (\n  {string.Join(",\n  ", defs)}\n)" };
    }

    // ---------- conversions toward a column's type ----------
    static bool IsNum(string ty) => ty != null && (ty is "bigint" or "int" or "bit" or "float" || ty.StartsWith("decimal"));
    static bool IsStr(string ty) => ty != null && ty.StartsWith("str");

    // The value of e as SQL Server would convert it for comparison with (or storage in) a column of type ty.
    static string Coerce(Ex e, string ty)
    {
        if (ty == "datetime" && e.T != "datetime")
        {
            if (e.Lit != null) return Q(Dates.NormLiteral(e.Lit));
            return e.Sql == "NULL" ? e.Sql : "tsql_dt(" + e.Sql + ")";
        }
        if (IsNum(ty) && e.Lit != null)
        {
            var s = e.Lit.Trim();
            // Blank text becomes 0 for every numeric type. SQL Server does this for int and float
            // but raises a conversion error for decimal.
            if (s == "") return "0";
            if (ty == "bit" && bool.TryParse(s, out var b)) return b ? "1" : "0";
            // NumberStyles.Number also takes thousands separators, so '1,000' becomes 1000, where
            // SQL Server refuses it. Text that does not parse stays text instead of raising SQL
            // Server's conversion error.
            if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var d)) return d.ToString(CultureInfo.InvariantCulture);
        }
        return e.Sql;
    }

    // Like Coerce, and refuses text longer than the column holds, as SQL Server does.
    static string Assign(Ex e, string ty)
    {
        string s = Coerce(e, ty);
        if (ty != null && ty.StartsWith("decimal") && decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var d))
            s = Math.Round(d, Conv.PrecScale(ty).s, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
        if (IsStr(ty) && int.Parse(ty[4..]) is var n && n > 0)
        {
            if (e.Lit != null) { if (e.Lit.Length > n) throw Truncated(); }
            else if (e.Sql != "NULL") s = $"tsql_len({s},{n})";
        }
        return s;
    }
    public static SqlError Truncated() => new("String or binary data would be truncated.\r\nThe statement has been terminated.", 8152);

    // ---------- expressions ----------
    Ex Expr()
    {
        var l = And();
        while (Accept("or")) l = new Ex { Sql = l.Sql + " OR " + And().Sql, T = "int" };
        return l;
    }
    Ex And()
    {
        var l = Not();
        while (Accept("and")) l = new Ex { Sql = l.Sql + " AND " + Not().Sql, T = "int" };
        return l;
    }
    Ex Not() => Accept("not") ? new Ex { Sql = "NOT " + Not().Sql, T = "int" } : Pred();

    Ex Pred()
    {
        if (Accept("exists")) { ExpectOp("("); var s = Select(null); ExpectOp(")"); return new Ex { Sql = "EXISTS (" + s.Sql + ")", T = "int" }; }
        var l = Add();
        int save = p; string not = Accept("not") ? " NOT" : "";
        // The pattern goes to SQLite's LIKE, which lacks SQL Server's [ ] and [^ ] character
        // classes, so brackets match only themselves.
        if (Accept("like")) return Bool(l.Sql + not + " LIKE " + Add().Sql);
        if (Accept("between"))
        {
            var a = Add(); Expect("and"); var b = Add();
            return Bool($"{l.Sql}{not} BETWEEN {Coerce(a, l.T)} AND {Coerce(b, l.T)}");
        }
        if (Accept("in"))
        {
            ExpectOp("(");
            string inner = Peek("select") ? Select(null).Sql : List(() => Coerce(Add(), l.T));
            ExpectOp(")");
            return Bool($"{l.Sql}{not} IN ({inner})");
        }
        p = save;
        if (Accept("is")) { string n = Accept("not") ? " IS NOT NULL" : " IS NULL"; Expect("null"); return Bool(l.Sql + n); }
        if (Cur.K == TK.Op && Cur.V is "=" or "<>" or "!=" or "<" or ">" or "<=" or ">=")
        {
            string op = Cur.V == "!=" ? "<>" : Cur.V; p++;
            var r = Add();
            string a = Coerce(l, r.T), b = Coerce(r, l.T);
            // Only literals and parameters are trimmed. Two columns whose values differ only in
            // trailing spaces are unequal here, while SQL Server finds them equal.
            if (op is "=" or "<>" && IsStr(l.T) && IsStr(r.T)) { a = TrimEnd(l, a); b = TrimEnd(r, b); }
            return Bool(a + " " + op + " " + b);
        }
        return l;
    }
    // '=' ignores trailing spaces in SQL Server: trim them from literals and parameters (columns keep NOCASE).
    static string TrimEnd(Ex e, string sql) => e.Lit != null ? Q(e.Lit.TrimEnd(' ')) : e.Sql.StartsWith('@') ? $"rtrim({sql})" : sql;
    static Ex Bool(string sql) => new() { Sql = sql, T = "int" };

    static string Wider(string a, string b)
    {
        string[] order = { "bit", "int", "bigint", "decimal", "float" };
        int Rank(string x) => x == null ? -1 : Array.FindIndex(order, o => x.StartsWith(o));
        return Rank(a) >= Rank(b) ? (a ?? b) : b;
    }

    Ex Add()
    {
        var l = Mul();
        while (IsOp("+") || IsOp("-") || IsOp("||"))
        {
            string op = Cur.V; p++; var r = Mul();
            if (op != "-" && !IsNum(l.T) && !IsNum(r.T) && (IsStr(l.T) || IsStr(r.T) || op == "||"))
                l = new Ex { Sql = $"({l.Sql} || {r.Sql})", T = "str:-1" };
            else l = new Ex { Sql = $"({l.Sql} {op} {r.Sql})", T = Wider(l.T, r.T) };
        }
        return l;
    }

    Ex Mul()
    {
        var l = Unary();
        while (IsOp("*") || IsOp("/") || IsOp("%")) { string op = Cur.V; p++; var r = Unary(); l = new Ex { Sql = $"({l.Sql} {op} {r.Sql})", T = Wider(l.T, r.T) }; }
        return l;
    }

    Ex Unary()
    {
        if (AcceptOp("-")) { var e = Unary(); return new Ex { Sql = "-" + e.Sql, T = e.T }; }
        if (AcceptOp("+")) return Unary();
        return Primary();
    }

    Ex Primary()
    {
        var k = Cur;
        if (p >= t.Count) throw Syntax();
        switch (k.K)
        {
            case TK.Num:
                p++;
                // Precision is fixed at 38, where SQL Server uses the digit count. For example,
                // 1.50 is decimal(3,2) there and decimal(38,2) here.
                if (k.V.Contains('.')) return new Ex { Sql = k.V, T = $"decimal(38,{k.V.Length - k.V.IndexOf('.') - 1})" };
                // A whole number past int range is typed bigint here, while SQL Server types it as
                // decimal. For example, 3000000000 is decimal(10,0) there.
                return new Ex { Sql = k.V, T = long.TryParse(k.V, out var v) && v <= int.MaxValue ? "int" : "bigint" };
            case TK.Str: p++; return new Ex { Sql = Q(k.V), T = "str:" + Math.Max(k.V.Length, 1), Lit = k.V };
            case TK.Par:
                p++; var name = k.V.ToLowerInvariant();
                if (!parTypes.TryGetValue(name, out var pt)) throw new SqlError($"Must declare the scalar variable \"{k.V}\".", 137);
                return new Ex { Sql = name, T = pt };
            case TK.Op when k.V == "(":
                p++;
                if (Peek("select")) { var s = Select(null); ExpectOp(")"); return new Ex { Sql = "(" + s.Sql + ")", T = s.Cols?.FirstOrDefault()?.T }; }
                var e = Expr(); ExpectOp(")");
                return new Ex { Sql = "(" + e.Sql + ")", T = e.T, Lit = e.Lit };
            case TK.Id:
                if (Is(k, "null")) { p++; return new Ex { Sql = "NULL" }; }
                if (Is(k, "case")) { p++; return Case(); }
                if (!k.Quoted && p + 1 < t.Count && t[p + 1].V == "(" && t[p + 1].K == TK.Op) { p += 2; return Func(k.V.ToLowerInvariant()); }
                var parts = new List<Tok> { k }; p++;
                while (IsOp(".") && p + 1 < t.Count && t[p + 1].K == TK.Id) { parts.Add(t[p + 1]); p += 2; }
                string col = parts[^1].V, alias = parts.Count > 1 ? parts[^2].V : null;
                return new Ex { Sql = string.Join(".", parts.Select(Qid)), T = Resolve(alias, col), Col = col };
        }
        throw Syntax();
    }

    string Resolve(string alias, string col)
    {
        for (int i = scopes.Count - 1; i >= 0; i--)
            foreach (var (a, tb) in scopes[i])
            {
                if (alias != null && !alias.Equals(a, StringComparison.OrdinalIgnoreCase) && !alias.Equals(tb, StringComparison.OrdinalIgnoreCase)) continue;
                if (tb != null && db.ColType(tb, col) is string ty) return ty;
            }
        return null;
    }

    Ex Case()
    {
        Ex operand = Peek("when") ? null : Expr();
        var sb = new StringBuilder("CASE"); if (operand != null) sb.Append(' ').Append(operand.Sql);
        string ty = null;
        while (Accept("when"))
        {
            var w = Expr(); Expect("then"); var th = Expr();
            sb.Append(" WHEN ").Append(operand != null ? Coerce(w, operand.T) : w.Sql).Append(" THEN ").Append(th.Sql);
            if (th.Sql != "NULL") ty ??= th.T;
        }
        if (Accept("else")) { var e = Expr(); sb.Append(" ELSE ").Append(e.Sql); if (e.Sql != "NULL") ty ??= e.T; }
        Expect("end");
        return new Ex { Sql = sb.Append(" END").ToString(), T = ty };
    }

    (string name, int len) TypeSpec()
    {
        string n = Ident().ToLowerInvariant(); int len = n.Contains("char") ? 30 : 0;
        if (AcceptOp("("))
        {
            len = Accept("max") ? -1 : int.Parse(Cur.V); if (Cur.K == TK.Num) p++;
            if (AcceptOp(",")) { n += "(" + len + "," + Cur.V + ")"; p++; } else if (n is "decimal" or "numeric") n += "(" + len + ",0)";
            ExpectOp(")");
        }
        return (n, len);
    }

    Ex ConvertTo((string name, int len) ty, Ex x, string style)
    {
        string n = ty.name;
        if (n.Contains("char") || n.Contains("text"))
        {
            // Text is cut to the target length. For numbers SQL Server does not cut: an int too
            // long for the length gives *, and a decimal gives an overflow error.
            string sql = x.T == "datetime" ? $"tsql_convert({x.Sql},{style},{ty.len})"
                : ty.len > 0 ? $"substr(CAST({x.Sql} AS TEXT),1,{ty.len})" : $"CAST({x.Sql} AS TEXT)";
            return new Ex { Sql = sql, T = "str:" + ty.len };
        }
        if (n.Contains("date")) return new Ex { Sql = Coerce(x, "datetime"), T = "datetime" };
        var nt = Schema.Norm(n);
        // Decimals become SQLite REAL, a binary float, so they lose the exact value SQL Server
        // keeps. Casting non-numeric text to INTEGER yields 0 in SQLite, where SQL Server raises
        // an error.
        return new Ex { Sql = $"CAST({Coerce(x, nt)} AS {(nt.StartsWith("decimal") || nt == "float" ? "REAL" : "INTEGER")})", T = nt };
    }

    Ex Func(string f)
    {
        Ex Arg() => Expr();
        Ex r;
        switch (f)
        {
            case "convert":
                {
                    var ty = TypeSpec(); ExpectOp(","); var x = Arg(); string style = "0";
                    if (AcceptOp(",")) { style = Cur.V; p++; }
                    r = ConvertTo(ty, x, style); break;
                }
            case "cast": { var x = Arg(); Expect("as"); r = ConvertTo(TypeSpec(), x, "0"); break; }
            case "isnull":
                { var a = Arg(); ExpectOp(","); var b = Arg(); r = new Ex { Sql = $"IFNULL({a.Sql}, {Coerce(b, a.T)})", T = a.T ?? b.T }; break; }
            case "getdate": r = new Ex { Sql = "tsql_getdate()", T = "datetime" }; break;
            case "dateadd":
                { string part = Ident(); ExpectOp(","); var n = Arg(); ExpectOp(","); var d = Arg(); r = new Ex { Sql = $"tsql_dateadd('{part}', {n.Sql}, {Coerce(d, "datetime")})", T = "datetime" }; break; }
            case "datediff":
                { string part = Ident(); ExpectOp(","); var a = Arg(); ExpectOp(","); var b = Arg(); r = new Ex { Sql = $"tsql_datediff('{part}', {Coerce(a, "datetime")}, {Coerce(b, "datetime")})", T = "int" }; break; }
            case "left": { var s = Arg(); ExpectOp(","); var n = Arg(); r = new Ex { Sql = $"substr({s.Sql}, 1, {n.Sql})", T = "str:-1" }; break; }
            case "right": { var s = Arg(); ExpectOp(","); var n = Arg(); r = new Ex { Sql = $"substr({s.Sql}, -({n.Sql}))", T = "str:-1" }; break; }
            case "len": r = new Ex { Sql = $"length(rtrim({Arg().Sql}))", T = "int" }; break;
            case "count":
                {
                    string d = Accept("distinct") ? "DISTINCT " : "";
                    r = new Ex { Sql = "count(" + d + (AcceptOp("*") ? "*" : Arg().Sql) + ")", T = "int" }; break;
                }
            default:
                {
                    var args = new List<Ex>();
                    if (!IsOp(")")) do args.Add(Arg()); while (AcceptOp(","));
                    string name = f switch { "substring" => "substr", "ceiling" => "ceil", _ => f };
                    string ty = f switch
                    {
                        "max" or "min" or "sum" or "abs" or "round" or "floor" or "ceiling" => args.FirstOrDefault()?.T,
                        "avg" => args.FirstOrDefault()?.T == "int" ? "int" : "float",
                        "upper" or "lower" or "ltrim" or "rtrim" or "replace" or "substring" => "str:-1",
                        _ => null
                    };
                    r = new Ex { Sql = name + "(" + string.Join(", ", args.Select(a => a.Sql)) + ")", T = ty }; break;
                }
        }
        ExpectOp(")");
        return r;
    }
}
