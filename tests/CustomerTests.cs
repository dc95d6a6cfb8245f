// Customers: mine, follow-ups, all, sealed, and the customer and complaint viewers (issue 7).
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Elrorex.Tests;

/// <summary>
/// Drives the site's customer pages end to end and checks both the returned HTML and the database
/// rows through the shared SiteFixture. Each test uses a Browser that makes WebForms round trips:
/// Get loads a page, Post sends a named button with field values, and PostBack pages a grid. Most
/// tests start from AddCustomer, which seeds the lookup rows and creates a customer through the add
/// form, then find it again by its random phone using Search and InRow. Tests age or stop customers
/// by writing straight to the Customer table, for example with Ago timestamps, before reloading a
/// page, because the pages derive overdue, delayed and stopped states from those columns. Every
/// class in the "site" collection shares one fixture, so rows from other tests remain in the
/// database; a fresh user or a unique phone keeps the results of each test apart.
/// </summary>
[Collection("site")]
public class CustomerTests
{
    readonly SiteFixture site;
    /// <summary>
    /// xUnit passes in the collection's single SiteFixture instance, which holds the database and
    /// the logged-in browsers.
    /// </summary>
    public CustomerTests(SiteFixture site) => this.site = site;

    // The Excel exports declare charset GB2312 (over UTF-8 bytes, as the code sets them): let the client read them.
    static CustomerTests() => System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

    /// <summary>
    /// One shared generator for phone numbers and complaint ids.
    /// </summary>
    static readonly Random random = new();
    /// <summary>
    /// Builds an 11-digit phone: "137" plus a number from 10000000 to 99999998 (the upper bound is
    /// exclusive), for example 13712345678. AddCustomer and the searches depend on this phone to
    /// find the new customer again.
    /// </summary>
    static string NewPhone() => "137" + random.Next(10_000_000, 99_999_999);
    /// <summary>
    /// Gives a local timestamp the given number of days in the past, in the text form stored in
    /// date columns. Ago(11) is eleven days before now, and Ago(0.5) is twelve hours before now.
    /// </summary>
    static string Ago(double days) => DateTime.Now.AddDays(-days).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    const long AdminRole = 2015122400000008;

    // Lookup rows (test data): two normal types, one sealed type, and one row of every other list.
    const long FromID = 807000001, TypeA = 807000002, TypeB = 807000003, SafeType = 807000004, ProductID = 807000005,
        ProgressA = 807000006, ProgressB = 807000007, StageA = 807000008, StageB = 807000009,
        FollowTypeID = 807000010, ModelID = 807000011, PropertyID = 807000012, MarkID = 807000013;

    /// <summary>
    /// Seeds one row in each lookup table that the add form reads. "insert or ignore" keeps
    /// repeated calls harmless, so every AddCustomer can call this. SafeType is the only type with
    /// TypeAttribute 'safe', the type that customers are sealed into. ProgressB has FlowOrderID 2
    /// and EndStage 'Y'.
    /// </summary>
    void Lookups()
    {
        site.Exec("insert or ignore into CustomerFrom(CustFromID,FromName,State) values($1,'客户测试来源','Y')", FromID);
        site.Exec("insert or ignore into CustomerType(CustomerTypeID,TypeName,TypeAttribute,State) values($1,'客户测试类型A','normal','Y')", TypeA);
        site.Exec("insert or ignore into CustomerType(CustomerTypeID,TypeName,TypeAttribute,State) values($1,'客户测试类型B','normal','Y')", TypeB);
        site.Exec("insert or ignore into CustomerType(CustomerTypeID,TypeName,TypeAttribute,State) values($1,'客户测试封存','safe','Y')", SafeType);
        site.Exec("insert or ignore into CustomerProduct(CustomerProductID,ProductName,State) values($1,'客户测试产品','Y')", ProductID);
        site.Exec("insert or ignore into DecorateProgress(DecorateProgressID,DecorateProgressName,FlowOrderID,EndStage,State) values($1,'客户测试进度A',1,'N','Y')", ProgressA);
        site.Exec("insert or ignore into DecorateProgress(DecorateProgressID,DecorateProgressName,FlowOrderID,EndStage,State) values($1,'客户测试进度B',2,'Y','Y')", ProgressB);
        site.Exec("insert or ignore into FollowStage(FollowStageID,FollowStageName,FlowOrderID,State) values($1,'客户测试阶段A',1,'Y')", StageA);
        site.Exec("insert or ignore into FollowStage(FollowStageID,FollowStageName,FlowOrderID,State) values($1,'客户测试阶段B',2,'Y')", StageB);
        site.Exec("insert or ignore into CustomerFollowType(CustFollTypeID,FollTypeName,State) values($1,'客户测试电话','Y')", FollowTypeID);
        site.Exec("insert or ignore into HouseModel(HouseModelID,HouseModelName,State) values($1,'客户测试三室','Y')", ModelID);
        site.Exec("insert or ignore into HouseProperty(HousePropertyID,HousePropertyName,State) values($1,'客户测试商品房','Y')", PropertyID);
        site.Exec("insert or ignore into CustomerFollowMark(CustFollMarkID,FollMarkName,State) values($1,'客户测试有意向','Y')", MarkID);
    }


    /// <summary>
    /// Reads the admin's row id on every use and unboxes it as long, so the admin row must exist.
    /// </summary>
    long AdminID => (long)site.Scalar("select ID from BS_Admin where UserID=$1", SiteFixture.AdminUserID);

    /// <summary>
    /// Id is the database CustomerID. Name and Phone are the values typed into the form, which
    /// later tests look for in page HTML.
    /// </summary>
    record Cust(long Id, string Name, string Phone);

    // Adds a customer through Admin/MyCustomer.aspx with its first follow record.
    async Task<Cust> AddCustomer(Browser b, long type = TypeA, long progress = ProgressA, long stage = StageA, string qq = "")
    {
        // The lookup rows must exist before the form is posted, so that the ids sent in the
        // drop-down fields match real rows.
        Lookups();
        string name = SiteFixture.Unique("客户"), phone = NewPhone();
        // The list page has no add form until the menu button is posted. BT_Add is then posted
        // from that page's state.
        var form = await b.Post(await b.Get("Admin/MyCustomer.aspx"), "BtMenuAdd");
        var added = await b.Post(form, "BT_Add", new()
        {
            ["TxtCustName_Add"] = name, ["TxtCustPhone_Add"] = phone, ["TxtCustQQ_Add"] = qq, ["TxtCustAddress_Add"] = "测试路8号",
            ["TxtCustBirth_Add"] = "1990-05-06", ["DDLFromID_Add"] = FromID.ToString(), ["DDLTypeID_Add"] = type.ToString(),
            ["DDLProductID_Add"] = ProductID.ToString(), ["DDLCustomerFollowType_Add"] = FollowTypeID.ToString(),
            ["DDLDecorateProgress_Add"] = progress.ToString(), ["DDLFollowStage_Add"] = stage.ToString(),
            ["DDLHouseModel_Add"] = ModelID.ToString(), ["DDLHouseProperty_Add"] = PropertyID.ToString(),
            ["DDLFollowMark_Add"] = MarkID.ToString(),
        });
        // A success message that contains the name shows the server accepted the add.
        Assert.Contains($"添加客户资料成功[{name}]", added.Html);
        // Finds the id by phone, because the form does not return it.
        return new Cust((long)site.Scalar("select CustomerID from Customer where CustPhone=$1", phone), name, phone);
    }

    // The full name of a control in the table row that shows text (a row's check box or button).
    static string InRow(WebPage p, string text, string id)
    {
        // Splitting on "<tr" turns each table row's markup into one piece. Single needs exactly
        // one row that contains both the text and a control whose name ends in "$id", and it
        // throws if no row or more than one row matches.
        var row = Regex.Split(p.Html, "<tr").Single(r => r.Contains(text) && r.Contains("$" + id + "\""));
        // Takes the whole name attribute ending in "$id" and decodes HTML entities, so it can
        // serve as a button name or a field key in Post.
        return WebUtility.HtmlDecode(Regex.Match(row, @"name=""([^""]*\$" + id + @")""").Groups[1].Value);
    }

    // The opening tag of the table row that shows text.
    static string RowTag(WebPage p, string text) => "<tr" + Regex.Split(p.Html, "<tr").Single(r => r.Contains($"<td>{text}</td>")).Split('>')[0];

    /// <summary>
    /// The script prefix that the View button writes out. It stops at the URL's closing quote so
    /// that any later window.open arguments do not matter.
    /// </summary>
    static string Open(long id) => $"window.open(\"../Public/ViewCustomer.aspx?ID={id}\"";

    /// <summary>
    /// Every search begins with a fresh Get, so no state from an earlier postback carries over into
    /// the filters.
    /// </summary>
    async Task<WebPage> Search(Browser b, string page, Dictionary<string, string> filters) =>
        await b.Post(await b.Get(page), "BtSearch", filters);

    // ---------------- MyCustomer ----------------

    [Fact]
    public async Task MyCustomer_AddCreatesCustomerWithFirstFollowRecord()
    {
        // The QQ value is unique so that the stored contact field is not empty.
        var c = await AddCustomer(site.Admin(), qq: SiteFixture.Unique("qq"));
        var row = site.Rows("select * from Customer where CustomerID=$1", c.Id).Single();
        // A new customer has one transaction (its add record), a 10-day cycle with 10 days current
        // and 0 days delay, a started cycle, an active state, and the adding admin as owner.
        Assert.Equal((1L, 10L, 10L, 0L, "Y", "Y", AdminID), ((long)row["CustTrans"], (long)row["CurrentDays"], (long)row["CycleDays"],
            (long)row["DelayDays"], row["IsDayStart"], row["State"], (long)row["BelongUserID"]));
        Assert.Equal((TypeA, FromID, ProductID), ((long)row["CustTypeID"], (long)row["CustFromID"], (long)row["CustProductID"]));
        var follow = site.Rows("select * from CustomerFollow where CustomerID=$1", c.Id).Single();
        // The first follow record is number 1 and has type ADD. It keeps the stage, progress and
        // mark chosen on the add form.
        Assert.Equal((1L, "ADD", "新增客户", StageA, ProgressA, MarkID), ((long)follow["CFTrans"], follow["CFTranType"], follow["CFOther"],
            (long)follow["CFStage"], (long)follow["CFDecorateProgress"], (long)follow["CFFollowMark"]));
        // A phone search on the list page finds the customer that was just added.
        Assert.True((await Search(site.Admin(), "Admin/MyCustomer.aspx", new() { ["TxtCustPhone_Find"] = c.Phone })).Has(c.Name));
    }

    [Fact]
    public async Task MyCustomer_AddRefusesEmptyNameOrPhoneOrDuplicatePhone()
    {
        // c supplies an existing phone for the duplicate check further down.
        var admin = site.Admin();
        var c = await AddCustomer(admin);
        // The add form is opened once. All three posts below resend this same page state, so each
        // one starts from the same form.
        var form = await admin.Post(await admin.Get("Admin/MyCustomer.aspx"), "BtMenuAdd");
        var fields = new Dictionary<string, string>
        {
            ["TxtCustName_Add"] = "", ["TxtCustPhone_Add"] = NewPhone(), ["TxtCustAddress_Add"] = "测试路", ["DDLFromID_Add"] = FromID.ToString(),
            ["DDLTypeID_Add"] = TypeA.ToString(), ["DDLProductID_Add"] = ProductID.ToString(),
        };
        // With the name empty, the name prompt comes back. The follow drop-downs are left out
        // because validation answers before they are needed.
        Assert.Contains("请输入客户姓名", (await admin.Post(form, "BT_Add", fields)).Html);
        fields["TxtCustName_Add"] = SiteFixture.Unique("无电话");
        fields["TxtCustPhone_Add"] = "";
        // The name is now filled in and the phone is empty, so the phone prompt is expected.
        Assert.Contains("请输入联系电话", (await admin.Post(form, "BT_Add", fields)).Html);
        fields["TxtCustPhone_Add"] = c.Phone;
        // With c's phone, the add is refused because the phone already exists.
        Assert.Contains($"联系电话[{c.Phone}]已存在，不允许添加", (await admin.Post(form, "BT_Add", fields)).Html);
        // None of the refused posts inserted a customer under the name set above.
        Assert.Equal(0L, site.Scalar("select count(*) from Customer where CustName=$1", fields["TxtCustName_Add"]));
    }

    [Fact]
    public async Task MyCustomer_ListAndSearchByDateTypeProgressStagePhone()
    {
        // A new user starts with no customers, so the exact counts below hold only this test's two
        // customers.
        var (saler, _) = site.NewUser();
        // Despite the variable's name, this browser is logged in as the new user.
        var admin = site.As(saler);
        var a = await AddCustomer(admin, TypeA, ProgressA, StageA);
        var b = await AddCustomer(admin, TypeB, ProgressB, StageB);
        string page = "Admin/MyCustomer.aspx";
        var all = await admin.Get(page);
        Assert.True(all.Has(a.Name) && all.Has(b.Name));
        // The summary line on the page reports the count of listed customers.
        Assert.Contains("当前查询共有客户数：2", all.Html);
        var byPhone = await Search(admin, page, new() { ["TxtCustPhone_Find"] = a.Phone });
        Assert.True(byPhone.Has(a.Name) && !byPhone.Has(b.Name));
        Assert.Contains("当前查询共有客户数：1", byPhone.Html);
        // a and b differ in type, progress and stage. Each drop-down, used by itself, must select
        // only b.
        foreach (var (ddl, value) in new[] { ("DDLCustomerType", TypeB), ("DDLDecorateProgress", ProgressB), ("DDLFollowStage", StageB) })
        {
            var found = await Search(admin, page, new() { [ddl] = value.ToString() });
            Assert.True(found.Has(b.Name) && !found.Has(a.Name), ddl);
        }
        // Both customers were created today, so a date range of tomorrow only should return the
        // empty-list message.
        string tomorrow = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
        Assert.Contains("当前查询无客户，请添加", (await Search(admin, page, new() { ["TxtStartDate"] = tomorrow, ["TxtEndDate"] = tomorrow })).Html);
    }

    [Fact]
    public async Task MyCustomer_OpenEditSave()
    {
        var admin = site.Admin();
        var c = await AddCustomer(admin);
        var list = await Search(admin, "Admin/MyCustomer.aspx", new() { ["TxtCustPhone_Find"] = c.Phone });
        // Posts the Edit button from the row that contains this phone.
        var edit = await admin.Post(list, InRow(list, c.Phone, "ButtonEdit"));
        Assert.Contains($"修改客户资料[{c.Name}]", edit.Html);
        // The edit form shows the birth date with slashes, although it was entered as 1990-05-06.
        Assert.Contains("1990/05/06", edit.Html);
        string newName = SiteFixture.Unique("改名"), newQQ = SiteFixture.Unique("qq");
        // Only name, QQ and type are posted. The other fields keep the values the edit form was
        // filled with.
        var saved = await admin.Post(edit, "BT_Edit", new() { ["TxtCustName_Edit"] = newName, ["TxtCustQQ_Edit"] = newQQ, ["DDLCustTypeID_Edit"] = TypeB.ToString() });
        Assert.Contains($"编辑客户资料成功[{newName}]", saved.Html);
        var row = site.Rows("select * from Customer where CustomerID=$1", c.Id).Single();
        // The save raises the transaction count from 1 to 2.
        Assert.Equal((newName, newQQ, TypeB, 2L), (row["CustName"], row["CustQQ"], (long)row["CustTypeID"], (long)row["CustTrans"]));
        // The edit writes follow record 2 of type EDIT with the new type. The stage is still
        // StageA, from the add.
        var follow = site.Rows("select * from CustomerFollow where CustomerID=$1 and CFTrans=2", c.Id).Single();
        Assert.Equal(("EDIT", "修改客户基础资料", TypeB, StageA), (follow["CFTranType"], follow["CFOther"], (long)follow["CFType"], (long)follow["CFStage"]));
    }

    [Fact]
    public async Task MyCustomer_ViewOpensThePopup()
    {
        var admin = site.Admin();
        var c = await AddCustomer(admin);
        var list = await Search(admin, "Admin/MyCustomer.aspx", new() { ["TxtCustPhone_Find"] = c.Phone });
        // The View button does not navigate. It returns a page with a script that opens the public
        // viewer.
        var view = await admin.Post(list, InRow(list, c.Phone, "ButtonView"));
        Assert.Contains(Open(c.Id), view.Html);
        // Next to the script, the page tells the user to look in the new window.
        Assert.Contains("请至打开的新窗口查看", view.Html);
    }

    // ---------------- CustomerFollow ----------------

    [Fact]
    public async Task Follow_ListsDueCustomersWithDelayedMarked()
    {
        // A fresh owner keeps the follow list small and limited to these two customers.
        var (saler, _) = site.NewUser();
        var admin = site.As(saler);
        var due = await AddCustomer(admin);
        var delayed = await AddCustomer(admin);
        // DelayDays 3 and CurrentDays 13, which is the 10-day cycle plus 3 days of delay, mark
        // this customer as delayed.
        site.Exec("update Customer set DelayDays=3,CurrentDays=13 where CustomerID=$1", delayed.Id);
        var list = await admin.Get("Admin/CustomerFollow.aspx");
        Assert.True(list.Has(due.Name) && list.Has(delayed.Name));
        // The delayed row's tag has dark green, written either as a name or as hex. The on-time
        // row has no colour style at all.
        Assert.Matches("(?i)color:\\s*(DarkGreen|#006400)", RowTag(list, delayed.Phone));
        Assert.DoesNotMatch("(?i)color:", RowTag(list, due.Phone));
    }

    [Fact]
    public async Task Follow_OpenShowsCurrentValuesAndPagedHistory()
    {
        var admin = site.Admin();
        // StageB is used so the follow form's preselected stage can be checked against a value
        // that is not the first one.
        var c = await AddCustomer(admin, stage: StageB);
        var list = await Search(admin, "Admin/CustomerFollow.aspx", new() { ["TxtCustPhone_Find"] = c.Phone });
        var track = await admin.Post(list, InRow(list, c.Phone, "ButtonTrack"));
        Assert.Contains($"联系跟进客户[{c.Name}]", track.Html);
        // The follow form preselects the customer's current stage.
        Assert.Matches($"<option selected=\"selected\" value=\"{StageB}\"", track.Html);
        // Each post resends the page the previous post returned, so track always holds the newest
        // state.
        for (int i = 0; i < 10; i++)
            track = await admin.Post(track, "BT_Add", new() { ["TxtCFOther_Add"] = "电话沟通" + i });
        Assert.Contains($"联系跟进资料保存成功[{c.Name}]", track.Html);
        // 11 records in total: the add record and ten follow records.
        Assert.Equal(11L, site.Scalar("select count(*) from CustomerFollow where CustomerID=$1", c.Id));
        // Page one of the history shows the newest record, number 11, but not the add record. Page
        // two shows the reverse, so the history is newest first and holds fewer than 11 rows per
        // page.
        Assert.Contains("<td>11</td>", track.Html);
        Assert.DoesNotContain("<td>新增</td>", track.Html);
        var page2 = await admin.PostBack(track, "GridView2", "Page$2");
        Assert.Contains("<td>新增</td>", page2.Html);
        Assert.DoesNotContain("<td>11</td>", page2.Html);
        // The anonymous public viewer pages the same history in GridView1, with the same split
        // between pages.
        var view = await site.Anonymous().Get($"Public/ViewCustomer.aspx?ID={c.Id}");
        Assert.True(view.Has("<td>11</td>") && !view.Has("<td>新增</td>"));
        var view2 = await site.Anonymous().PostBack(view, "GridView1", "Page$2");
        Assert.True(view2.Has("<td>新增</td>") && view2.Has(c.Name) && !view2.Has("<td>11</td>"));
    }

    [Fact]
    public async Task Follow_RecordResetsCycleAndMayChangeTypeAndAmount()
    {
        var admin = site.Admin();
        var c = await AddCustomer(admin);
        // An older last-follow date, DelayDays 2 and CurrentDays 12 make it possible to see the
        // follow-up reset them.
        site.Exec("update Customer set LastFollowDate=$1,DelayDays=2,CurrentDays=12 where CustomerID=$2", Ago(5), c.Id);
        var list = await Search(admin, "Admin/CustomerFollow.aspx", new() { ["TxtCustPhone_Find"] = c.Phone });
        var track = await admin.Post(list, InRow(list, c.Phone, "ButtonTrack"));
        // A non-numeric amount is rejected. The next post still starts from track, not from this
        // rejected page.
        Assert.Contains("成交金额必须为合法数字", (await admin.Post(track, "BT_Add", new() { ["TxtAmount_Add"] = "abc" })).Html);
        var saved = await admin.Post(track, "BT_Add", new()
        {
            ["DDLTypeID_Add"] = TypeB.ToString(), ["TxtAmount_Add"] = "1000", ["TxtCFOther_Add"] = "电话沟通", ["DDLFollowStage_Add"] = StageB.ToString(),
        });
        Assert.Contains($"联系跟进资料保存成功[{c.Name}]", saved.Html);
        var row = site.Rows("select * from Customer where CustomerID=$1", c.Id).Single();
        // The follow-up raises the transaction count to 2, changes the type, sets delay back to 0
        // and current days back to 10, and stores the amount. Convert.ToDecimal handles whatever
        // numeric type the row returns.
        Assert.Equal((2L, TypeB, 0L, 10L, 1000m), ((long)row["CustTrans"], (long)row["CustTypeID"], (long)row["DelayDays"], (long)row["CurrentDays"],
            Convert.ToDecimal(row["Amount"], CultureInfo.InvariantCulture)));
        // LastFollowDate is stored as text. It must now be within five minutes of now, where
        // before it was five days old.
        Assert.True(DateTime.Now - DateTime.Parse((string)row["LastFollowDate"], CultureInfo.InvariantCulture) < TimeSpan.FromMinutes(5));
        var follow = site.Rows("select * from CustomerFollow where CustomerID=$1 and CFTrans=2", c.Id).Single();
        // The follow record has type FOLL and holds the note, the new type and the new stage.
        Assert.Equal(("FOLL", "电话沟通", TypeB, StageB), (follow["CFTranType"], follow["CFOther"], (long)follow["CFType"], (long)follow["CFStage"]));
    }

    [Fact]
    public async Task Follow_SealMovesCustomerToSafeTypeWithReason()
    {
        var admin = site.Admin();
        var c = await AddCustomer(admin);
        var list = await Search(admin, "Admin/CustomerFollow.aspx", new() { ["TxtCustPhone_Find"] = c.Phone });
        var track = await admin.Post(list, InRow(list, c.Phone, "ButtonTrack"));
        // Sealing without a reason returns the reason prompt, even when the type is chosen.
        Assert.Contains("请输入封存原因", (await admin.Post(track, "BtSafekeep", new() { ["DDLCustType_Safekeep"] = SafeType.ToString() })).Html);
        // A reason without a type returns the type prompt.
        Assert.Contains("请选择封存的客户类型", (await admin.Post(track, "BtSafekeep", new() { ["TxtCFOther_keep"] = "无意向" })).Html);
        var sealedPage = await admin.Post(track, "BtSafekeep", new() { ["DDLCustType_Safekeep"] = SafeType.ToString(), ["TxtCFOther_keep"] = "无意向" });
        Assert.Contains($"封存客户资料保存成功[{c.Name}]", sealedPage.Html);
        // Sealing moves the customer to the safe type.
        Assert.Equal(SafeType, site.Scalar("select CustTypeID from Customer where CustomerID=$1", c.Id));
        // The reason is stored in follow record 2 of type SAFE, appended to a fixed prefix.
        Assert.Equal("封存客户。封存原因：无意向", site.Scalar("select CFOther from CustomerFollow where CustomerID=$1 and CFTrans=2 and CFTranType='SAFE'", c.Id));
        // A sealed customer disappears from the follow list and appears in the sealed list.
        Assert.False((await admin.Get("Admin/CustomerFollow.aspx")).Has(c.Name));
        Assert.True((await Search(admin, "Admin/SafeCustomer.aspx", new() { ["TxtCustPhone_Find"] = c.Phone })).Has(c.Name));
    }

    // ---------------- overdue split ----------------

    [Fact]
    public async Task Overdue_LeavesMineAndShowsAsOverdueInAll()
    {
        var admin = site.Admin();
        var c = await AddCustomer(admin);
        // A customer added just now is due and shows in the follow list.
        Assert.True((await Search(admin, "Admin/CustomerFollow.aspx", new() { ["TxtCustPhone_Find"] = c.Phone })).Has(c.Name));
        // Eleven days since the last follow-up is past the 10-day cycle.
        site.Exec("update Customer set LastFollowDate=$1 where CustomerID=$2", Ago(11), c.Id);
        // Once overdue, the customer drops out of the owner's follow list.
        Assert.False((await Search(admin, "Admin/CustomerFollow.aspx", new() { ["TxtCustPhone_Find"] = c.Phone })).Has(c.Name));
        // Under the COM selection, the all-customers page lists the overdue customer and shows its
        // row in red.
        var overdue = await Search(admin, "Admin/AllCustomer.aspx", new() { ["TxtCustPhone_Find"] = c.Phone, ["DDLCustomerSel"] = "COM" });
        Assert.True(overdue.Has(c.Name));
        Assert.Matches("(?i)color:\\s*(Red|#FF0000)", RowTag(overdue, c.Phone));
        // The PRI selection does not include the overdue customer.
        Assert.False((await Search(admin, "Admin/AllCustomer.aspx", new() { ["TxtCustPhone_Find"] = c.Phone, ["DDLCustomerSel"] = "PRI" })).Has(c.Name));
    }

    // ---------------- AllCustomer ----------------

    [Fact]
    public async Task All_ListAndSearchByEveryFilter()
    {
        var admin = site.Admin();
        // The customers belong to a fresh user, so filtering by that owner returns exactly these
        // two.
        var (saler, salerId) = site.NewUser();
        var a = await AddCustomer(site.As(saler), TypeA, ProgressA, StageA);
        var b = await AddCustomer(site.As(saler), TypeB, ProgressB, StageB);
        string page = "Admin/AllCustomer.aspx", owner = salerId.ToString();
        var mine = await Search(admin, page, new() { ["DDLUserID"] = owner });
        Assert.True(mine.Has(a.Name) && mine.Has(b.Name));
        Assert.Contains("当前查询共有客户数：2", mine.Html);
        var byPhone = await Search(admin, page, new() { ["TxtCustPhone_Find"] = b.Phone });
        Assert.True(byPhone.Has(b.Name) && !byPhone.Has(a.Name));
        // As on the owner's own list, each drop-down by itself must select only b.
        foreach (var (ddl, value) in new[] { ("DDLCustomerType", TypeB), ("DDLDecorateProgress", ProgressB), ("DDLFollowStage", StageB) })
        {
            var found = await Search(admin, page, new() { ["DDLUserID"] = owner, [ddl] = value.ToString() });
            Assert.True(found.Has(b.Name) && !found.Has(a.Name), ddl);
        }
        // Both customers are new and their cycles are running, so both appear under PRI with the
        // started filter.
        var notOverdue = await Search(admin, page, new() { ["DDLUserID"] = owner, ["DDLCustomerSel"] = "PRI", ["DDLIsDayStart"] = "Y" });
        Assert.True(notOverdue.Has(a.Name) && notOverdue.Has(b.Name));
        // Neither customer is overdue, so the COM selection is empty.
        Assert.Contains("当前查询无客户", (await Search(admin, page, new() { ["DDLUserID"] = owner, ["DDLCustomerSel"] = "COM" })).Html);
        // Neither cycle is stopped, so the stopped filter is empty.
        Assert.Contains("当前查询无客户", (await Search(admin, page, new() { ["DDLUserID"] = owner, ["DDLIsDayStart"] = "N" })).Html);
        string tomorrow = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
        // A date range of tomorrow excludes customers created today.
        Assert.Contains("当前查询无客户", (await Search(admin, page, new() { ["DDLUserID"] = owner, ["TxtStartDate"] = tomorrow, ["TxtEndDate"] = tomorrow })).Html);
    }

    [Fact]
    public async Task All_OpenEditAndChangeOwner()
    {
        var admin = site.Admin();
        var (_, salerId) = site.NewUser();
        var c = await AddCustomer(admin);
        // A last follow-up three days ago puts the edit page's cycle status at normal with time
        // still left.
        site.Exec("update Customer set LastFollowDate=$1 where CustomerID=$2", Ago(3), c.Id);
        var list = await Search(admin, "Admin/AllCustomer.aspx", new() { ["TxtCustPhone_Find"] = c.Phone });
        var edit = await admin.Post(list, InRow(list, c.Phone, "ButtonEdit"));
        Assert.Contains($"修改客户资料[{c.Name}]", edit.Html);
        Assert.Contains("(周期状态正常),距离超时还有", edit.Html);
        // An empty address is rejected on save.
        Assert.Contains("请输入客户地址", (await admin.Post(edit, "BT_Edit", new() { ["TxtCustAddress_Edit"] = "" })).Html);
        var saved = await admin.Post(edit, "BT_Edit", new() { ["TxtCustAddress_Edit"] = "改后地址" });
        Assert.Contains($"编辑客户资料成功[{c.Name}]", saved.Html);
        // A save that does not change the owner leaves the cycle alone and has no reset notice.
        Assert.DoesNotContain("重置周期", saved.Html);
        // Posting from the saved page changes the owner, and the message reports that the cycle
        // was reset.
        var moved = await admin.Post(saved, "BT_Edit", new() { ["DDLUserID_Edit"] = salerId.ToString() });
        Assert.Contains($"编辑客户资料成功[{c.Name}]，且周期状态已启动，重置周期", moved.Html);
        var row = site.Rows("select * from Customer where CustomerID=$1", c.Id).Single();
        // Three transactions: the add, the address edit and the owner change.
        Assert.Equal(("改后地址", salerId, 3L), (row["CustAddress"], (long)row["BelongUserID"], (long)row["CustTrans"]));
        // The owner change sets the last follow-up to now, replacing the date three days back.
        Assert.True(DateTime.Now - DateTime.Parse((string)row["LastFollowDate"], CultureInfo.InvariantCulture) < TimeSpan.FromMinutes(5));
    }

    [Fact]
    public async Task All_TickToToggleCycleAndSoftDelete()
    {
        var admin = site.Admin();
        var c = await AddCustomer(admin);
        string page = "Admin/AllCustomer.aspx";
        var list = await Search(admin, page, new() { ["TxtCustPhone_Find"] = c.Phone });
        // Delete with no ticked row returns the prompt to tick some.
        Assert.Contains("请勾选需要删除的数据", (await admin.Post(list, "BtDel")).Html);
        // A box is ticked by sending "on" under its full control name. BtEditDay then switches the
        // cycle state of the ticked rows.
        var toggled = await admin.Post(list, "BtEditDay", new() { [InRow(list, c.Phone, "CheckSelect")] = "on" });
        Assert.Contains("修改[1]笔数据的周期状态成功", toggled.Html);
        // A started cycle, Y, becomes stopped, N, and follow record 2 logs the change.
        Assert.Equal("N", site.Scalar("select IsDayStart from Customer where CustomerID=$1", c.Id));
        Assert.Equal("客户周期由正常改为停止", site.Scalar("select CFOther from CustomerFollow where CustomerID=$1 and CFTrans=2", c.Id));
        // Rows with a stopped cycle are shown in blue.
        Assert.Matches("(?i)color:\\s*(Blue|#0000FF)", RowTag(toggled, c.Phone));
        // The delete is posted from the toggled page, whose form matches the current rows.
        var deleted = await admin.Post(toggled, "BtDel", new() { [InRow(toggled, c.Phone, "CheckSelect")] = "on" });
        Assert.Contains("删除[1]笔数据成功", deleted.Html);
        // The delete only sets State to N; the row stays in the table.
        Assert.Equal("N", site.Scalar("select State from Customer where CustomerID=$1", c.Id));
        // Customers marked deleted are no longer listed.
        Assert.False((await Search(admin, page, new() { ["TxtCustPhone_Find"] = c.Phone })).Has(c.Name));
    }

    [Fact]
    public async Task All_ExportIsAnHtmlTable()
    {
        var admin = site.Admin();
        var c = await AddCustomer(admin, TypeB);
        var other = await AddCustomer(admin, TypeA);
        // A third customer, of TypeB like c but owned by another user, must be left out by the
        // owner filter.
        var salers = await AddCustomer(site.As(site.NewUser().userId), TypeB);
        // the list's filters: created in the date range (not last followed), owner
        site.Exec("update Customer set LastFollowDate=$1 where CustomerID=$2", Ago(200), c.Id);
        // TypeB and admin ownership leave c and exclude other, which is TypeA, and salers. c's
        // 200-day-old last follow-up does not exclude it.
        var list = await Search(admin, "Admin/AllCustomer.aspx", new() { ["DDLCustomerType"] = TypeB.ToString(), ["DDLUserID"] = AdminID.ToString() });
        Assert.True(list.Has(c.Name) && !list.Has(salers.Name));
        // Export writes out the list under the filters currently in effect.
        var xls = await admin.Post(list, "BtExport");
        Assert.Contains("<table", xls.Html);
        Assert.Contains($"<td>{c.Id}</td>", xls.Html);
        Assert.Contains($"<td>{c.Phone}</td>", xls.Html);
        Assert.DoesNotContain(other.Phone, xls.Html);
        Assert.DoesNotContain(salers.Phone, xls.Html);
        // The export is the bare table, without the page's form.
        Assert.DoesNotContain("<form", xls.Html);
        // After a new search, export follows that search's filter.
        xls = await admin.Post(await Search(admin, "Admin/AllCustomer.aspx", new() { ["TxtCustPhone_Find"] = c.Phone }), "BtExport");
        Assert.Contains($"<td>{c.Phone}</td>", xls.Html);
    }

    // ---------------- SafeCustomer ----------------

    // A customer of the user, added through MyCustomer and sealed through CustomerFollow.
    async Task<Cust> SealedCustomer(Browser b)
    {
        // Follows the same steps as the seal test, with a different reason.
        var c = await AddCustomer(b);
        var list = await Search(b, "Admin/CustomerFollow.aspx", new() { ["TxtCustPhone_Find"] = c.Phone });
        var track = await b.Post(list, InRow(list, c.Phone, "ButtonTrack"));
        var done = await b.Post(track, "BtSafekeep", new() { ["DDLCustType_Safekeep"] = SafeType.ToString(), ["TxtCFOther_keep"] = "暂不装修" });
        Assert.Contains("封存客户资料保存成功", done.Html);
        return c;
    }

    [Fact]
    public async Task Safe_ListAndActivate()
    {
        var admin = site.Admin();
        var (_, salerId) = site.NewUser();
        var c = await SealedCustomer(admin);
        // Makes the sealed customer look old, delayed and stopped, so that activation's reset can
        // be seen.
        site.Exec("update Customer set LastFollowDate=$1,DelayDays=4,IsDayStart='N' where CustomerID=$2", Ago(30), c.Id);
        string page = "Admin/SafeCustomer.aspx";
        // The start date is set 40 days back, earlier than the 30-day-old last follow-up written
        // above.
        var list = await Search(admin, page, new() { ["TxtCustPhone_Find"] = c.Phone, ["TxtStartDate"] = DateTime.Now.AddDays(-40).ToString("yyyy-MM-dd") });
        Assert.True(list.Has(c.Name));
        Assert.True((await Search(admin, page, new() { ["DDLCustomerType"] = SafeType.ToString(), ["TxtStartDate"] = DateTime.Now.AddDays(-40).ToString("yyyy-MM-dd") })).Has(c.Name));
        var edit = await admin.Post(list, InRow(list, c.Phone, "ButtonEdit"));
        // The activation form shows the customer's former owner.
        Assert.Contains("原归属:", edit.Html);
        // Activation needs both a type and an owner. Each refusal is posted from the same edit
        // page.
        Assert.Contains("请选择激活客户类型", (await admin.Post(edit, "BT_Edit", new() { ["DDLUserID_Edit"] = salerId.ToString() })).Html);
        Assert.Contains("请选择客户归属", (await admin.Post(edit, "BT_Edit", new() { ["DDLCustTypeID_Edit"] = TypeA.ToString() })).Html);
        var done = await admin.Post(edit, "BT_Edit", new() { ["DDLCustTypeID_Edit"] = TypeA.ToString(), ["DDLUserID_Edit"] = salerId.ToString() });
        Assert.Contains($"激活客户成功[{c.Name}]", done.Html);
        var row = site.Rows("select * from Customer where CustomerID=$1", c.Id).Single();
        // Activation sets the new type and owner, delay back to 0, current days back to 10, and
        // restarts the cycle.
        Assert.Equal((TypeA, salerId, 0L, 10L, "Y"), ((long)row["CustTypeID"], (long)row["BelongUserID"], (long)row["DelayDays"], (long)row["CurrentDays"], row["IsDayStart"]));
        // Follow record 3 comes after the add (1) and the seal (2).
        Assert.Equal("ACTI", site.Scalar("select CFTranType from CustomerFollow where CustomerID=$1 and CFTrans=3", c.Id));
        // Reposting the old edit page for a customer that is already active is refused.
        Assert.Contains("该客户已激活,不需要重复激活", (await admin.Post(edit, "BT_Edit", new() { ["DDLCustTypeID_Edit"] = TypeA.ToString(), ["DDLUserID_Edit"] = salerId.ToString() })).Html);
        Assert.False((await Search(admin, page, new() { ["TxtCustPhone_Find"] = c.Phone })).Has(c.Name));
        // The active customer returns to the all-customers list under PRI.
        Assert.True((await Search(admin, "Admin/AllCustomer.aspx", new() { ["TxtCustPhone_Find"] = c.Phone, ["DDLCustomerSel"] = "PRI" })).Has(c.Name));
    }

    [Fact]
    public async Task Safe_SoftDeleteAndExport()
    {
        var admin = site.Admin();
        var (saler, salerId) = site.NewUser();
        // Two sealed customers of one fresh user let the owner filter return exactly two.
        var c = await SealedCustomer(site.As(saler));
        var d = await SealedCustomer(site.As(saler));
        var list = await Search(admin, "Admin/SafeCustomer.aspx", new() { ["DDLUserID"] = salerId.ToString() });
        Assert.True(list.Has(c.Name) && list.Has(d.Name));
        Assert.Contains("当前查询共有客户数：2", list.Html);
        var xls = await admin.Post(list, "BtExport");
        Assert.Contains("<table", xls.Html);
        Assert.Contains($"<td>{c.Phone}</td>", xls.Html);
        Assert.DoesNotContain("<form", xls.Html);
        // Delete without a ticked row is refused. Ticking c then removes only c.
        Assert.Contains("请勾选需要删除的数据", (await admin.Post(list, "BtDel")).Html);
        var deleted = await admin.Post(list, "BtDel", new() { [InRow(list, c.Phone, "CheckSelect")] = "on" });
        Assert.Contains("删除[1]笔数据成功", deleted.Html);
        Assert.Equal("N", site.Scalar("select State from Customer where CustomerID=$1", c.Id));
        // The page returned by the delete no longer lists c but still lists d.
        Assert.True(!deleted.Has(c.Name) && deleted.Has(d.Name));
    }

    // ---------------- ViewCustomer ----------------

    [Fact]
    public async Task View_ShowsDetailsAndHistory()
    {
        var admin = site.Admin();
        var c = await AddCustomer(admin, qq: SiteFixture.Unique("qq"));
        // The public viewer needs no login.
        var view = await site.Anonymous().Get($"Public/ViewCustomer.aspx?ID={c.Id}");
        Assert.True(view.Has(c.Name) && view.Has(c.Phone) && view.Has("客户测试来源") && view.Has("客户测试类型A") && view.Has("测试路8号"));
        // The birth date appears here with dashes. The page also shows the 10-day cycle, the
        // chosen mark and the add record's note.
        Assert.True(view.Has("1990-05-06") && view.Has("10 (天)") && view.Has("客户测试有意向") && view.Has("新增客户"));
        // After removing the JS_L function definitions and the JS_LShow name, no JS_L call may
        // remain, so no notice is raised for an ordinary customer.
        Assert.DoesNotContain("JS_L", Regex.Replace(view.Html, @"function JS_L\w+|JS_LShow", ""));
        // A non-numeric ID gets the invalid-parameter message.
        Assert.Contains("无效的参数", (await site.Anonymous().Get("Public/ViewCustomer.aspx?ID=abc")).Html);
        // ID 1 is expected to match no customer.
        Assert.Contains("请求的客户完整资料不存在", (await site.Anonymous().Get("Public/ViewCustomer.aspx?ID=1")).Html);
    }

    [Fact]
    public async Task View_MasksPhoneAndQQForASalerWhoDoesNotOwnIt()
    {
        var admin = site.Admin();
        var (saler, _) = site.NewUser();
        // The admin owns this customer, and the viewer below is a different user.
        var c = await AddCustomer(admin, qq: SiteFixture.Unique("qq"));
        var view = await site.As(saler).Get($"Public/ViewCustomer.aspx?ID={c.Id}");
        Assert.True(view.Has(c.Name));
        Assert.False(view.Has(c.Phone));
        // For a user who is not the owner, phone and QQ are each replaced with three asterisks.
        Assert.Matches("LabCustPhone\">\\*\\*\\*<", view.Html);
        Assert.Matches("LabCustQQ\">\\*\\*\\*<", view.Html);
        // The owner sees the real phone.
        Assert.True((await admin.Get($"Public/ViewCustomer.aspx?ID={c.Id}")).Has(c.Phone));
    }

    [Fact]
    public async Task View_NoticesForSealedStoppedAndDelayed()
    {
        var admin = site.Admin();
        var sealedOne = await SealedCustomer(admin);
        var stopped = await AddCustomer(admin);
        var delayed = await AddCustomer(admin);
        // Each customer gets exactly one condition: sealed, stopped cycle, or delay.
        site.Exec("update Customer set IsDayStart='N' where CustomerID=$1", stopped.Id);
        site.Exec("update Customer set DelayDays=5 where CustomerID=$1", delayed.Id);
        var v1 = await admin.Get($"Public/ViewCustomer.aspx?ID={sealedOne.Id}");
        // A sealed customer triggers the type-attribute notice, and its LabExpHour label shows N.
        Assert.Contains("JS_LTypeAttribute('show')", v1.Html);
        Assert.Matches("LabExpHour\"[^>]*>N<", v1.Html);
        // A stopped cycle triggers the not-started notice, and a delay triggers the delay notice.
        Assert.Contains("JS_LnotStart('show')", (await admin.Get($"Public/ViewCustomer.aspx?ID={stopped.Id}")).Html);
        Assert.Contains("JS_Ldelay('show')", (await admin.Get($"Public/ViewCustomer.aspx?ID={delayed.Id}")).Html);
    }

    // ---------------- ViewComplain ----------------

    [Fact]
    public async Task Complain_ShowsOneComplaint()
    {
        var c = await AddCustomer(site.Admin());
        // A random id in a nine-digit range keeps inserted complaints from colliding with each
        // other.
        long id = random.NextInt64(100_000_000, 999_999_999);
        // The title contains markup so the test can check how the page renders it.
        string title = SiteFixture.Unique("投诉") + "<b>急</b>";
        // The admin id is passed once as $5 and fills the creator, complainant and handler
        // columns.
        site.Exec(@"insert into Complain(ComplainID,CustomerID,ComplainTitle,ComplainContent,State,CreateDate,ComplainDate,DisposeDate,CreateUserID,ComplainUserID,DisposeUserID)
                    values($1,$2,$3,'施工延误三天','Y',$4,'2026-03-04 10:00:00','2026-03-06 09:00:00',$5,$5,$5)", id, c.Id, title, Ago(1), AdminID);
        var view = await site.Anonymous().Get($"Public/ViewComplain.aspx?ID={id}");
        // The page shows the customer's name, the complaint fields, the dates and the disposed
        // status text.
        Assert.True(view.Has(c.Name) && view.Has(title) && view.Has("施工延误三天") && view.Has("已處理") && view.Has("2026-03-04") && view.Has("2026-03-06"));
        // Has matches the title while the raw Html lacks the tag, so the page writes the title
        // encoded, not as markup.
        Assert.DoesNotContain("<b>急</b>", view.Html);
        // Bad ids behave as in the customer viewer: a non-numeric id gets the invalid-parameter
        // message, and id 1 gets the not-found message.
        Assert.Contains("无效的参数", (await site.Anonymous().Get("Public/ViewComplain.aspx?ID=x")).Html);
        Assert.Contains("请求的客户投诉资料不存在", (await site.Anonymous().Get("Public/ViewComplain.aspx?ID=1")).Html);
    }
}
