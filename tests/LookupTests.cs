// The ten lookup-list pages in Admin/: list, add, edit, delete; the rules that differ between pages.
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Elrorex.Tests;

/// <summary>
/// These tests share the running site and database with the other "site" classes, so names come
/// from SiteFixture.Unique and any changed configuration is restored.
/// </summary>
[Collection("site")]
public class LookupTests
{
    readonly SiteFixture site;
    public LookupTests(SiteFixture site) => this.site = site;


    // Opens the add form and submits it.
    async Task<WebPage> Add(Browser b, string page, Dictionary<string, string> fields)
    {
        // Loads the list page, posts Button1 to switch it into add mode, then submits BT_Add.
        // Fields not given keep the form's defaults, such as a select's preselected or first
        // option.
        var form = await b.Post(await b.Get("Admin/" + page + ".aspx"), "Button1");
        return await b.Post(form, "BT_Add", fields);
    }

    // The list page and the grid row index that shows name, paging on until it is found.
    async Task<(WebPage page, int row)> FindRow(Browser b, string page, string name)
    {
        var p = await b.Get("Admin/" + page + ".aspx");
        // n is the next grid page to ask for. The loop ends only by returning a match or by a
        // failed assertion.
        for (int n = 2; ; n++)
        {
            // Entities are decoded and the name is escaped. The lazy .*? under Singleline stops at
            // the first Edit$k postback after the name cell, which is that row's edit link. k
            // indexes rows on the grid page being shown, so "Edit$2" yields 2.
            var m = Regex.Match(WebUtility.HtmlDecode(p.Html), "<td>" + Regex.Escape(name) + @"</td>.*?'Edit\$(\d+)'", RegexOptions.Singleline);
            if (m.Success) return (p, int.Parse(m.Groups[1].Value));
            // If there is no link to page n, no later page is left to search, and the test fails
            // with the name in its message.
            Assert.True(p.Has($"'Page${n}'"), name + " not listed");
            // Raises the GridView's paging postback with argument Page$n; the page it returns is
            // searched on the next pass.
            p = await b.PostBack(p, "GridView1", $"Page${n}");
        }
    }

    // Edit the row, then save it with the given fields; "Name" stands for the name cell's text box.
    async Task<WebPage> Edit(Browser b, string page, string name, Dictionary<string, string> fields)
    {
        // The row index only makes sense against the grid page that showed it, so the Edit
        // postback is sent from that same page with its view state.
        var (p, row) = await FindRow(b, page, name);
        var edit = await b.PostBack(p, "GridView1", $"Edit${row}");
        // "Name" is swapped for the edit row's generated text-box name, the first input named like
        // GridView1$ctlNN$ctlNN. Other keys such as DDLState are resolved later by Browser.Name.
        if (fields.Remove("Name", out var newName))
            fields[Regex.Match(edit.Html, @"name=""([^""]*GridView1\$ctl\d+\$ctl\d+)""").Groups[1].Value] = newName;
        // The save link's postback target is taken from the decoded __doPostBack call whose link
        // text begins with 保存, and is then raised with an empty argument along with the fields.
        var save = Regex.Match(WebUtility.HtmlDecode(edit.Html), @"__doPostBack\('([^']*)',''\)"">保存").Groups[1].Value;
        return await b.PostBack(edit, save, "", fields);
    }

    async Task<WebPage> Delete(Browser b, string page, string name)
    {
        var (p, row) = await FindRow(b, page, name);
        // The confirm() prompt is client-side script that this HTTP browser never runs, so the
        // delete postback is raised directly.
        return await b.PostBack(p, "GridView1", $"Delete${row}");
    }

    [Fact]
    public async Task List_IsPagedByC011()
    {
        // The old page size is saved and restored in finally, even on failure, since other tests
        // list the same pages.
        var old = site.Scalar("select ConfigValue from BS_Config where ConfigCode='C011'");
        site.Exec("update BS_Config set ConfigValue='3' where ConfigCode='C011'");
        try
        {
            var b = site.Admin();
            // Four adds ensure at least four rows, so a second page of three exists whatever rows
            // other tests have made.
            for (int i = 0; i < 4; i++) Assert.Contains("添加装修建材成功", (await Add(b, "HouseMaterial", new() { ["TxtGradeName"] = SiteFixture.Unique("建材"), ["DDLState"] = "Y" })).Html);
            long total = (long)site.Scalar("select count(*) from HouseMaterial");
            var list = await b.Get("Admin/HouseMaterial.aspx");
            Assert.Contains("当前共有资料数：" + total, list.Html);
            // Exactly three edit links on the first page means three rows per page.
            Assert.Equal(3, Regex.Matches(WebUtility.HtmlDecode(list.Html), @"'Edit\$\d+'").Count);
            Assert.True(list.Has("'Page$2'"));
            var page2 = await b.PostBack(list, "GridView1", "Page$2");
            // The second page holds the rest up to three. A total of 4 gives 1 row; a total of 10
            // gives 3.
            Assert.Equal((int)Math.Min(3, total - 3), Regex.Matches(WebUtility.HtmlDecode(page2.Html), @"'Edit\$\d+'").Count);
        }
        finally { site.Exec("update BS_Config set ConfigValue=$1 where ConfigCode='C011'", old); }
    }

    [Fact]
    public async Task Add_SavesNameAndState()
    {
        var b = site.Admin();
        string name = SiteFixture.Unique("来源");
        var form = await b.Post(await b.Get("Admin/CustomerFrom.aspx"), "Button1");
        // In add mode the list grid is not rendered at all.
        Assert.False(form.Has("GridView1"));
        // The name is padded with spaces, yet the message and the stored row use it without them,
        // so the server trims the input.
        var added = await b.Post(form, "BT_Add", new() { ["TxtGradeName"] = " " + name + " ", ["DDLState"] = "N" });
        Assert.Contains($"添加客户来源成功[{name}]", added.Html);
        var row = site.Rows("select FromName,State,CreateUserID from CustomerFrom where FromName=$1", name).Single();
        Assert.Equal("N", row["State"]);
        // CreateUserID holds the numeric ID of the logged-in admin, not the login name.
        Assert.Equal(site.Scalar("select ID from BS_Admin where UserID='admin'"), row["CreateUserID"]);
        // Button2 returns from the form to the list, which must now show the new name in a cell.
        var list = await b.Post(added, "Button2");
        Assert.Contains($"<td>{name}</td>", list.Html);
    }

    [Fact]
    public async Task Add_RefusesEmptyLongTakenNameAndNoState()
    {
        var b = site.Admin();
        string taken = SiteFixture.Unique("来源");
        await Add(b, "CustomerFrom", new() { ["TxtGradeName"] = taken, ["DDLState"] = "Y" });
        // A name of only spaces counts as empty.
        Assert.Contains("请输入客户来源", (await Add(b, "CustomerFrom", new() { ["TxtGradeName"] = "  ", ["DDLState"] = "Y" })).Html);
        // Twenty-one characters is one more than the 20 the page allows.
        Assert.Contains("客户来源不得大于20字", (await Add(b, "CustomerFrom", new() { ["TxtGradeName"] = new string('长', 21), ["DDLState"] = "Y" })).Html);
        Assert.Contains($"客户来源[{taken}]已存在，不允许添加", (await Add(b, "CustomerFrom", new() { ["TxtGradeName"] = taken, ["DDLState"] = "Y" })).Html);
        string noState = SiteFixture.Unique("来源");
        // With no DDLState given, the form sends the select's preselected or first option, and the
        // page rejects that as a state value.
        Assert.Contains("状态值设定错误", (await Add(b, "CustomerFrom", new() { ["TxtGradeName"] = noState })).Html);
        // The refused adds created no rows: the taken name is still stored once and the stateless
        // one not at all.
        Assert.Equal(1L, site.Scalar("select count(*) from CustomerFrom where FromName=$1", taken));
        Assert.Equal(0L, site.Scalar("select count(*) from CustomerFrom where FromName=$1", noState));
    }

    [Fact]
    public async Task Edit_RenamesAndChangesState_RefusesTakenName()
    {
        var b = site.Admin();
        string name = SiteFixture.Unique("产品"), other = SiteFixture.Unique("产品"), renamed = SiteFixture.Unique("产品");
        await Add(b, "CustomerProduct", new() { ["TxtGradeName"] = name, ["DDLState"] = "Y" });
        await Add(b, "CustomerProduct", new() { ["TxtGradeName"] = other, ["DDLState"] = "Y" });
        var taken = await Edit(b, "CustomerProduct", name, new() { ["Name"] = other });
        Assert.Contains($"意向产品[{other}]重复，编辑失败", taken.Html);
        Assert.Contains("请输入意向产品", (await Edit(b, "CustomerProduct", name, new() { ["Name"] = " " })).Html);
        // Each Edit call finds the row again by its name; the two refused edits left that name
        // unchanged, so the row is still found.
        var saved = await Edit(b, "CustomerProduct", name, new() { ["Name"] = renamed, ["DDLState"] = "N" });
        Assert.Contains($"编辑意向产品成功[{renamed}]", saved.Html);
        Assert.Equal("N", site.Scalar("select State from CustomerProduct where ProductName=$1", renamed));
        Assert.Equal(0L, site.Scalar("select count(*) from CustomerProduct where ProductName=$1", name));
    }

    [Fact]
    public async Task Delete_AfterConfirm()
    {
        var b = site.Admin();
        string name = SiteFixture.Unique("户型");
        await Add(b, "HouseModel", new() { ["TxtGradeName"] = name, ["DDLState"] = "Y" });
        // FindRow is used here only to get the list page, so the delete link's confirm script can
        // be checked for the name.
        var (list, _) = await FindRow(b, "HouseModel", name);
        Assert.True(list.Has($"return confirm('你确认要删除房屋户型\"{name}\"吗?')"));
        var deleted = await Delete(b, "HouseModel", name);
        Assert.Contains($"刪除一个房屋户型成功[{name}]", deleted.Html);
        Assert.Equal(0L, site.Scalar("select count(*) from HouseModel where HouseModelName=$1", name));
    }

    [Fact]
    public async Task CustomerType_AttributeIsAddedShownAndEdited()
    {
        var b = site.Admin();
        string name = SiteFixture.Unique("类型");
        // The add form's attribute control is DDLAttribute, while the edit grid's is
        // DDLTypeAttribute.
        Assert.Contains("添加客户类型成功", (await Add(b, "CustomerType", new() { ["TxtGradeName"] = name, ["DDLAttribute"] = "safe", ["DDLState"] = "Y" })).Html);
        Assert.Equal("safe", site.Scalar("select TypeAttribute from CustomerType where TypeName=$1", name));
        var (list, _) = await FindRow(b, "CustomerType", name);
        // The stored value "safe" is shown in the grid as the label right after the name cell.
        Assert.Matches($"<td>{name}</td><td>封存</td>", list.Html);
        Assert.Contains($"编辑客户类型成功[{name}]", (await Edit(b, "CustomerType", name, new() { ["DDLTypeAttribute"] = "normal" })).Html);
        Assert.Equal("normal", site.Scalar("select TypeAttribute from CustomerType where TypeName=$1", name));
    }

    [Fact]
    public async Task DecorateProgress_HighestOrderIsTheFinalStage()
    {
        var b = site.Admin();
        // Scalar turns a NULL max on an empty table into null, which becomes 0 here. New orders
        // are then placed above every existing one.
        long max = (long)(site.Scalar("select max(FlowOrderID) from DecorateProgress") ?? 0L);
        string a = SiteFixture.Unique("进度"), c = SiteFixture.Unique("进度");
        string EndStage(string n) => (string)site.Scalar("select EndStage from DecorateProgress where DecorateProgressName=$1", n);
        await Add(b, "DecorateProgress", new() { ["TxtGradeName"] = a, ["TxtFlowOrderID"] = (max + 1).ToString(), ["DDLState"] = "Y" });
        // A stage added above the current maximum becomes the only stage marked final.
        Assert.Equal("Y", EndStage(a));
        await Add(b, "DecorateProgress", new() { ["TxtGradeName"] = c, ["TxtFlowOrderID"] = (max + 2).ToString(), ["DDLState"] = "Y" });
        // Adding c above a moves the final mark to c and clears it on a.
        Assert.Equal(("N", "Y"), (EndStage(a), EndStage(c)));
        Assert.Contains($"编辑装修进度成功[{a}]", (await Edit(b, "DecorateProgress", a, new() { ["FlowOrderID"] = (max + 3).ToString() })).Html);
        // Raising a's order past c's moves the final mark back to a.
        Assert.Equal(("Y", "N"), (EndStage(a), EndStage(c)));
        Assert.Contains($"刪除一个装修进度成功[{a}]", (await Delete(b, "DecorateProgress", a)).Html);
        Assert.Equal("Y", EndStage(c));
        // After the final stage is deleted, the highest remaining one, c, takes the mark, and
        // exactly one row in the table is final.
        Assert.Equal(1L, site.Scalar("select count(*) from DecorateProgress where EndStage='Y'"));
    }

    [Fact]
    public async Task FollowStage_OrderMustBeShortNumericAndFree()
    {
        var b = site.Admin();
        long max = (long)(site.Scalar("select max(FlowOrderID) from FollowStage") ?? 0L);
        string a = SiteFixture.Unique("阶段"), c = SiteFixture.Unique("阶段");
        Task<WebPage> AddStage(string n, string order) => Add(b, "FollowStage", new() { ["TxtGradeName"] = n, ["TxtFlowOrderID"] = order, ["DDLState"] = "Y" });
        // Five digits is rejected as too large, and in the next line letters are rejected as not
        // numeric.
        Assert.Contains("排序ID太大", (await AddStage(a, "12345")).Html);
        Assert.Contains("排序ID必须为数字", (await AddStage(a, "abc")).Html);
        Assert.Contains($"添加跟进阶段成功[{a}]", (await AddStage(a, (max + 1).ToString())).Html);
        Assert.Contains($"排序ID[{max + 1}]已存在，不允许添加", (await AddStage(c, (max + 1).ToString())).Html);
        await AddStage(c, (max + 2).ToString());
        Assert.Contains($"排序ID[{max + 1}]重复，编辑失败", (await Edit(b, "FollowStage", c, new() { ["FlowOrderID"] = (max + 1).ToString() })).Html);
        Assert.Contains($"编辑跟进阶段成功[{c}]", (await Edit(b, "FollowStage", c, new() { ["FlowOrderID"] = (max + 3).ToString() })).Html);
        // Scalar returns the stored order as a long, so it compares equal to max + 3.
        Assert.Equal(max + 3, site.Scalar("select FlowOrderID from FollowStage where FollowStageName=$1", c));
    }

    [Fact]
    public async Task Delete_InUseByActiveCustomer_IsRefused()
    {
        var b = site.Admin();
        string from = SiteFixture.Unique("来源"), property = SiteFixture.Unique("性质");
        await Add(b, "CustomerFrom", new() { ["TxtGradeName"] = from, ["DDLState"] = "Y" });
        await Add(b, "HouseProperty", new() { ["TxtGradeName"] = property, ["DDLState"] = "Y" });
        var fromID = site.Scalar("select CustFromID from CustomerFrom where FromName=$1", from);
        var propertyID = site.Scalar("select HousePropertyID from HouseProperty where HousePropertyName=$1", property);
        // A random ID from a high range, so this hand-made customer is unlikely to share an ID
        // with rows already in the database.
        long customerID = Random.Shared.NextInt64(9_000_000_000_000_000, 9_100_000_000_000_000);
        // An active customer (State 'Y') that points at the new source ties that source to
        // customer data.
        site.Exec("insert into Customer(CustomerID,CustTrans,CustName,CustAddress,CustPhone,CustFromID,CustTypeID,CustProductID,CustBirth," +
                  "CurrentDays,CycleDays,DelayDays,IsDayStart,BelongUserID,State) values($1,1,'客户','地址','1',$2,0,0,'1900-01-01',0,0,0,'N',0,'Y')",
                  customerID, fromID);
        // A follow record on the same customer points at the new property, tying the property to
        // the customer through CustomerFollow.
        site.Exec("insert into CustomerFollow(CustFollID,CustomerID,CFTrans,CFProperty,CFTranType) values($1,$1,1,$2,'ADD')", customerID, propertyID);

        Assert.Contains($"刪除一个客户来源失败[{from}],其下有客户资料", (await Delete(b, "CustomerFrom", from)).Html);
        Assert.Contains($"刪除一个房屋性质失败[{property}],其下有客户资料", (await Delete(b, "HouseProperty", property)).Html);

        // Once the customer is made inactive, both deletes succeed, so only active customers block
        // them.
        site.Exec("update Customer set State='N' where CustomerID=$1", customerID);
        Assert.Contains($"刪除一个客户来源成功[{from}]", (await Delete(b, "CustomerFrom", from)).Html);
        Assert.Contains($"刪除一个房屋性质成功[{property}]", (await Delete(b, "HouseProperty", property)).Html);
        // The hand-inserted rows are removed after the lookups they pointed at are gone.
        site.Exec("delete from CustomerFollow where CustomerID=$1", customerID);
        site.Exec("delete from Customer where CustomerID=$1", customerID);
    }
}
