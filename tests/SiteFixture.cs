// Starts the site as the README's start command does (run.sh: the stand-ins, then xsp4) on free loopback
// ports with a fresh database, creates the first admin through regsiter/Register.aspx, and drives pages
// over HTTP as a browser does.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Elrorex.Tests;

/// <summary>
/// Binds the name "site" to one SiteFixture, which xUnit creates once for all classes in the
/// collection and disposes after them.
/// </summary>
[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<SiteFixture> { }

/// <summary>
/// As IAsyncLifetime, it has InitializeAsync called before the first test and DisposeAsync after
/// the last.
/// </summary>
public sealed class SiteFixture : IAsyncLifetime
{
    /// <summary>
    /// The first admin registered in Start; tests log in as this user and check its reset question
    /// and answer.
    /// </summary>
    public const string AdminUserID = "admin", AdminPassword = "admin123", AdminQuestion = "我的城市", AdminAnswer = "上海";
    public string BaseUrl { get; private set; }
    /// <summary>
    /// A new temp directory per fixture, passed to run.sh as DATA; crm.db, cookie.key and run.log
    /// are read from or written to it.
    /// </summary>
    public string DataDir { get; } = Directory.CreateTempSubdirectory("elrorex-").FullName;
    /// <summary>
    /// The setsid process running run.sh; it leads its own process group, which DisposeAsync
    /// signals.
    /// </summary>
    Process run;

    static int FreePort()
    {
        // Binding port 0 lets the OS choose a free loopback port, which is read back before the
        // listener is released.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public async Task InitializeAsync()
    {
        // If start-up throws, the process group already started is stopped before the error is
        // rethrown.
        try { await Start(); }
        catch { await DisposeAsync(); throw; }
    }

    async Task Start()
    {
        // Four directories up from the test output directory, where run.sh is expected to sit.
        string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        int port = FreePort();
        // setsid starts bash in a new session whose process group ID is its own PID, so a signal
        // to that group reaches run.sh and everything it starts.
        var psi = new ProcessStartInfo("setsid", "bash run.sh") { WorkingDirectory = root, RedirectStandardOutput = true, RedirectStandardError = true };
        psi.Environment["PORT"] = port.ToString();
        // The site, SQL and REG services each get their own free port.
        psi.Environment["SQL_PORT"] = FreePort().ToString();
        psi.Environment["REG_PORT"] = FreePort().ToString();
        psi.Environment["DATA"] = DataDir;
        run = Process.Start(psi);
        var log = File.CreateText(Path.Combine(DataDir, "run.log"));
        // AutoFlush keeps run.log current, so it is readable right after a failed start.
        log.AutoFlush = true;
        // The stdout and stderr handlers can run at the same time on different threads, so the
        // lock keeps their lines from interleaving in the writer.
        run.OutputDataReceived += (_, e) => { lock (log) log.WriteLine(e.Data); };
        run.ErrorDataReceived += (_, e) => { lock (log) log.WriteLine(e.Data); };
        // The redirected pipes must be drained, or the child could stall once a pipe buffer fills.
        run.BeginOutputReadLine();
        run.BeginErrorReadLine();
        BaseUrl = $"http://127.0.0.1:{port}/";
        var deadline = DateTime.Now.AddMinutes(5);
        var browser = Anonymous();
        while (true)
        {
            // A dead script fails at once and points to the log, instead of waiting out the
            // five-minute deadline.
            if (run.HasExited) throw new Exception("run.sh stopped; see " + Path.Combine(DataDir, "run.log"));
            // Connection errors while the server is not yet listening are swallowed and retried,
            // as is any non-200 reply.
            try { if ((await browser.Get("Login.aspx")).Status == 200) break; } catch (HttpRequestException) { }
            if (DateTime.Now > deadline) throw new TimeoutException("site did not start");
            await Task.Delay(500);
        }
        // The first admin is made through the registration form, so its row, salted password,
        // hashed answer and role mapping are written by the site itself.
        var register = await browser.Get("regsiter/Register.aspx");
        await browser.Post(register, "btnSubmit", new()
        {
            ["TxtCustName"] = "测试装饰公司", ["TxtContacts"] = "张三", ["TxtQQ"] = "10001", ["TxtTelePhone"] = "13800000000",
            ["TxtEmail"] = "test@example.com", ["txtt_user"] = AdminUserID, ["txtt_pass"] = AdminPassword, ["txtt_pass2"] = AdminPassword,
            ["txtNewQuestion"] = AdminQuestion, ["txtNewAnswer"] = AdminAnswer,
        });
        // count(*) comes back as a long; anything other than exactly 1L, including null, fails
        // start-up.
        if (Scalar("select count(*) from BS_Admin where UserID=$1", AdminUserID) is not 1L)
            throw new Exception("the first admin was not created through Register.aspx");
    }

    public Task DisposeAsync()
    {
        // run is null when start-up failed before the process was assigned.
        if (run != null && !run.HasExited)
        {
            // "kill -TERM -- -PID" signals the whole process group; the call waits for kill
            // itself, then up to 10 seconds for run.sh to exit.
            Process.Start("bash", $"-c \"kill -TERM -- -{run.Id}\"").WaitForExit();
            run.WaitForExit(10000);
        }
        return Task.CompletedTask;
    }

    public Browser Anonymous() => new Browser(BaseUrl);

    // The cookie that a successful login sets: the user's id and LoginDate as Login writes it.
    public Browser As(string userId)
    {
        var loginDate = Scalar("select LoginDate from BS_Admin where UserID=$1", userId) as string;
        // A missing LoginDate, or one starting with 1900, is replaced by the current time and
        // stored, so the cookie and the row carry the same value.
        if (loginDate == null || loginDate.StartsWith("1900"))
        {
            loginDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Exec("update BS_Admin set LoginDate=$1 where UserID=$2", loginDate, userId);
        }
        var browser = Anonymous();
        // [..19] keeps "yyyy-MM-dd HH:mm:ss", which is 19 characters, and drops anything stored
        // after the seconds.
        browser.Cookies.Add(new Uri(BaseUrl), LoginCookie(userId, loginDate[..19]));
        return browser;
    }

    // Login's cookie values, signed with the key that run.sh keeps in DATA/cookie.key, as AccessRight.SetCookies signs them.
    public Cookie LoginCookie(string userId, string loginTime)
    {
        string values = $"AdminUserID={userId}&UserLoginTime={loginTime}";
        // The key is the UTF-8 bytes of the file's whole text, including any trailing newline.
        var key = Encoding.UTF8.GetBytes(File.ReadAllText(Path.Combine(DataDir, "cookie.key")));
        // Signs "cookiename&values" with HMAC-SHA256 and appends it as uppercase hex in Sign.
        // CookieContainer.Add fills in the domain and path from the URI.
        return new Cookie("talnorex_B04_Ad", values + "&Sign=" + Convert.ToHexString(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes("talnorex_B04_Ad&" + values))));
    }

    public Browser Admin() => As(AdminUserID);

    // Whether a stored password is password's salted hash as CheckFunction.PasswordHash writes it: 16 characters of salt, then PBKDF2.
    public static bool PasswordMatches(string stored, string password) => stored.Length == 48 &&
        Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(stored[..16]), 10000, HashAlgorithmName.SHA1, 24)) == stored[16..];

    /// <summary>
    /// Appends 6 hex digits of a new GUID to the prefix.
    /// </summary>
    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..6];

    // A further user (test data): a BS_Admin row of the given type with the given role.
    public (string userId, long id) NewUser(string adminType = "saler", long role = 2015122400000008)
    {
        string userId = Unique("u");
        long id = Random.Shared.NextInt64(9000000000000000, 9999999999999999);
        Exec("insert into BS_Admin(ID,UserID,UserName,PassWord,State,AdminType) values($1,$2,$3,'x','Y',$4)", id, userId, "测试" + userId, adminType);
        // The map row reuses id both as its own ID and as UserID, which holds the admin's numeric
        // ID.
        Exec("insert into BS_RoleMapUser(ID,UserID,RoleID,RoleType) values($1,$2,$3,'admin')", id, id, role);
        return (userId, id);
    }

    SqliteCommand Command(SqliteConnection conn, string sql, object[] args)
    {
        var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        // Arguments are bound by position as $1, $2 and so on, with null sent as DBNull.
        for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("$" + (i + 1), args[i] ?? DBNull.Value);
        return cmd;
    }

    SqliteConnection Open()
    {
        // Each call opens its own connection to the site's crm.db; the 30-second timeout lets
        // commands wait out locks held by the running site.
        var conn = new SqliteConnection($"Data Source={Path.Combine(DataDir, "crm.db")};Default Timeout=30");
        conn.Open();
        return conn;
    }

    public object Scalar(string sql, params object[] args)
    {
        using var conn = Open();
        var value = Command(conn, sql, args).ExecuteScalar();
        // DBNull becomes null, so callers can use ?? and as.
        return value is DBNull ? null : value;
    }

    public int Exec(string sql, params object[] args)
    {
        using var conn = Open();
        return Command(conn, sql, args).ExecuteNonQuery();
    }

    public List<Dictionary<string, object>> Rows(string sql, params object[] args)
    {
        using var conn = Open();
        using var reader = Command(conn, sql, args).ExecuteReader();
        var rows = new List<Dictionary<string, object>>();
        while (reader.Read())
        {
            // Keys ignore case, so admin["Password"] finds a column written as PassWord.
            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            rows.Add(row);
        }
        return rows;
    }
}

public sealed class Browser
{
    public CookieContainer Cookies { get; } = new();
    readonly HttpClient http;

    public Browser(string baseUrl)
    {
        // HttpClientHandler follows redirects, so each WebPage records the final URL. Every
        // Browser has its own cookie container.
        http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies }) { BaseAddress = new Uri(baseUrl), Timeout = TimeSpan.FromMinutes(3) };
    }

    public async Task<WebPage> Get(string path) => await WebPage.Read(await http.GetAsync(path));

    /// <summary>
    /// Starts from the page's current field values and adds only the clicked button's name and
    /// value, as a browser does. Overrides are applied afterward in Submit.
    /// </summary>
    public Task<WebPage> Post(WebPage from, string button, Dictionary<string, string> fields = null, (string field, string fileName, byte[] data)? file = null)
    {
        var form = from.Fields();
        string name = from.Name(button);
        form[name] = from.ButtonValue(name);
        return Submit(from, form, fields, file);
    }

    /// <summary>
    /// Imitates __doPostBack by setting the hidden event target, as the control's full name, and
    /// the event argument.
    /// </summary>
    public Task<WebPage> PostBack(WebPage from, string eventTarget, string eventArgument = "", Dictionary<string, string> fields = null)
    {
        var form = from.Fields();
        form["__EVENTTARGET"] = from.Name(eventTarget);
        form["__EVENTARGUMENT"] = eventArgument;
        return Submit(from, form, fields, null);
    }

    async Task<WebPage> Submit(WebPage from, Dictionary<string, string> form, Dictionary<string, string> fields, (string field, string fileName, byte[] data)? file)
    {
        foreach (var (key, value) in fields ?? new())
        {
            // Keys that are already form names are used as they stand, and others are resolved by
            // Name. A null value removes the field.
            string name = form.ContainsKey(key) ? key : from.Name(key);
            if (value == null) form.Remove(name); else form[name] = value;
        }
        HttpContent content;
        // With a file, every field becomes a string part beside the file part; without one, the
        // form is URL-encoded.
        if (file is { } f)
        {
            var multipart = new MultipartFormDataContent();
            foreach (var (key, value) in form) multipart.Add(new StringContent(value), key);
            multipart.Add(new ByteArrayContent(f.data), from.Name(f.field), f.fileName);
            content = multipart;
        }
        else content = new FormUrlEncodedContent(form);
        // The first form tag's action is entity-decoded and resolved against the page URL; an
        // empty action resolves to the page URL itself.
        var action = Regex.Match(from.Html, @"<form[^>]*action=""([^""]*)""").Groups[1].Value;
        return await WebPage.Read(await http.PostAsync(new Uri(new Uri(from.Url), WebUtility.HtmlDecode(action)), content));
    }
}

public sealed class WebPage
{
    public string Html { get; private init; }
    public string Url { get; private init; }
    public int Status { get; private init; }

    /// <summary>
    /// RequestMessage.RequestUri is the URI of the last request after redirects, so Url is where
    /// the page actually came from.
    /// </summary>
    public static async Task<WebPage> Read(HttpResponseMessage response) => new WebPage
    {
        Html = await response.Content.ReadAsStringAsync(),
        Url = response.RequestMessage.RequestUri.ToString(),
        Status = (int)response.StatusCode,
    };

    /// <summary>
    /// Matches alert('…') or alert("…") closed by the same quote, skipping backslash escapes, then
    /// unescapes the text, so alert('a\'b') yields a'b.
    /// </summary>
    public List<string> Alerts => Regex.Matches(Html, @"alert\((['""])((?:(?!\1)[^\\]|\\.)*)\1\)").Select(m => Regex.Unescape(m.Groups[2].Value)).ToList();

    public bool Has(string text) => Html.Contains(text) || WebUtility.HtmlDecode(Html).Contains(text);

    static string Attr(string tag, string name)
    {
        // Reads a single- or double-quoted attribute, matching the name case-insensitively, and
        // decodes it; unquoted or missing values give null.
        var m = Regex.Match(tag, @"\s" + name + @"\s*=\s*(?:""([^""]*)""|'([^']*)')", RegexOptions.IgnoreCase);
        return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value) : null;
    }

    static IEnumerable<string> Tags(string html, string tag) => Regex.Matches(html, "<" + tag + @"\b[^>]*>", RegexOptions.IgnoreCase).Select(m => m.Value);

    // The fields a browser sends without a click: inputs, selected options, checked boxes, text areas.
    public Dictionary<string, string> Fields()
    {
        var form = new Dictionary<string, string>();
        foreach (var tag in Tags(Html, "input"))
        {
            string name = Attr(tag, "name"), type = (Attr(tag, "type") ?? "text").ToLowerInvariant();
            // Button-type inputs are left out because Post adds only the clicked one; file inputs
            // are left to Submit.
            if (name == null || type is "submit" or "button" or "image" or "file" or "reset") continue;
            // Unchecked boxes and radios are not sent; checked ones without a value send "on".
            if (type is "checkbox" or "radio" && !Regex.IsMatch(tag, @"\schecked\b", RegexOptions.IgnoreCase)) continue;
            form[name] = Attr(tag, "value") ?? (type is "checkbox" or "radio" ? "on" : "");
        }
        foreach (Match select in Regex.Matches(Html, @"<select\b[^>]*>(.*?)</select>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
        {
            var options = Tags(select.Groups[1].Value, "option").ToList();
            // The selected option wins, otherwise the first; a select with no options is skipped.
            var chosen = options.FirstOrDefault(o => Regex.IsMatch(o, @"\sselected\b", RegexOptions.IgnoreCase)) ?? options.FirstOrDefault();
            string name = Attr(select.Value, "name");
            if (name != null && chosen != null) form[name] = Attr(chosen, "value") ?? "";
        }
        foreach (Match area in Regex.Matches(Html, @"(<textarea\b[^>]*>)(.*?)</textarea>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            if (Attr(area.Groups[1].Value, "name") is string name) form[name] = WebUtility.HtmlDecode(area.Groups[2].Value).TrimStart('\r', '\n');
        return form;
    }

    /// <summary>
    /// Takes the value of the first input with exactly this name, or "" if there is none.
    /// </summary>
    public string ButtonValue(string name) =>
        Tags(Html, "input").Where(t => Attr(t, "name") == name).Select(t => Attr(t, "value")).FirstOrDefault() ?? "";

    // The full name of a field or postback target from its control ID or the end of its name.
    public string Name(string idSuffix)
    {
        // Collects name attributes and the decoded __doPostBack targets, since link-only controls
        // such as grid commands appear only in script.
        var names = Regex.Matches(Html, @"\sname=""([^""]+)""").Select(m => WebUtility.HtmlDecode(m.Groups[1].Value))
            .Concat(Regex.Matches(WebUtility.HtmlDecode(Html), @"__doPostBack\('([^']+)'").Select(m => m.Groups[1].Value))
            .Distinct().ToList();
        // An exact match is returned first, ahead of any suffix match.
        if (names.Contains(idSuffix)) return idSuffix;
        var found = names.Where(n => n.EndsWith("$" + idSuffix)).ToList();
        // A suffix must match exactly one name ending in "$" plus the suffix. For example,
        // "btnSubmit" resolves to "ctl00$Main$btnSubmit" only if no other name ends the same way;
        // zero or several matches throw.
        return found.Count == 1 ? found[0] : throw new ArgumentException($"{found.Count} fields named like {idSuffix} on {Url}");
    }
}
