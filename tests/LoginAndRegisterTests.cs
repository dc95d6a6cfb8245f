// Root pages (Default, Login, LoginOut) and the registration folder (Register, RPReply, RPComplete).
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Elrorex.Tests;

/// <summary>
/// Joining the "site" collection gives this class the one SiteFixture shared with every other class
/// in that collection, so all of them use the same running site and database and do not run in
/// parallel with each other.
/// </summary>
[Collection("site")]
public class LoginAndRegisterTests
{
    readonly SiteFixture site;
    public LoginAndRegisterTests(SiteFixture site) => this.site = site;

    /// <summary>
    /// Produces lowercase hex of the MD5 of the UTF-8 bytes, which is 32 characters;
    /// Register_CreatesAdminAccount expects the Answer column to hold the security answer in
    /// exactly this form rather than as typed.
    /// </summary>
    static string Md5(string s) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();

    /// <summary>
    /// Builds "u" plus the first 12 hex digits of a new GUID, 13 characters in all, so each
    /// registration in the shared database gets an ID that the taken-name check has not seen.
    /// </summary>
    static string NewUserID() => "u" + Guid.NewGuid().ToString("N")[..12];

    // Fills and submits the registration form as a browser would.
    async Task<WebPage> Register(string userId, string password, string question, string answer)
    {
        // A fresh anonymous browser is used so that no login cookie rides along, and so that the
        // POST carries the hidden fields of the page it just fetched.
        var browser = site.Anonymous();
        var page = await browser.Get("regsiter/Register.aspx");
        // Passing "btnSubmit" sends that button's name and value so the server runs its click
        // handler; the customer name and email are built from userId so that each registration
        // differs.
        return await browser.Post(page, "btnSubmit", new()
        {
            ["TxtCustName"] = "装饰公司" + userId, ["TxtContacts"] = "李四", ["TxtQQ"] = "20002", ["TxtTelePhone"] = "13900000000",
            ["TxtEmail"] = userId + "@example.com", ["txtt_user"] = userId, ["txtt_pass"] = password, ["txtt_pass2"] = password,
            ["txtNewQuestion"] = question, ["txtNewAnswer"] = answer,
        });
    }

    /// <summary>
    /// Counts only a login cookie with a non-empty value, so this returns null both when the cookie
    /// is absent and when the site has emptied it.
    /// </summary>
    Cookie LoginCookie(Browser browser) =>
        browser.Cookies.GetCookies(new Uri(site.BaseUrl)).FirstOrDefault(c => c.Name == "talnorex_B04_Ad" && c.Value != "");

    [Fact]
    public async Task Root_SendsToLoginForm()
    {
        // The empty path requests the base URL, and redirects are followed, so page.Url is the
        // address the site finally lands on.
        var page = await site.Anonymous().Get("");
        Assert.EndsWith("/Login.aspx", page.Url);
        foreach (var field in new[] { "TxtUserID", "TxtPassWord", "CookieDays", "BT_Login" }) Assert.Contains($"name=\"{field}\"", page.Html);
    }

    [Fact]
    public async Task LoginPage_ShowsSiteNameFromConfig()
    {
        Assert.True((await site.Anonymous().Get("Login.aspx")).Has("<h1>家装客户管理系统</h1>"));
    }

    [Fact]
    public async Task Login_LicenceRefused_SendsToRegisterWithAlert()
    {
        var browser = site.Anonymous();
        var login = await browser.Get("Login.aspx");
        // The seeded admin's correct credentials are posted, yet the site answers with the licence
        // alert instead of logging in.
        var page = await browser.Post(login, "BT_Login", new() { ["TxtUserID"] = SiteFixture.AdminUserID, ["TxtPassWord"] = SiteFixture.AdminPassword });
        Assert.Contains("本软件未授权", page.Alerts);
        // The redirect to the register page is done by script in the returned page, not by an HTTP
        // redirect, so the check is on Html and not on Url.
        Assert.Contains("location.href=\"regsiter/Register.aspx\"", page.Html);
        Assert.Null(LoginCookie(browser));
        Assert.True((await browser.Get("regsiter/Register.aspx")).Has("btnSubmit"));
    }

    [Fact]
    public async Task LoginOut_ClearsCookieAndSendsToLogin()
    {
        // Admin() plants a signed login cookie directly, so the cookie is present before any
        // request is made.
        var browser = site.Admin();
        Assert.NotNull(LoginCookie(browser));
        var page = await browser.Get("LoginOut.aspx");
        Assert.EndsWith("/Login.aspx", page.Url);
        Assert.Null(LoginCookie(browser));
    }

    [Fact]
    public async Task Register_CreatesAdminAccount()
    {
        string userId = NewUserID();
        var page = await Register(userId, "Abc123", "宠物名", "旺财");
        // A successful registration leaves the browser on the register page without any alert.
        Assert.EndsWith("/regsiter/Register.aspx", page.Url);
        Assert.Empty(page.Alerts);
        // Assert.Single fails on zero or several rows; the $1 parameter is bound to userId by
        // SiteFixture.Command.
        var admin = Assert.Single(site.Rows("select ID,UserName,Password,State,AdminType,Question,Answer from BS_Admin where UserID=$1", userId));
        // The tuple compares five columns in one assertion: the user name and type are fixed no
        // matter what the form holds, and the answer is kept as its MD5.
        Assert.Equal(("系统管理员", "Y", "admin", "宠物名", Md5("旺财")),
            ((string)admin["UserName"], (string)admin["State"], (string)admin["AdminType"], (string)admin["Question"], (string)admin["Answer"]));
        // The password is salted, so it can only be checked by rehashing it, not by string
        // equality.
        Assert.True(SiteFixture.PasswordMatches((string)admin["Password"], "Abc123"));
        // BS_RoleMapUser.UserID holds the admin's numeric ID rather than the login name, so the
        // row's ID is passed as text.
        var role = Assert.Single(site.Rows("select RoleID,RoleType from BS_RoleMapUser where UserID=$1", admin["ID"].ToString()));
        Assert.Equal("2015122400000008", role["RoleID"].ToString());
        Assert.Equal("admin", role["RoleType"]);
    }

    [Fact]
    public async Task Register_TakenUserName_SaysSoAndCreatesNothing()
    {
        // Both counts are taken before the attempt; count(*) comes back from SQLite as a long.
        long admins = (long)site.Scalar("select count(*) from BS_Admin"), maps = (long)site.Scalar("select count(*) from BS_RoleMapUser");
        var page = await Register(SiteFixture.AdminUserID, "Other999", "别的问题", "别的答案");
        Assert.Contains("用户名已存在！", page.Alerts);
        Assert.Equal(admins, site.Scalar("select count(*) from BS_Admin"));
        Assert.Equal(maps, site.Scalar("select count(*) from BS_RoleMapUser"));
        // The existing admin's password must still match its original value, so the refused
        // registration did not overwrite it.
        Assert.True(SiteFixture.PasswordMatches((string)site.Scalar("select Password from BS_Admin where UserID=$1", SiteFixture.AdminUserID), SiteFixture.AdminPassword));
    }

    [Fact]
    public async Task ResetPassword_ShowsQuestion()
    {
        // The reset flow is opened by user ID in the query string and shows that user's stored
        // question.
        var page = await site.Anonymous().Get("regsiter/RPReply.aspx?UserID=" + SiteFixture.AdminUserID);
        Assert.True(page.Has(SiteFixture.AdminQuestion));
        Assert.Contains("name=\"txtOldAnswer\"", page.Html);
    }

    [Fact]
    public async Task ResetPassword_RightAnswer_OpensNewPasswordPanel()
    {
        var browser = site.Anonymous();
        var question = await browser.Get("regsiter/RPReply.aspx?UserID=" + SiteFixture.AdminUserID);
        // The right answer is posted to the same page, which then swaps the answer box for the
        // new-password fields.
        var page = await browser.Post(question, "btnSubmit", new() { ["txtOldAnswer"] = SiteFixture.AdminAnswer });
        Assert.Empty(page.Alerts);
        Assert.Contains("name=\"txtt_pass\"", page.Html);
        Assert.DoesNotContain("name=\"txtOldAnswer\"", page.Html);
    }

    [Fact]
    public async Task ResetPassword_WrongAnswer_Refused()
    {
        var browser = site.Anonymous();
        var question = await browser.Get("regsiter/RPReply.aspx?UserID=" + SiteFixture.AdminUserID);
        var page = await browser.Post(question, "btnSubmit", new() { ["txtOldAnswer"] = "北京" });
        Assert.Contains("密码提问失败！", page.Alerts);
        Assert.Contains("name=\"txtOldAnswer\"", page.Html);
        Assert.DoesNotContain("name=\"txtt_pass\"", page.Html);
    }

    [Fact]
    public async Task ResetPassword_NewPasswordStored()
    {
        // A new user is registered so that changing its password leaves the shared admin's
        // credentials intact for the other tests.
        string userId = NewUserID();
        await Register(userId, "Abc123", "宠物名", "旺财");
        var browser = site.Anonymous();
        var question = await browser.Get("regsiter/RPReply.aspx?UserID=" + userId);
        var panel = await browser.Post(question, "btnSubmit", new() { ["txtOldAnswer"] = "旺财" });
        // Each step posts from the page the previous step returned, so that page's hidden form
        // state carries the flow forward.
        var page = await browser.Post(panel, "btnUpdate", new() { ["txtt_pass"] = "New456", ["txtt_pass2"] = "New456" });
        Assert.EndsWith("/regsiter/RPComplete.aspx", page.Url);
        Assert.True(page.Has("重设密码成功"));
        Assert.True(SiteFixture.PasswordMatches((string)site.Scalar("select Password from BS_Admin where UserID=$1", userId), "New456"));
    }
}
