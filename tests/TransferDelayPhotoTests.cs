// Transfers of customers between users, delay requests and their sign-off, customer photos (issue 8).
using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Elrorex.Tests;

/// <summary>
/// Drives the site through logged-in Browser sessions, posting ASP.NET forms by control name, and
/// checks both the returned HTML and the database rows through the shared SiteFixture. Each test
/// makes fresh users with NewUser and customers with NewCustomer, names them with
/// SiteFixture.Unique, and finds table rows by that text. Transfer and Delay tick customers on a
/// list page, open a panel and submit it. The receiver, an admin or the sender then acts on the
/// stored request, whose customers are linked through ChangeSetItem rows. Png and JpegSize build
/// and read pictures by hand for the photo upload tests.
/// </summary>
[Collection("site")]
public class TransferDelayPhotoTests
{
    /// <summary>
    /// Collection fixture: xUnit creates it once for the "site" collection and passes it to each
    /// class in it, and tests in one collection run one at a time.
    /// </summary>
    readonly SiteFixture site;
    public TransferDelayPhotoTests(SiteFixture site) => this.site = site;

    /// <summary>
    /// Used only for phone numbers. Next(10_000_000, 99_999_999) excludes its upper bound, so "139"
    /// plus eight digits gives an 11-digit number from 13910000000 to 13999999998.
    /// </summary>
    static readonly Random random = new();
    /// <summary>
    /// Fixed IDs for the lookup rows NewCustomer inserts; the customer form posts these IDs as its
    /// drop-down values.
    /// </summary>
    const long FromID = 815000001, TypeID = 815000002, ProductID = 815000003, AdminRole = 2015122400000008;


    // A customer of the user, added through Admin/MyCustomer.aspx (lookup rows are test data).
    async Task<long> NewCustomer(Browser b, string name)
    {
        // insert or ignore skips a row that conflicts with an existing one, so repeated calls with
        // these fixed IDs do not fail.
        site.Exec("insert or ignore into CustomerFrom(CustFromID,FromName,State) values($1,'转交测试来源','Y')", FromID);
        site.Exec("insert or ignore into CustomerType(CustomerTypeID,TypeName,TypeAttribute,State) values($1,'转交测试类型','normal','Y')", TypeID);
        site.Exec("insert or ignore into CustomerProduct(CustomerProductID,ProductName,State) values($1,'转交测试产品','Y')", ProductID);
        // BtMenuAdd only opens the add panel. The filled fields are posted from that panel page
        // with BT_Add, and the drop-downs carry the lookup IDs inserted just above.
        var form = await b.Post(await b.Get("Admin/MyCustomer.aspx"), "BtMenuAdd");
        var added = await b.Post(form, "BT_Add", new()
        {
            ["TxtCustName_Add"] = name, ["TxtCustPhone_Add"] = "139" + random.Next(10_000_000, 99_999_999), ["TxtCustAddress_Add"] = "测试路1号",
            ["DDLFromID_Add"] = FromID.ToString(), ["DDLTypeID_Add"] = TypeID.ToString(), ["DDLProductID_Add"] = ProductID.ToString(),
        });
        // The page echoes the name in its success message; a failure here stops the test before
        // the lookup below.
        Assert.Contains($"添加客户资料成功[{name}]", added.Html);
        // Names come from SiteFixture.Unique, so the name finds this customer's row; the scalar is
        // cast to long for the caller.
        return (long)site.Scalar("select CustomerID from Customer where CustName=$1", name);
    }

    // The full name of a control in the table row that shows text (e.g. a row's check box or button).
    static string InRow(WebPage p, string text, string id)
    {
        // Splitting on "<tr" gives roughly one piece per table row. Single demands exactly one
        // piece that holds both the text and a control whose name ends in "$id", and throws if
        // none or several match, for example when the text appears in two rows.
        var row = Regex.Split(p.Html, "<tr").Single(r => r.Contains(text) && r.Contains("$" + id + "\""));
        // The regex captures the whole name attribute ending in "$" + id, the form ASP.NET gives
        // controls inside naming containers. HtmlDecode turns entities in the attribute back into
        // the name the server expects as a post key.
        return WebUtility.HtmlDecode(Regex.Match(row, @"name=""([^""]*\$" + id + @")""").Groups[1].Value);
    }

    /// <summary>
    /// The script fragment a view button's reply holds, opening ViewCustomer.aspx for that ID;
    /// tests search the reply for it.
    /// </summary>
    static string Open(long customerId) => $"window.open(\"../Public/ViewCustomer.aspx?ID={customerId}\"";

    // Ticks the customers on TransMyCustomer, opens the transfer panel and sends them to the receiver.
    async Task<WebPage> Transfer(Browser b, long toId, string note, params string[] names)
    {
        // The list is fetched fresh so its check box names match the current rows.
        var list = await b.Get("Admin/TransMyCustomer.aspx");
        // Each ticked customer's check box name maps to "on", the value a browser posts for a
        // checked box without a value attribute. ToDictionary throws if a name is given twice.
        var panel = await b.Post(list, "BtMenuTrans", names.ToDictionary(n => InRow(list, n, "CheckSelect"), _ => "on"));
        // The panel must list every ticked customer before the transfer is confirmed.
        foreach (var n in names) Assert.True(panel.Has(n));
        // DDLUserID_C picks the receiving user. The reply is returned unchecked, so callers can
        // assert either success or a refusal.
        return await b.Post(panel, "BT_Trans_C", new() { ["DDLUserID_C"] = toId.ToString(), ["TxtCustomerTransName_C"] = note });
    }

    // Ticks the customers on DelayMyCustomer and asks for more days.
    async Task<WebPage> Delay(Browser b, string days, string note, params string[] names)
    {
        var list = await b.Get("Admin/DelayMyCustomer.aspx");
        // Ticks rows the same way as Transfer. Days stays a string so tests can post an empty
        // value and reach the server's check.
        var panel = await b.Post(list, "BtMenuTrans", names.ToDictionary(n => InRow(list, n, "CheckSelect"), _ => "on"));
        return await b.Post(panel, "BT_Trans_C", new() { ["TxtDelayDays"] = days, ["TxtCustomerTransName_C"] = note });
    }

    [Fact]
    public async Task Transfer_TickedCustomersAreSentAndLeaveTheList()
    {
        // NewUser gives login details and the user ID; As logs a Browser in with them.
        var (a, aId) = site.NewUser();
        var (_, bId) = site.NewUser();
        var sale = site.As(a);
        string c1 = SiteFixture.Unique("转客"), c2 = SiteFixture.Unique("转客"), note = SiteFixture.Unique("离职交接");
        long id1 = await NewCustomer(sale, c1);
        await NewCustomer(sale, c2);
        var list = await sale.Get("Admin/TransMyCustomer.aspx");
        // Clicking the row's view button on the transfer list must answer with the script that
        // opens this customer.
        Assert.Contains(Open(id1), (await sale.Post(list, InRow(list, c1, "BtView"))).Html);

        // Posting the menu button with nothing ticked is refused with a prompt instead of opening
        // the panel.
        Assert.Contains("请勾选需要转交的客户", (await sale.Post(list, "BtMenuTrans")).Html);
        var sent = await Transfer(sale, bId, note, c1);
        Assert.Contains("共计[1]个客户转交申请成功", sent.Html);
        // One CustomerTrans row per request holds the sender in CreateUserID and the receiver in
        // ChangeUserID. CheckState is N while waiting, and TransType is C for a request made from
        // ticked rows.
        var trans = site.Rows("select * from CustomerTrans where CustomerTransName=$1", note).Single();
        Assert.Equal((aId, bId, "N", "C"), ((long)trans["CreateUserID"], (long)trans["ChangeUserID"], trans["CheckState"], trans["TransType"]));
        // ChangeSetItem ties the request to its customers: ChangeSetID is the CustomerTransID and
        // ItemID is the customer.
        Assert.Equal(id1, site.Scalar("select ItemID from ChangeSetItem where ChangeSetID=$1 and State='Y'", trans["CustomerTransID"]));

        // A customer with a pending transfer drops off the sender's list, while the unticked one
        // stays.
        list = await sale.Get("Admin/TransMyCustomer.aspx");
        Assert.False(list.Has(c1));
        Assert.True(list.Has(c2));
    }

    [Fact]
    public async Task Transfer_SalerSendsAllActiveCustomers()
    {
        var (a, _) = site.NewUser();
        var (_, bId) = site.NewUser();
        var sale = site.As(a);
        string note = SiteFixture.Unique("全部转交");
        await NewCustomer(sale, SiteFixture.Unique("全转"));
        await NewCustomer(sale, SiteFixture.Unique("全转"));
        // BtMenuTransAll opens the panel for all of the user's customers at once, without ticking.
        var panel = await sale.Post(await sale.Get("Admin/TransMyCustomer.aspx"), "BtMenuTransAll");
        // The count label must show 2, the two customers just made for this new user.
        Assert.Matches(@"LabCustCount"">2<", panel.Html);
        // A missing note is refused. The same panel page is then posted again with the note.
        Assert.Contains("请输入转交说明内容", (await sale.Post(panel, "BT_Trans_P", new() { ["DDLUserID_P"] = bId.ToString() })).Html);
        var sent = await sale.Post(panel, "BT_Trans_P", new() { ["DDLUserID_P"] = bId.ToString(), ["TxtCustomerTransName_P"] = note });
        Assert.Contains("共计[2]个客户转交申请成功", sent.Html);
        // The all-customers panel stores TransType P, unlike the C of ticked transfers.
        var transId = site.Scalar("select CustomerTransID from CustomerTrans where CustomerTransName=$1 and TransType='P' and CheckState='N'", note);
        // Both customers are linked to the one request.
        Assert.Equal(2L, site.Scalar("select count(*) from ChangeSetItem where ChangeSetID=$1", transId));
        // After the transfer the sender has no customers left to list.
        Assert.Contains("当前查询无客户", (await sale.Get("Admin/TransMyCustomer.aspx")).Html);
    }

    [Fact]
    public async Task Receive_AcceptedCustomersBecomeTheReceivers()
    {
        var (a, _) = site.NewUser();
        var (b, bId) = site.NewUser();
        string c1 = SiteFixture.Unique("收客"), note = SiteFixture.Unique("接收测试");
        long id1 = await NewCustomer(site.As(a), c1);
        // The sender's Browser is a separate login from the receiver's below.
        await Transfer(site.As(a), bId, note, c1);

        var receiver = site.As(b);
        var list = await receiver.Get("Admin/ApplyCustomer.aspx");
        Assert.Contains("当前查询共有接收记录：1", list.Html);
        // The request's row is found by its note text.
        var open = await receiver.Post(list, InRow(list, note, "BtOpen"));
        Assert.Contains("接收客户资料", open.Html);
        Assert.True(open.Has(c1));
        Assert.Contains(Open(id1), (await receiver.Post(open, InRow(open, c1, "BtView"))).Html);
        // BT_Apply accepts every customer in the opened request; no check boxes are posted.
        var done = await receiver.Post(open, "BT_Apply");
        Assert.Contains("共计[1]个客户接收成功", done.Html);

        // Acceptance moves ownership to the receiver, sets CustTrans to 2 and writes a
        // CustomerFollow row with CFTrans 2 and type TRAN.
        var cust = site.Rows("select BelongUserID,CustTrans from Customer where CustomerID=$1", id1).Single();
        Assert.Equal((bId, 2L), ((long)cust["BelongUserID"], (long)cust["CustTrans"]));
        Assert.Equal("TRAN", site.Scalar("select CFTranType from CustomerFollow where CustomerID=$1 and CFTrans=2", id1));
        // The request is marked Y and leaves the receiver's pending list.
        Assert.Equal("Y", site.Scalar("select CheckState from CustomerTrans where CustomerTransName=$1", note));
        Assert.Contains("当前查询无接收记录", (await receiver.Get("Admin/ApplyCustomer.aspx")).Html);
    }

    [Fact]
    public async Task TransferHistory_ListsSentAndReceived_SenderCancelsTickedCustomers()
    {
        var (a, _) = site.NewUser();
        var (b, bId) = site.NewUser();
        var sale = site.As(a);
        string c1 = SiteFixture.Unique("史客"), c2 = SiteFixture.Unique("史客"), note = SiteFixture.Unique("转交记录");
        long id1 = await NewCustomer(sale, c1);
        await NewCustomer(sale, c2);
        // Both customers go in one request, so each history page counts one record.
        await Transfer(sale, bId, note, c1, c2);

        var received = await site.As(b).Get("Admin/HistoryTrans.aspx");
        // The receiver's history lists received records once DDLTransType is set to ChangeUser.
        received = await site.As(b).Post(received, "BtSearch", new() { ["DDLTransType"] = "ChangeUser" });
        Assert.Contains("当前查询共有接收记录：1", received.Html);

        var list = await sale.Get("Admin/HistoryTrans.aspx");
        // The sender's history shows sent records without any search.
        Assert.Contains("当前查询共有转交记录：1", list.Html);
        var open = await sale.Post(list, InRow(list, note, "BtOpen"));
        Assert.Contains(Open(id1), (await sale.Post(open, InRow(open, c1, "BtView"))).Html);
        // Only c1 is ticked. The reply reports two customers in the request and one cancelled, and
        // the request stays pending at N.
        var once = await sale.Post(open, "BT_UnApply", new() { [InRow(open, c1, "CheckSelect")] = "on" });
        Assert.Contains("共计[2]个客户,[1]个客户取消成功", once.Html);
        Assert.Equal("N", site.Scalar("select CheckState from CustomerTrans where CustomerTransName=$1", note));
        // Posted from the reply page, which carries the remaining row. Cancelling the last
        // customer moves the request to C.
        var twice = await sale.Post(once, "BT_UnApply", new() { [InRow(once, c2, "CheckSelect")] = "on" });
        Assert.Contains("个客户取消成功", twice.Html);
        Assert.Equal("C", site.Scalar("select CheckState from CustomerTrans where CustomerTransName=$1", note));
        // A cancelled customer is back on the sender's transfer list.
        Assert.True((await sale.Get("Admin/TransMyCustomer.aspx")).Has(c1));
    }

    [Fact]
    public async Task CancelledTransfer_ChangesNoOwner()
    {
        var (a, aId) = site.NewUser();
        var (b, bId) = site.NewUser();
        var sale = site.As(a);
        string c1 = SiteFixture.Unique("撤客"), note = SiteFixture.Unique("撤回");
        long id1 = await NewCustomer(sale, c1);
        await Transfer(sale, bId, note, c1);
        var list = await sale.Get("Admin/HistoryTrans.aspx");
        var open = await sale.Post(list, InRow(list, note, "BtOpen"));
        // The request's only customer is cancelled, so the whole request ends.
        Assert.Contains("共计[1]个客户取消成功", (await sale.Post(open, "BT_UnApply", new() { [InRow(open, c1, "CheckSelect")] = "on" })).Html);

        Assert.Contains("当前查询无接收记录", (await site.As(b).Get("Admin/ApplyCustomer.aspx")).Html);
        var cust = site.Rows("select BelongUserID,CustTrans from Customer where CustomerID=$1", id1).Single();
        // The owner stays the sender, and CustTrans is 1 after the cancel, unlike the 2 set on
        // acceptance.
        Assert.Equal((aId, 1L), ((long)cust["BelongUserID"], (long)cust["CustTrans"]));
    }

    [Fact]
    public async Task Delay_TickedCustomersAskForDays_OrAll_ChecksRefuseMissingDaysOrNote()
    {
        var (a, _) = site.NewUser();
        var sale = site.As(a);
        string c1 = SiteFixture.Unique("延客"), c2 = SiteFixture.Unique("延客"), note = SiteFixture.Unique("客户出差");
        long id1 = await NewCustomer(sale, c1);
        await NewCustomer(sale, c2);
        var list = await sale.Get("Admin/DelayMyCustomer.aspx");
        Assert.Contains(Open(id1), (await sale.Post(list, InRow(list, c1, "BtView"))).Html);

        // Checks run in order: empty days first, then an empty note, and a third post with both is
        // accepted. The two refused posts must leave no row with this note, or Single below
        // throws.
        Assert.Contains("请输入延期天数", (await Delay(sale, "", note, c1)).Html);
        Assert.Contains("请输入延期说明内容", (await Delay(sale, "5", "", c1)).Html);
        Assert.Contains("共计[1]个客户延期申请成功", (await Delay(sale, "5", note, c1)).Html);
        // The request stores the days as a number with CheckState N and is linked to c1 through
        // ChangeSetItem, like a transfer.
        var dd = site.Rows("select DelayDayID,DelayDays,CheckState from DelayDay where DelayDayName=$1", note).Single();
        Assert.Equal((5L, "N"), ((long)dd["DelayDays"], dd["CheckState"]));
        Assert.Equal(id1, site.Scalar("select ItemID from ChangeSetItem where ChangeSetID=$1", dd["DelayDayID"]));

        string allNote = SiteFixture.Unique("全部延期");
        var panel = await sale.Post(await sale.Get("Admin/DelayMyCustomer.aspx"), "BtMenuTransAll");
        Assert.Matches(@"LabCustCount"">2<", panel.Html);
        // Missing days are refused on the all-customers panel too.
        Assert.Contains("请输入延期天数", (await sale.Post(panel, "BT_Trans_P", new() { ["TxtCustomerTransName_P"] = allNote })).Html);
        var all = await sale.Post(panel, "BT_Trans_P", new() { ["TxtDelayDays_P"] = "3", ["TxtCustomerTransName_P"] = allNote });
        // The reply counts two customers but one request made; c1 already has the pending request
        // from above. The new DelayDay row holds 3 days.
        Assert.Contains("共计[2]个客户,[1]个客户延期申请成功", all.Html);
        Assert.Equal(3L, site.Scalar("select DelayDays from DelayDay where DelayDayName=$1", allNote));
    }

    async Task<WebPage> OpenDelayForSignOff(Browser admin, string note)
    {
        // The admin list of delay requests. The row is found by the request's note and opened for
        // sign-off.
        var list = await admin.Get("Admin/BS_ApplyDelay.aspx");
        var open = await admin.Post(list, InRow(list, note, "BtOpen"));
        Assert.Contains("明细资料", open.Html);
        return open;
    }

    [Fact]
    public async Task SignOff_ApprovedDelayGrowsEveryActiveCustomersCycle()
    {
        var (a, _) = site.NewUser();
        var sale = site.As(a);
        string c1 = SiteFixture.Unique("签客"), note = SiteFixture.Unique("签核通过");
        long id1 = await NewCustomer(sale, c1);
        await Delay(sale, "5", note, c1);
        // CurrentDays is read after the request but before sign-off, so the check below sees only
        // what approval adds.
        long days = (long)site.Scalar("select CurrentDays from Customer where CustomerID=$1", id1);

        var admin = site.Admin();
        var open = await OpenDelayForSignOff(admin, note);
        Assert.Contains(Open(id1), (await admin.Post(open, InRow(open, c1, "BtView"))).Html);
        // BT_Apply approves with no remark posted.
        Assert.Contains("共计[1]个客户延期成功", (await admin.Post(open, "BT_Apply")).Html);

        var cust = site.Rows("select CurrentDays,DelayDays,CustTrans from Customer where CustomerID=$1", id1).Single();
        // Approval adds the requested days: for example, CurrentDays 30 becomes 35. DelayDays is
        // set to 5 and CustTrans to 2.
        Assert.Equal((days + 5, 5L, 2L), ((long)cust["CurrentDays"], (long)cust["DelayDays"], (long)cust["CustTrans"]));
        Assert.Equal("DLAY", site.Scalar("select CFTranType from CustomerFollow where CustomerID=$1 and CFTrans=2", id1));
        var dd = site.Rows("select CheckState,ChangeRemark,ChangeUserID from DelayDay where DelayDayName=$1", note).Single();
        // With no remark posted, the stored remark is the fixed approval text.
        Assert.Equal(("Y", "同意"), (dd["CheckState"], dd["ChangeRemark"]));
        // ChangeUserID holds the approving admin's BS_Admin.ID, not the UserID.
        Assert.Equal(site.Scalar("select ID from BS_Admin where UserID=$1", SiteFixture.AdminUserID), dd["ChangeUserID"]);
    }

    [Fact]
    public async Task SignOff_RejectNeedsARemarkAndChangesNoCycle()
    {
        var (a, _) = site.NewUser();
        var sale = site.As(a);
        string c1 = SiteFixture.Unique("拒客"), note = SiteFixture.Unique("签核拒绝");
        long id1 = await NewCustomer(sale, c1);
        await Delay(sale, "7", note, c1);
        // Snapshot of the cycle fields before any sign-off, compared whole at the end.
        var before = site.Rows("select CurrentDays,DelayDays,CustTrans from Customer where CustomerID=$1", id1).Single();

        var admin = site.Admin();
        var open = await OpenDelayForSignOff(admin, note);
        // A reject with an empty remark is refused and leaves the request at N. The same open page
        // is then posted again with a remark.
        Assert.Contains("拒绝必须输入签核备注", (await admin.Post(open, "BT_UnApply", new() { ["TxtChangeRemark"] = "" })).Html);
        Assert.Equal("N", site.Scalar("select CheckState from DelayDay where DelayDayName=$1", note));
        Assert.Contains("共计[1]个客户拒绝延期成功", (await admin.Post(open, "BT_UnApply", new() { ["TxtChangeRemark"] = "资料不全" })).Html);

        var dd = site.Rows("select CheckState,ChangeRemark from DelayDay where DelayDayName=$1", note).Single();
        // A rejected request is marked R and keeps the remark.
        Assert.Equal(("R", "资料不全"), (dd["CheckState"], dd["ChangeRemark"]));
        var after = site.Rows("select CurrentDays,DelayDays,CustTrans from Customer where CustomerID=$1", id1).Single();
        Assert.Equal(before, after);
    }

    [Fact]
    public async Task DelayHistory_ListsMine_CancelsTickedCustomers()
    {
        var (a, _) = site.NewUser();
        var sale = site.As(a);
        string c1 = SiteFixture.Unique("撤延"), c2 = SiteFixture.Unique("撤延"), note = SiteFixture.Unique("延期记录");
        long id1 = await NewCustomer(sale, c1);
        await NewCustomer(sale, c2);
        await Delay(sale, "4", note, c1, c2);

        var list = await sale.Get("Admin/HistoryDelayDay.aspx");
        // Both customers are in one request, so one record is counted.
        Assert.Contains("当前查询共有延期申请记录：1", list.Html);
        var open = await sale.Post(list, InRow(list, note, "BtOpen"));
        Assert.Contains("明细资料(可勾选对应客户取消延期申请)", open.Html);
        Assert.Contains(Open(id1), (await sale.Post(open, InRow(open, c1, "BtView"))).Html);
        // Cancelling one of two customers reports both counts and keeps the request pending.
        var once = await sale.Post(open, "BT_UnApply", new() { [InRow(open, c1, "CheckSelect")] = "on" });
        Assert.Contains("共计[2]个客户,[1]个客户取消延期成功", once.Html);
        Assert.Equal("N", site.Scalar("select CheckState from DelayDay where DelayDayName=$1", note));
        await sale.Post(once, "BT_UnApply", new() { [InRow(once, c2, "CheckSelect")] = "on" });
        // Cancelling the last customer moves the request to C.
        Assert.Equal("C", site.Scalar("select CheckState from DelayDay where DelayDayName=$1", note));

        // a request whose customers are no longer active still opens, with no customer rows
        site.Exec("update Customer set State='N' where CustName in ($1,$2)", c1, c2);
        // The list is reloaded after the customers are made inactive; the row is still found by
        // its note.
        list = await sale.Get("Admin/HistoryDelayDay.aspx");
        open = await sale.Post(list, InRow(list, note, "BtOpen"));
        Assert.Contains("明细资料(可勾选对应客户取消延期申请)", open.Html);
        // The heading shows, but neither the customer row nor the failure text.
        Assert.False(open.Has(c1) || open.Has("操作失败"));
    }

    // A w x h PNG picture, written by hand (no imaging library on the test side).
    static byte[] Png(int w, int h)
    {
        // Four bytes, big-endian, the order PNG uses for lengths, sizes and CRCs.
        static byte[] Be(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        static uint Crc(IEnumerable<byte> data)
        {
            // CRC-32 with the reflected polynomial 0xEDB88320, as PNG requires: it starts at all
            // ones, shifts bit by bit and is inverted at the end.
            uint c = 0xFFFFFFFF;
            foreach (var b in data) { c ^= b; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; }
            return ~c;
        }
        static byte[] Chunk(string type, byte[] data)
        {
            // The CRC covers the type and data but not the length field.
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            return Be((uint)data.Length).Concat(body).Concat(Be(Crc(body))).ToArray();
        }
        var raw = new MemoryStream();
        // Each scanline starts with filter byte 0, followed by RGB triples: red is x, green is y,
        // both cut to a byte, and blue is 128. For 400 x 300 this is 300 x 1201 = 360,300 bytes.
        for (int y = 0; y < h; y++) { raw.WriteByte(0); for (int x = 0; x < w; x++) { raw.WriteByte((byte)x); raw.WriteByte((byte)y); raw.WriteByte(128); } }
        var z = new MemoryStream();
        // ZLibStream adds the zlib header and checksum IDAT needs. leaveOpen keeps z usable, and
        // disposing zs flushes it before z.ToArray().
        using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
        // IHDR holds width, height, bit depth 8 and colour type 2 (truecolour RGB), then
        // compression, filter and interlace, all 0.
        var ihdr = Be((uint)w).Concat(Be((uint)h)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray();
        // The eight-byte PNG signature, then IHDR, one IDAT and an empty IEND.
        return new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }.Concat(Chunk("IHDR", ihdr)).Concat(Chunk("IDAT", z.ToArray())).Concat(Chunk("IEND", Array.Empty<byte>())).ToArray();
    }

    // Width and height from a JPEG's start-of-frame marker.
    static (int w, int h) JpegSize(byte[] j)
    {
        // Starts at 2 to skip the SOI marker. Each step expects a marker FF xx at i, followed by a
        // two-byte big-endian length that counts itself but not the marker. The bound keeps i + 8
        // inside the array.
        for (int i = 2; i + 8 < j.Length;)
        {
            // SOF0, SOF1 and SOF2 hold the height at i+5..6 and the width at i+7..8; the tuple
            // puts them in (w, h) order.
            if (j[i + 1] is 0xC0 or 0xC1 or 0xC2) return ((j[i + 7] << 8) | j[i + 8], (j[i + 5] << 8) | j[i + 6]);
            // Any other segment is skipped: 2 marker bytes plus its length.
            i += 2 + ((j[i + 2] << 8) | j[i + 3]);
        }
        // Reached when the data ends without a frame header.
        throw new Exception("no JPEG frame");
    }

    async Task<WebPage> Upload(Browser b, string custName, string fileName, byte[] data, string detail)
    {
        // Opens the add panel, then searches by name. The search must find exactly one customer
        // before the picture is posted.
        var form = await b.Post(await b.Get("Admin/CustomerPhoto.aspx"), "BtMenuAdd");
        var found = await b.Post(form, "BtFindCustName", new() { ["TxtCustName_Add"] = custName });
        Assert.Contains($"找到包含内容({custName})的1个客户", found.Html);
        // The file goes in the FacePhoto_Edit field with its name, so the server gets the
        // extension as well as the bytes.
        return await b.Post(found, "BT_Add", new() { ["TxtPhotoDetail_Add"] = detail }, ("FacePhoto_Edit", fileName, data));
    }

    [Fact]
    public async Task Photos_UploadThumbnailGalleryAndDelete()
    {
        var (a, _) = site.NewUser();
        var sale = site.As(a);
        string c1 = SiteFixture.Unique("照客"), detail = SiteFixture.Unique("客厅");
        long id1 = await NewCustomer(sale, c1);
        Assert.Contains($"添加客户照片成功[{c1}]", (await Upload(sale, c1, "room.png", Png(400, 300), detail)).Html);
        var photo = site.Rows("select CustPhoID,PhotoFileName,PhotoThumbName from CustomerPhoto where CustomerID=$1", id1).Single();
        // Files are kept per customer under DataDir/site/CustomerPhoto/<id>, and the file names
        // are read from the row.
        string folder = Path.Combine(site.DataDir, "site", "CustomerPhoto", id1.ToString());
        string big = Path.Combine(folder, (string)photo["PhotoFileName"]), thumb = Path.Combine(folder, (string)photo["PhotoThumbName"]);
        Assert.True(File.Exists(big));
        // The thumbnail is a 150 x 150 JPEG even though the upload is 400 x 300.
        Assert.Equal((150, 150), JpegSize(File.ReadAllBytes(thumb)));

        var gallery = await sale.Get("Admin/CustomerPhoto.aspx");
        Assert.Contains("当前查询共有照片数：1", gallery.Html);
        // The detail text becomes the picture's title attribute in the gallery.
        Assert.Contains($"title='{detail}'", gallery.Html);
        Assert.Contains("DeletePhoto.aspx", gallery.Html);
        var byName = await sale.Post(gallery, "BtSearch", new() { ["TxtCustName_Find"] = c1 });
        Assert.Contains("当前查询共有照片数：1", byName.Html);
        // A name with an extra letter, and then a date range that the new upload falls outside of,
        // both find nothing.
        Assert.Contains("当前查询无照片", (await sale.Post(gallery, "BtSearch", new() { ["TxtCustName_Find"] = c1 + "x" })).Html);
        Assert.Contains("当前查询无照片", (await sale.Post(gallery, "BtSearch", new() { ["TxtDateStart"] = "2000-01-01", ["TxtDateEnd"] = "2000-01-31" })).Html);

        // the page's script posts only cpid to DeletePhoto.aspx
        using var http = new HttpClient(new HttpClientHandler { CookieContainer = sale.Cookies }) { BaseAddress = new Uri(site.BaseUrl) };
        // The HttpClient shares the Browser's cookie container, so the post runs as the same
        // logged-in user. Delete returns the raw reply body, a bare message.
        async Task<string> Delete(string cpid) =>
            await (await http.PostAsync("Admin/DeletePhoto.aspx", new FormUrlEncodedContent(new Dictionary<string, string> { ["cpid"] = cpid }))).Content.ReadAsStringAsync();
        // cpid 1 is expected to fail. The real ID then deletes the row and both files.
        Assert.Equal("删除照片失败", await Delete("1"));
        Assert.Equal("删除照片成功", await Delete(photo["CustPhoID"].ToString()));
        Assert.Equal(0L, site.Scalar("select count(*) from CustomerPhoto where CustomerID=$1", id1));
        Assert.False(File.Exists(big) || File.Exists(thumb));
        Assert.Contains("当前查询无照片", (await sale.Get("Admin/CustomerPhoto.aspx")).Html);
    }

    [Fact]
    public async Task Photos_WrongTypeIsRefused()
    {
        var (a, _) = site.NewUser();
        var sale = site.As(a);
        string c1 = SiteFixture.Unique("型客");
        long id1 = await NewCustomer(sale, c1);
        // A .txt name is refused, and so is a .jpg name whose bytes are not a picture.
        Assert.Contains("图片格式不正确", (await Upload(sale, c1, "a.txt", "not a picture"u8.ToArray(), "说明")).Html);
        Assert.Contains("图片格式不正确", (await Upload(sale, c1, "x.jpg", "not a picture"u8.ToArray(), "说明")).Html);
        Assert.Equal(0L, site.Scalar("select count(*) from CustomerPhoto where CustomerID=$1", id1));
        string folder = Path.Combine(site.DataDir, "site", "CustomerPhoto", id1.ToString());
        // The customer's folder may not exist; if it does, it must hold no files.
        Assert.Empty(Directory.Exists(folder) ? Directory.GetFiles(folder) : Array.Empty<string>());
    }
}
