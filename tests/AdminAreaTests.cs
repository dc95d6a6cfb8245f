// The admin area behind the login: access checks, the menu master, home, users, settings, my profile,
// licence info, roles and their menu rights, notices and the public notice view.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Elrorex.Tests;

/// <summary>
/// Classes in the "site" collection share the SiteFixture that xUnit hands to the constructor, and
/// their tests do not run in parallel with each other, so one running site and database serve them
/// all.
/// </summary>
[Collection("site")]
public class AdminAreaTests
{
    const long AdminRole = 2015122400000008;
    // A 40x30 PNG for the face image upload.
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAACgAAAAeCAIAAADRv8uKAAAAK0lEQVR42u3NMQ0AAAgDsGmafwHIQgYcTfo3056IWCwWi8VisVgsFov/xgsth36Mp5lLlgAAAABJRU5ErkJggg==");

    readonly SiteFixture site;
    public AdminAreaTests(SiteFixture site) => this.site = site;

    /// <summary>
    /// Local time as text in the format the CreateDate and AddTime columns are filled with by the
    /// direct inserts below.
    /// </summary>
    static string Now => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    /// <summary>
    /// Random IDs from 9000000000000001 to 9999999999999998, because NextInt64 excludes its upper
    /// bound; two calls are not checked against each other or against existing rows.
    /// </summary>
    static long NewId() => 9000000000000000 + Random.Shared.NextInt64(1, 999999999999999);
    /// <summary>
    /// Lowercase hex of the MD5 of the UTF-8 bytes, the form the Answer column is compared against
    /// in the profile tests; any input gives 32 characters.
    /// </summary>
    static string Md5(string s) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();


    // A role (inserted directly) granted the given BS_Menu IDs.
    long NewRole(params long[] menus)
    {
        long role = NewId();
        // The role is written straight to the database, bypassing the role pages, so access tests
        // can grant exactly the listed menus and nothing else.
        site.Exec("insert into BS_Role(ID,RoleName,Comment,State,RoleType) values($1,$2,' ','Y','admin')", role, SiteFixture.Unique("组"));
        foreach (long m in menus) site.Exec("insert into BS_RoleMapMenu(ID,RoleID,MenuID) values($1,$2,$3)", NewId(), role, m);
        return role;
    }

    // The grid row (<tr>...</tr>) of GridView1 that contains text, paging on until it is found.
    static async Task<(WebPage page, string row)> FindRow(Browser b, WebPage p, string text)
    {
        // Page 1 is the page passed in, so paging starts by asking for Page$2, then Page$3 and so
        // on until the row turns up.
        for (int n = 2; ; n++)
        {
            // Singleline lets the lazy match run across line breaks up to the first closing tag;
            // only rows that mention GridView1 count, which leaves out rows of other grids on the
            // page.
            var row = Regex.Matches(p.Html, @"<tr\b.*?</tr>", RegexOptions.Singleline).Select(m => m.Value)
                .FirstOrDefault(r => r.Contains("GridView1") && WebUtility.HtmlDecode(r).Contains(text));
            if (row != null) return (p, row);
            // The pager link for the next page must exist, so a row that is on no page fails the
            // test here when the pages run out instead of looping for ever.
            Assert.Contains($"'Page${n}'", WebUtility.HtmlDecode(p.Html));
            p = await b.PostBack(p, "GridView1", $"Page${n}");
        }
    }

    /// <summary>
    /// Reads n from the row's postback argument such as 'Edit$3', giving 3, the row's index on the
    /// current grid page; a row without that command gives an empty group and int.Parse throws.
    /// </summary>
    static int RowIndex(string row, string command = "Edit") => int.Parse(Regex.Match(WebUtility.HtmlDecode(row), "'" + command + @"\$(\d+)'").Groups[1].Value);
    // Mono renders a grid's Update link as a postback of the link itself, not of the grid with "Update$n".
    static string UpdateTarget(WebPage edit) => Regex.Match(WebUtility.HtmlDecode(edit.Html), @"__doPostBack\('([^']*GridView1\$ctl\d+\$ctl\d+)',''\)"">更新").Groups[1].Value;
    /// <summary>
    /// The row's selection checkbox name, decoded from the markup; the tests post "on" under it,
    /// the value a browser sends for a ticked box without a value attribute.
    /// </summary>
    static string CheckBoxName(string row) => WebUtility.HtmlDecode(Regex.Match(row, @"name=""([^""]*CheckSelect)""").Groups[1].Value);

    // ---- access ----

    [Fact]
    public async Task Access_WithoutCookie_AsksToLogIn()
    {
        // A browser with no cookies at all gets the login prompt and none of the home page's
        // counts.
        var page = await site.Anonymous().Get("Admin/index.aspx");
        Assert.True(page.Has("请登陆系统"));
        Assert.False(page.Has("当前共有"));

        // another user's id and login time, without the site's signature or with it altered
        var (user, _) = site.NewUser("admin");
        // A genuine cookie of a fresh admin user is used as the base for two forgeries.
        var signed = site.As(user).Cookies.GetCookies(new Uri(site.BaseUrl))["talnorex_B04_Ad"].Value;
        // First forgery: the value with everything from "&Sign=" on removed. Second: the last
        // character swapped, '0' to '1' and anything else to '0', so it always differs from the
        // original, e.g. a value ending in "7" ends in "0".
        foreach (var value in new[] { signed[..signed.IndexOf("&Sign=")], signed[..^1] + (signed[^1] == '0' ? '1' : '0') })
        {
            var b = site.Anonymous();
            b.Cookies.Add(new Uri(site.BaseUrl), new Cookie("talnorex_B04_Ad", value));
            Assert.True((await b.Get("Admin/index.aspx")).Has("请登陆系统"));
        }
    }

    [Fact]
    public async Task Access_RoleWithoutThePage_IsRefused()
    {
        // Menu 1 is the home page's PageCode, so this role may open index.aspx but not admin.aspx,
        // whose menu ID is 501.
        var (user, _) = site.NewUser("admin", NewRole(1));
        var b = site.As(user);
        Assert.False((await b.Get("Admin/index.aspx")).Has("登陆的账号无权限"));
        Assert.True((await b.Get("Admin/admin.aspx")).Has("登陆的账号无权限"));
    }

    [Fact]
    public async Task Access_StaleLoginTime_TimesOut()
    {
        var (user, _) = site.NewUser("admin");
        var b = site.Anonymous();
        // The cookie is built for this user but with a login time long past, so only the time can
        // make the site refuse it.
        b.Cookies.Add(new Uri(site.BaseUrl), site.LoginCookie(user, "2001-01-01 00:00:00"));
        Assert.True((await b.Get("Admin/index.aspx")).Has("授权超时,或已在其他地方登陆,请重新登陆"));
    }

    // ---- master ----

    [Fact]
    public async Task Master_ShowsNameFaceMenuAndLogout()
    {
        var (user, _) = site.NewUser("admin");
        var page = await site.As(user).Get("Admin/index.aspx?PageCode=1");
        Assert.True(page.Has("测试" + user));
        Assert.Contains("Images/Face/default5.png", page.Html);
        // The face image URL is taken from the page and fetched without a login; it must answer
        // 200.
        Assert.Equal(200, (await site.Anonymous().Get(Regex.Match(page.Html, @"nav-user-photo"" src=""([^""]+)""").Groups[1].Value)).Status);
        Assert.Contains("LoginOut.aspx", page.Html);
        Assert.Contains("function ChangeMsgClass", page.Html);
        // The open menu item links with an absolute URL to the test host rather than a relative
        // path.
        Assert.Contains(@"<li class=""active open""><a href=""http://127.0.0.1", page.Html);
        // Each admin page must be linked with its own menu ID; the closing quote in the match
        // keeps, for example, PageCode=1 from matching a longer number such as 15.
        foreach (var (url, id) in new[] { ("Admin/index.aspx", 1), ("Admin/admin.aspx", 501), ("Admin/BS_Role.aspx", 502), ("Admin/config.aspx", 503), ("Admin/BS_Notice.aspx", 504), ("Admin/Setting.aspx", 505), ("Admin/RegInfo.aspx", 506) })
            Assert.Contains($"{url}?PageCode={id}\"", page.Html);
    }

    [Fact]
    public async Task Master_LogoutLinkEndsTheLogin()
    {
        // The first element of the pair NewUser returns is the login name the browser signs in
        // with.
        var b = site.As(site.NewUser("admin").userId);
        var page = await b.Get("LoginOut.aspx");
        // Page.Url is the address finally reached, so the logout ends on Login.aspx, and the
        // cookie left behind no longer opens the admin area.
        Assert.EndsWith("/Login.aspx", page.Url);
        Assert.True((await b.Get("Admin/index.aspx")).Has("请登陆系统"));
    }

    // ---- home ----

    [Fact]
    public async Task Home_ShowsMyAccountAndPendingCounts()
    {
        var (user, id) = site.NewUser("admin");
        var page = await site.As(user).Get("Admin/index.aspx");
        Assert.Matches($@"LabUserID"">{user}<", page.Html);
        Assert.Matches(@"LabAdminType"">管理员<", page.Html);
        Assert.Matches(@"LabCustomerApply"">无<", page.Html);

        // A pending customer transfer (CheckState 'N') whose ChangeUserID is this new user, so
        // exactly one such item belongs to them and the count below can be tested exactly.
        site.Exec("insert into CustomerTrans(CustomerTransID,CustomerTransName,CreateUserID,ChangeUserID,TransType,State,CheckState,CreateDate) values($1,'t',1,$2,'A','Y','N',$3)", NewId(), id, Now);
        // Delay rows are not tied to a user, and other tests may add some, so only the presence of
        // a count is checked for them.
        site.Exec("insert into DelayDay(DelayDayID,DelayDayName,CreateUserID,DelayDays,State,CheckState,CreateDate) values($1,'d',1,3,'Y','N',$2)", NewId(), Now);
        page = await site.As(user).Get("Admin/index.aspx");
        Assert.Contains("<a href='ApplyCustomer.aspx' class='alert-danger'>有未处理 1 笔</a>", page.Html);
        Assert.Matches(@"<a href='BS_ApplyDelay.aspx' class='alert-danger'>有未处理 \d+ 笔</a>", page.Html);
    }

    [Fact]
    public async Task Home_SalerSeesNoDelayCount()
    {
        // A user made without a type is labelled a saler on the home page, and for such a user the
        // delay count label is not rendered at all.
        var page = await site.As(site.NewUser().userId).Get("Admin/index.aspx");
        Assert.Matches(@"LabAdminType"">销售员<", page.Html);
        Assert.DoesNotContain("LabCustomerDelay", page.Html);
    }

    // ---- users ----

    async Task<WebPage> AddUser(Browser b, Dictionary<string, string> fields)
    {
        // Button1 shows the add form; its post is then submitted through BT_Add so the form's own
        // state goes along.
        var form = await b.Post(await b.Get("Admin/admin.aspx"), "Button1");
        return await b.Post(form, "BT_Add", fields);
    }

    [Fact]
    public async Task Users_ListAddEditDelete()
    {
        var b = site.Admin();
        Assert.True((await b.Get("Admin/admin.aspx")).Has("当前共有资料数："));

        string user = SiteFixture.Unique("t");
        var page = await AddUser(b, new() { ["TxtUserID"] = user, ["TxtUserName"] = "新用户", ["TxtPassWord"] = "p1", ["DDLState"] = "Y", ["DDLAdminType"] = "checker" });
        Assert.True(page.Has($"添加用户账号成功[{user}]"));
        var row = site.Rows("select * from BS_Admin where UserID=$1", user).Single();
        Assert.True(SiteFixture.PasswordMatches((string)row["PassWord"], "p1"));
        Assert.Equal("checker", row["AdminType"]);
        // A new account's LoginDate starts at 1900-01-01 until it first logs in.
        Assert.StartsWith("1900-01-01", row["LoginDate"].ToString());

        // edit name, state, type and role
        long role = NewRole(1);
        var (list, tr) = await FindRow(b, await b.Get("Admin/admin.aspx"), user);
        int i = RowIndex(tr);
        var edit = await b.PostBack(list, "GridView1", $"Edit${i}");
        // In edit mode the first input whose name ends in two ctl parts is taken as the name box;
        // the UserName assertion below confirms it was the right one.
        string nameBox = Regex.Match(edit.Html, @"name=""([^""]*GridView1\$ctl\d+\$ctl\d+)""").Groups[1].Value;
        page = await b.PostBack(edit, UpdateTarget(edit), "", new() { [nameBox] = "改名", ["TxtPassWord"] = "p2", ["DDLState"] = "N", ["DDLAdminType_GV"] = "saler", ["DDLRoleName"] = role.ToString() });
        Assert.True(page.Has($"编辑用户账号成功[{user}]"));
        row = site.Rows("select * from BS_Admin where UserID=$1", user).Single();
        Assert.Equal("改名", row["UserName"]);
        Assert.Equal("N", row["State"]);
        Assert.Equal("saler", row["AdminType"]);
        Assert.True(SiteFixture.PasswordMatches((string)row["PassWord"], "p2"));
        // The role link is keyed by the account's numeric ID, not by the login name in UserID.
        Assert.Equal(role, (long)site.Scalar("select RoleID from BS_RoleMapUser where UserID=$1", row["ID"]));

        // delete
        (list, tr) = await FindRow(b, await b.Get("Admin/admin.aspx"), user);
        page = await b.PostBack(list, "GridView1", $"Delete${RowIndex(tr, "Delete")}");
        Assert.True(page.Has($"刪除一个用户账号成功[{user}]"));
        Assert.Equal(0L, site.Scalar("select count(*) from BS_Admin where UserID=$1", user));
        // Deleting the account also removes its role link.
        Assert.Equal(0L, site.Scalar("select count(*) from BS_RoleMapUser where UserID=$1", row["ID"]));
    }

    [Fact]
    public async Task Users_AddChecksNameAndTakenId()
    {
        var b = site.Admin();
        // Each case posts one bad field with the others valid, so the message shows which check
        // fired; 21 characters is one over the 20 allowed.
        Assert.True((await AddUser(b, new() { ["TxtUserID"] = "", ["TxtUserName"] = "x", ["TxtPassWord"] = "p" })).Has("请输入用户账号"));
        Assert.True((await AddUser(b, new() { ["TxtUserID"] = new string('a', 21), ["TxtUserName"] = "x", ["TxtPassWord"] = "p" })).Has("用户账号不得大于20字"));
        Assert.True((await AddUser(b, new() { ["TxtUserID"] = SiteFixture.Unique("t"), ["TxtUserName"] = "", ["TxtPassWord"] = "p" })).Has("请输入姓名"));
        Assert.True((await AddUser(b, new() { ["TxtUserID"] = SiteFixture.Unique("t"), ["TxtUserName"] = new string('名', 21), ["TxtPassWord"] = "p" })).Has("姓名不得大于20字"));
        // The fixture's admin login already exists, so adding it again must be refused.
        Assert.True((await AddUser(b, new() { ["TxtUserID"] = SiteFixture.AdminUserID, ["TxtUserName"] = "x", ["TxtPassWord"] = "p" })).Has($"用户账号[{SiteFixture.AdminUserID}]已存在，不允許添加"));
    }

    [Fact]
    public async Task Users_CannotDeleteOneself()
    {
        // The user looks up their own row in the list and tries to delete it.
        var (user, _) = site.NewUser("admin");
        var b = site.As(user);
        var (list, tr) = await FindRow(b, await b.Get("Admin/admin.aspx"), user);
        var page = await b.PostBack(list, "GridView1", $"Delete${RowIndex(tr, "Delete")}");
        Assert.True(page.Has("用户无法删除自身账号"));
        Assert.Equal(1L, site.Scalar("select count(*) from BS_Admin where UserID=$1", user));
    }

    // ---- settings ----

    async Task<WebPage> EditConfig(Browser b, string code, string value)
    {
        var (list, tr) = await FindRow(b, await b.Get("Admin/config.aspx"), code);
        int i = RowIndex(tr);
        var edit = await b.PostBack(list, "GridView1", $"Edit${i}");
        // Only the value box is posted; the row being edited is chosen by the Edit postback before
        // it.
        return await b.PostBack(edit, UpdateTarget(edit), "", new() { ["TxtConfigValueEdit"] = value });
    }

    [Fact]
    public async Task Settings_EditC011C012C013()
    {
        var b = site.Admin();
        // Exactly three settings exist, C011, C012 and C013.
        Assert.True((await b.Get("Admin/config.aspx")).Has("当前共有设定项目：3"));
        // All values are kept so the finally block puts them back, even when an assertion fails,
        // and the other tests see the usual settings.
        var old = site.Rows("select ConfigCode,ConfigValue from BS_Config").ToDictionary(r => (string)r["ConfigCode"], r => (string)r["ConfigValue"]);
        try
        {
            Assert.True((await EditConfig(b, "C011", "20")).Has("编辑设置成功[每页显示数量]"));
            Assert.Equal("20", site.Scalar("select ConfigValue from BS_Config where ConfigCode='C011'"));
            Assert.True((await EditConfig(b, "C013", "30")).Has("编辑设置成功["));
            Assert.Equal("30", site.Scalar("select ConfigValue from BS_Config where ConfigCode='C013'"));
            string name = SiteFixture.Unique("测试CRM");
            Assert.True((await EditConfig(b, "C012", name)).Has("编辑设置成功[网站名称]"));
            // C012 is the site name: it shows on the public login page and in the admin master
            // right after the edit.
            Assert.True((await site.Anonymous().Get("Login.aspx")).Has(name));
            Assert.True((await b.Get("Admin/index.aspx")).Has(name));
        }
        finally
        {
            foreach (var (code, value) in old) site.Exec("update BS_Config set ConfigValue=$1 where ConfigCode=$2", value, code);
        }
    }

    [Fact]
    public async Task Settings_ValuesOutOfRangeAreRefused()
    {
        var b = site.Admin();
        var old = site.Scalar("select ConfigValue from BS_Config where ConfigCode='C011'");
        // C011 accepts 5 to 50, so 4 is one below the range; C013 accepts 1 to 1000, so 0 is
        // refused; C012 must be present and at most 20 characters.
        Assert.True((await EditConfig(b, "C011", "4")).Has("[每页显示数量]的设定值必须在5~50之间"));
        Assert.True((await EditConfig(b, "C011", "abc")).Has("[每页显示数量]必须为数字"));
        Assert.True((await EditConfig(b, "C013", "0")).Has("的设定值必须在1~1000之间"));
        Assert.True((await EditConfig(b, "C012", "")).Has("请输入项目设定值"));
        Assert.True((await EditConfig(b, "C012", new string('名', 21))).Has("[网站名称]的设定值不得大于20字"));
        // After every refusal C011 still holds its value from before the test.
        Assert.Equal(old, site.Scalar("select ConfigValue from BS_Config where ConfigCode='C011'"));
    }

    // ---- my profile ----

    [Fact]
    public async Task Profile_ChangeNameAndFaceImage()
    {
        var (user, _) = site.NewUser("admin");
        var b = site.As(user);
        var page = await b.Get("Admin/Setting.aspx");
        Assert.Contains($"value=\"{user}\"", page.Html);
        // Name and password change in one post; the stored password is checked with the fixture's
        // matcher rather than compared as text.
        page = await b.Post(page, "BT_Add", new() { ["TxtUserName"] = "张三丰", ["TxtPassWord"] = "n3w" });
        Assert.True(page.Has("设置个人资料成功"));
        Assert.Equal("张三丰", site.Scalar("select UserName from BS_Admin where UserID=$1", user));
        Assert.True(SiteFixture.PasswordMatches((string)site.Scalar("select PassWord from BS_Admin where UserID=$1", user), "n3w"));

        // No form fields, only a file part: field name, file name and bytes.
        page = await b.Post(page, "BT_Add", null, ("FacePhoto_Edit", "face.png", Png));
        Assert.True(page.Has("设置个人资料成功"));
        var face = (string)site.Scalar("select FaceImage from BS_Admin where UserID=$1", user);
        // The upload is stored under a generated name thumb_<digits>.png in the admin face folder
        // of the site's data directory, and the master then shows that file.
        Assert.Matches(@"^thumb_\d+\.png$", face);
        Assert.True(File.Exists(Path.Combine(site.DataDir, "site/Images/Face/admin", face)));
        page = await b.Get("Admin/index.aspx");
        Assert.Contains("Images/Face/admin/" + face, page.Html);
        Assert.True(page.Has("张三丰"));
    }

    [Fact]
    public async Task Profile_ChecksNameAndImageType()
    {
        var (user, _) = site.NewUser("admin");
        var b = site.As(user);
        var page = await b.Get("Admin/Setting.aspx");
        Assert.True((await b.Post(page, "BT_Add", new() { ["TxtUserName"] = "" })).Has("请输入姓名"));
        // A text file under FacePhoto_Edit is refused as a wrong image type, and the account keeps
        // no face image.
        Assert.True((await b.Post(page, "BT_Add", null, ("FacePhoto_Edit", "face.txt", Encoding.UTF8.GetBytes("no image")))).Has("图片格式不正确"));
        Assert.Null(site.Scalar("select FaceImage from BS_Admin where UserID=$1", user));
    }

    [Fact]
    public async Task Profile_SetQuestionAndAnswer()
    {
        var (user, _) = site.NewUser("admin");
        var b = site.As(user);
        var page = await b.Get("Admin/Setting.aspx");
        // An empty question is refused even with an answer given.
        Assert.True((await b.Post(page, "BT_SetAnswer", new() { ["DDLQuestion"] = "", ["TxtAnswer"] = "红色" })).Has("请选择问题"));
        // The first answer needs no old answer; it is stored as the MD5 hex of the plain answer.
        page = await b.Post(page, "BT_SetAnswer", new() { ["DDLQuestion"] = "您最喜欢的颜色是？", ["TxtAnswer"] = "红色" });
        Assert.True(page.Has("设置重设密码答案成功"));
        var row = site.Rows("select Question,Answer from BS_Admin where UserID=$1", user).Single();
        Assert.Equal("您最喜欢的颜色是？", row["Question"]);
        Assert.Equal(Md5("红色"), row["Answer"]);

        // Once an answer exists, changing it needs the old one: none given, a wrong one, then the
        // right one, after which the new answer's hash replaces the old.
        Assert.True((await b.Post(page, "BT_SetAnswer", new() { ["DDLQuestion"] = "您的出生地是？", ["TxtAnswer"] = "北京" })).Has("请输入旧答案"));
        Assert.True((await b.Post(page, "BT_SetAnswer", new() { ["DDLQuestion"] = "您的出生地是？", ["TxtAnswerOld"] = "蓝色", ["TxtAnswer"] = "北京" })).Has("输入旧答案错误"));
        page = await b.Post(page, "BT_SetAnswer", new() { ["DDLQuestion"] = "您的出生地是？", ["TxtAnswerOld"] = "红色", ["TxtAnswer"] = "北京" });
        Assert.True(page.Has("设置重设密码答案成功"));
        Assert.Equal(Md5("北京"), site.Scalar("select Answer from BS_Admin where UserID=$1", user));
    }

    // ---- licence info ----

    // ServerFunction.GetMAC through the WMI stand-in: the MACs of the interfaces that are up with an IPv4 address.
    static string ThisMachineMac() => string.Concat(NetworkInterface.GetAllNetworkInterfaces()
        .Where(ni => ni.NetworkInterfaceType != NetworkInterfaceType.Loopback && ni.OperationalStatus == OperationalStatus.Up
            && ni.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork))
        .Select(ni => string.Join(":", ni.GetPhysicalAddress().GetAddressBytes().Select(x => x.ToString("X2")))));

    [Fact]
    public async Task RegInfo_ShowsThisMachinesRowAndVersion()
    {
        var page = await site.Admin().Get("Admin/RegInfo.aspx");
        Assert.True(page.Has(" - Version:1.0.3.5P"));

        string mac = ThisMachineMac(), cust = SiteFixture.Unique("客户");
        // The row is keyed by this machine's MAC string, so the licence page finds it and shows
        // its customer, HID code, end time and MAC.
        site.Exec("insert into BS_Register(MAC,MACCode,HIDCode,EndTime,AddTime,IPName,CustName,DomainName,Contacts,QQ,TelePhone,Email) values($1,'not-a-key','HID-TEST-1','2030-01-02 03:04:05',$2,'host',$3,'crm.example','李四','123','010-1','a@example.com')",
            mac, Now, cust);
        try
        {
            page = await site.Admin().Get("Admin/RegInfo.aspx");
            Assert.True(page.Has(cust));
            Assert.True(page.Has("HID-TEST-1"));
            Assert.True(page.Has("2030-01-02 03:04:05"));
            Assert.True(page.Has(mac));
        }
        finally
        {
            // Removed by its unique customer name so later runs start without it.
            site.Exec("delete from BS_Register where CustName=$1", cust);
        }
    }

    // ---- roles ----

    async Task<WebPage> AddRole(Browser b, string name)
    {
        // BtMenuAdd shows the add form, which BT_Add then submits with state Y.
        var form = await b.Post(await b.Get("Admin/BS_Role.aspx"), "BtMenuAdd");
        return await b.Post(form, "BT_Add", new() { ["TxtRoleName_Add"] = name, ["DDLState_Add"] = "Y", ["TxtComment_Add"] = "x" });
    }

    [Fact]
    public async Task Roles_AddEditRightsAndAUserSeesExactlyThosePages()
    {
        var b = site.Admin();
        Assert.True((await b.Get("Admin/BS_Role.aspx")).Has("当前共有资料数："));
        string name = SiteFixture.Unique("销售组");
        Assert.True((await AddRole(b, name)).Has($"添加权限组成功[{name}]"));
        long role = (long)site.Scalar("select ID from BS_Role where RoleName=$1", name);
        // A role added through the page gets RoleType admin.
        Assert.Equal("admin", site.Scalar("select RoleType from BS_Role where ID=$1", role));

        // inline edit of the comment
        var (list, tr) = await FindRow(b, await b.Get("Admin/BS_Role.aspx"), name);
        int i = RowIndex(tr);
        var edit = await b.PostBack(list, "GridView1", $"Edit${i}");
        var page = await b.PostBack(edit, UpdateTarget(edit), "", new() { ["TxtComment"] = "改过的备注" });
        Assert.True(page.Has($"编辑权限组成功[{name}]"));
        Assert.Equal("改过的备注", site.Scalar("select Comment from BS_Role where ID=$1", role));

        // menu rights: home, the system group and notices
        (list, tr) = await FindRow(b, await b.Get("Admin/BS_Role.aspx"), name);
        // Ticking the role's row and pressing BtMenuEdit opens its rights form, which carries the
        // role's ID.
        var rights = await b.Post(list, "BtMenuEdit", new() { [CheckBoxName(tr)] = "on" });
        Assert.Contains($"value=\"{role}\"", rights.Html);
        var ticks = new Dictionary<string, string>();
        foreach (var menu in new[] { "首页", "系统管理", "公告管理" })
        {
            // Single fails if a menu text is found in none or in more than one GridView2 row.
            var menuRow = Regex.Matches(rights.Html, @"<tr\b.*?</tr>", RegexOptions.Singleline).Select(m => m.Value).Single(r => r.Contains("GridView2") && r.Contains(menu));
            ticks[CheckBoxName(menuRow)] = "on";
        }
        page = await b.Post(rights, "BT_Edit", ticks);
        Assert.True(page.Has($"编辑权限组成功[{name}]"));
        // The three ticks become menu IDs 1, 5 and 504; ticking the system group (5) does not add
        // the pages under it.
        Assert.Equal(new long[] { 1, 5, 504 }, site.Rows("select MenuID from BS_RoleMapMenu where RoleID=$1 order by MenuID", role).Select(r => (long)r["MenuID"]));

        var (user, _) = site.NewUser("admin", role);
        var ub = site.As(user);
        var home = await ub.Get("Admin/index.aspx");
        Assert.Contains("Admin/index.aspx?PageCode=1\"", home.Html);
        Assert.Contains("Admin/BS_Notice.aspx?PageCode=504\"", home.Html);
        // Only two page links appear, home and notices, so the group grants none of the system
        // pages, which the two refusals below also show.
        Assert.Equal(2, Regex.Matches(home.Html, @"\?PageCode=").Count);
        Assert.True((await ub.Get("Admin/BS_Notice.aspx")).Has("当前"));
        Assert.True((await ub.Get("Admin/admin.aspx")).Has("登陆的账号无权限"));
        Assert.True((await ub.Get("Admin/BS_Role.aspx")).Has("登陆的账号无权限"));

        // a role in use is not deleted
        (list, tr) = await FindRow(b, await b.Get("Admin/BS_Role.aspx"), name);
        page = await b.Post(list, "BtMenuDel", new() { [CheckBoxName(tr)] = "on" });
        // The role is mapped to a user, so deleting it is refused and the row stays.
        Assert.True(page.Has($"删除权限组失败[管理员-{name}],已应用到用户"));
        Assert.Equal(1L, site.Scalar("select count(*) from BS_Role where ID=$1", role));
    }

    [Fact]
    public async Task Roles_RightsSavedAtTheSameTime_EveryMappingGetsItsOwnID()
    {
        // one browser (and so one ASP.NET session, which runs its requests one at a time) a role
        var forms = new List<(Browser b, long role, WebPage form)>();
        for (int n = 0; n < 4; n++)
        {
            var b = site.Admin();
            string name = SiteFixture.Unique("并发组");
            await AddRole(b, name);
            var (list, tr) = await FindRow(b, await b.Get("Admin/BS_Role.aspx"), name);
            forms.Add((b, (long)site.Scalar("select ID from BS_Role where RoleName=$1", name), await b.Post(list, "BtMenuEdit", new() { [CheckBoxName(tr)] = "on" })));
        }
        // The first form's GridView2 checkbox names are used for all four posts, since every
        // rights form lists the same menus; more than 20 ticks means each save inserts many rows
        // at once.
        var ticks = Regex.Matches(forms[0].form.Html, @"name=""([^""]*GridView2[^""]*CheckSelect)""").ToDictionary(m => WebUtility.HtmlDecode(m.Groups[1].Value), _ => "on");
        Assert.True(ticks.Count > 20);
        // Each post gets its own copy of the ticks; all four saves run at the same time from
        // separate browsers.
        var saved = await Task.WhenAll(forms.Select(f => f.b.Post(f.form, "BT_Edit", new(ticks))));
        Assert.All(saved, p => Assert.True(p.Has("编辑权限组成功")));
        foreach (var (_, role, _) in forms)
            Assert.Equal((long)ticks.Count, site.Scalar("select count(*) from BS_RoleMapMenu where RoleID=$1", role));
    }

    [Fact]
    public async Task Roles_DeleteUnused()
    {
        var b = site.Admin();
        string name = SiteFixture.Unique("临时组");
        Assert.True((await AddRole(b, name)).Has($"添加权限组成功[{name}]"));
        long role = (long)site.Scalar("select ID from BS_Role where RoleName=$1", name);
        // A menu mapping is added first so the delete has to remove it together with the role.
        site.Exec("insert into BS_RoleMapMenu(ID,RoleID,MenuID) values($1,$2,1)", NewId(), role);
        var (list, tr) = await FindRow(b, await b.Get("Admin/BS_Role.aspx"), name);
        var page = await b.Post(list, "BtMenuDel", new() { [CheckBoxName(tr)] = "on" });
        Assert.True(page.Has("删除[1]笔数据成功"));
        Assert.Equal(0L, site.Scalar("select count(*) from BS_Role where ID=$1", role));
        Assert.Equal(0L, site.Scalar("select count(*) from BS_RoleMapMenu where RoleID=$1", role));
    }

    [Fact]
    public async Task Roles_DuplicateNamesAndNoTickAreRefused()
    {
        var b = site.Admin();
        string name = SiteFixture.Unique("重复组");
        Assert.True((await AddRole(b, name)).Has($"添加权限组成功[{name}]"));
        // A second role with the same name is refused at add time.
        Assert.True((await AddRole(b, name)).Has($"权限组[{name}]已存在，不允許添加"));

        var (list, tr) = await FindRow(b, await b.Get("Admin/BS_Role.aspx"), name);
        int i = RowIndex(tr);
        var edit = await b.PostBack(list, "GridView1", $"Edit${i}");
        // Renaming to an existing role name is refused both inline and in the rights form, and the
        // role keeps its name.
        Assert.True((await b.PostBack(edit, UpdateTarget(edit), "", new() { ["TxtRoleName"] = "系统管理员" })).Has("权限组[系统管理员]重复，编辑失败"));
        var rights = await b.Post(list, "BtMenuEdit", new() { [CheckBoxName(tr)] = "on" });
        Assert.True((await b.Post(rights, "BT_Edit", new() { ["TxtRoleName_Edit"] = "系统管理员" })).Has("权限组[系统管理员]重复，编辑失败"));
        Assert.Equal(name, site.Scalar("select RoleName from BS_Role where RoleName=$1", name));

        var page = await b.Get("Admin/BS_Role.aspx");
        // With no row ticked, edit and delete each ask for a selection.
        Assert.True((await b.Post(page, "BtMenuEdit")).Has("请勾选需要修改的数据"));
        Assert.True((await b.Post(page, "BtMenuDel")).Has("请勾选需要删除的数据"));
    }

    // ---- notices ----

    async Task<WebPage> AddNotice(Browser b, string title, string content, string showType = "all")
    {
        // The form is opened with BtMenuAdd; the content is posted as raw HTML in TxtEditor.
        var form = await b.Post(await b.Get("Admin/BS_Notice.aspx"), "BtMenuAdd");
        return await b.Post(form, "BT_Add", new() { ["TxtNoTitle"] = title, ["DDLState"] = "Y", ["DDLShowType"] = showType, ["TxtEditor"] = content });
    }

    [Fact]
    public async Task Notices_AddEditViewDelete()
    {
        var b = site.Admin();
        string title = SiteFixture.Unique("维护通知");
        var page = await AddNotice(b, title, "<p>今晚<b>22点</b>维护</p>");
        Assert.True(page.Has($"添加公告成功[{title}]"));
        var row = site.Rows("select * from BS_Notice where NoTitle=$1", title).Single();
        // A new notice starts with no hits, is owned by the admin's login, and keeps its HTML
        // unchanged.
        Assert.Equal(0L, row["Hits"]);
        Assert.Equal("admin", row["UserID"]);
        Assert.Equal("all", row["ShowType"]);
        Assert.Equal("<p>今晚<b>22点</b>维护</p>", row["NoContent"]);
        long id = (long)row["ID"];

        // inline edit of the title
        var (list, tr) = await FindRow(b, await b.Get("Admin/BS_Notice.aspx"), title);
        // Each list row links to the public view by the notice's ID.
        Assert.Contains($"Public/ViewNotice.aspx?ID={id}", tr);
        int i = RowIndex(tr);
        var edit = await b.PostBack(list, "GridView1", $"Edit${i}");
        string title2 = title + "改";
        page = await b.PostBack(edit, UpdateTarget(edit), "", new() { ["TxtNoTitle"] = title2 });
        Assert.True(page.Has($"编辑公告成功[{title2}]"));

        // full edit of the ticked notice
        (list, tr) = await FindRow(b, await b.Get("Admin/BS_Notice.aspx"), title2);
        var form = await b.Post(list, "BtMenuEdit", new() { [CheckBoxName(tr)] = "on" });
        Assert.True(form.Has("<p>今晚<b>22点</b>维护</p>"));
        // The full form changes the audience and content; the title posted earlier stays.
        page = await b.Post(form, "BT_Edit", new() { ["DDLShowType_Edit"] = "teacher", ["TxtEditorEdit"] = "<h2>新内容</h2>" });
        Assert.True(page.Has($"编辑公告成功[{title2}]"));
        row = site.Rows("select * from BS_Notice where ID=$1", id).Single();
        Assert.Equal("teacher", row["ShowType"]);
        Assert.Equal("<h2>新内容</h2>", row["NoContent"]);

        // the public view shows it and counts the hit
        var view = await site.Anonymous().Get($"Public/ViewNotice.aspx?ID={id}");
        Assert.True(view.Has(title2));
        Assert.Contains("<h2>新内容</h2>", view.Html);
        // Each anonymous view adds exactly one hit: 1 after the first, 2 after the second.
        Assert.Equal(1L, site.Scalar("select Hits from BS_Notice where ID=$1", id));
        await site.Anonymous().Get($"Public/ViewNotice.aspx?ID={id}");
        Assert.Equal(2L, site.Scalar("select Hits from BS_Notice where ID=$1", id));

        // delete the row
        (list, tr) = await FindRow(b, await b.Get("Admin/BS_Notice.aspx"), title2);
        page = await b.PostBack(list, "GridView1", $"Delete${RowIndex(tr, "Delete")}");
        Assert.True(page.Has($"刪除一个公告成功[{title2}]"));
        Assert.Equal(0L, site.Scalar("select count(*) from BS_Notice where ID=$1", id));
        // Once deleted, the public view of that ID reports that the data does not exist.
        Assert.True((await site.Anonymous().Get($"Public/ViewNotice.aspx?ID={id}")).Has("请求的数据不存在"));
    }

    [Fact]
    public async Task Notices_DeleteTicked()
    {
        var b = site.Admin();
        string t1 = SiteFixture.Unique("公告"), t2 = SiteFixture.Unique("公告");
        Assert.True((await AddNotice(b, t1, "a")).Has($"添加公告成功[{t1}]"));
        Assert.True((await AddNotice(b, t2, "b")).Has($"添加公告成功[{t2}]"));
        var (list, r1) = await FindRow(b, await b.Get("Admin/BS_Notice.aspx"), t1);
        // The search for the second notice starts from the page where the first was found, and the
        // delete below posts that page, so both rows must be listed on it.
        var (_, r2) = await FindRow(b, list, t2);
        var page = await b.Post(list, "BtMenuDel", new() { [CheckBoxName(r1)] = "on", [CheckBoxName(r2)] = "on" });
        Assert.True(page.Has("删除[2]笔数据成功"));
        Assert.Equal(0L, site.Scalar("select count(*) from BS_Notice where NoTitle in ($1,$2)", t1, t2));
    }

    [Fact]
    public async Task Notices_EmptyAndDuplicateTitlesAreRefused()
    {
        var b = site.Admin();
        Assert.True((await AddNotice(b, "", "x")).Has("请输入标题"));
        string title = SiteFixture.Unique("重复公告");
        Assert.True((await AddNotice(b, title, "x")).Has($"添加公告成功[{title}]"));
        Assert.True((await AddNotice(b, title, "y")).Has($"标题[{title}]已存在，不允許添加"));
        // The refused duplicate leaves only one notice with the title.
        Assert.Equal(1L, site.Scalar("select count(*) from BS_Notice where NoTitle=$1", title));
        Assert.True((await b.Post(await b.Get("Admin/BS_Notice.aspx"), "BtMenuEdit")).Has("请勾选需要修改的数据"));
    }

    [Fact]
    public async Task ViewNotice_WithoutIdSaysInvalid()
    {
        // With no ID in the query the public view reports an invalid parameter.
        Assert.True((await site.Anonymous().Get("Public/ViewNotice.aspx")).Has("无效的参数"));
    }

    // ---- AdminLogin_Public ----

    [Fact]
    public async Task AdminLoginPublic_SendsToLogin()
    {
        var page = await site.Anonymous().Get("Public/AdminLogin_Public.aspx");
        // The page sends the browser on to the login page.
        Assert.EndsWith("/Login.aspx", page.Url);
    }
}
