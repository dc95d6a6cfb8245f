/*
 * Runs an admin page that lists customers, lets the user filter them and starts transfer requests
 * that hand customers to another user. Page_Load builds the filter lists once, then ShowData
 * builds a SQL string from the filters and binds the result to GridView1. Two transfer paths
 * switch the page between three panels. One copies the checked GridView1 rows into GridView2 for
 * BT_Trans_C_Click. The other loads every eligible customer of the session user into GridView3 for
 * BT_Trans_P_Click. Both write one ChangeSetItem row per customer that has no pending request,
 * then one CustomerTrans header that shares its ID with those rows.
 */
using Elrorex.App_Code;
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Elrorex
{
    /// <summary>
    /// Keeps no state of its own between requests. The grids, the count label and the list
    /// selections carry data from one postback to the next, so the transfer buttons work on
    /// whatever the previous step bound.
    /// </summary>
    public class TransMyCustomer : System.Web.UI.Page
    {
        protected Label LabMsg;
        protected Button BtMenuList;
        protected Button BtMenuTrans;
        protected Button BtMenuTransAll;
        protected TextBox TxtStartDate;
        protected TextBox TxtEndDate;
        protected DropDownList DDLCustomerType;
        protected DropDownList DDLDecorateProgress;
        protected DropDownList DDLFollowStage;
        protected DropDownList DDLUserID;
        protected TextBox TxtCustPhone_Find;
        protected Button BtSearch;
        /// <summary>
        /// PanelTransAll, PanelTrans and PanelData are the three views. The menu handlers make
        /// exactly one of them visible at a time.
        /// </summary>
        protected Panel PanelTransAll;
        protected DropDownList DDLUserID_P;
        protected Label LabCustCount;
        protected TextBox TxtCustomerTransName_P;
        protected GridView GridView3;
        protected Button BT_Trans_P;
        protected Panel PanelTrans;
        protected DropDownList DDLUserID_C;
        protected TextBox TxtCustomerTransName_C;
        protected GridView GridView2;
        protected Button BT_Trans_C;
        protected Panel PanelData;
        protected GridView GridView1;

        /// <summary>
        /// These helpers are created along with the page, and ASP.NET builds a new page object for
        /// each request, so nothing in them is shared across requests through these fields.
        /// </summary>
        ClassDatabase db = new ClassDatabase();
        CheckFunction cf = new CheckFunction();
        AccessRight ar = new AccessRight();
        AutoTransfer at = new AutoTransfer();
        /// <summary>
        /// Set on every request in Page_Load and left for the markup to read; it starts as an empty
        /// string.
        /// </summary>
        protected String PageIcon = "";

        /// <summary>
        /// Runs on every request. The right check and the icon lookup come before anything else,
        /// and the filter setup and first search happen only on the initial GET, so postbacks keep
        /// the user's filter choices.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            ar.AdminRight();
            this.PageIcon = ar.GetIconPath("admin");
            // On the first load, the lists must be filled before the search, because ShowData
            // reads their SelectedValue. PanelData is shown so the result grid is visible.
            if (!this.Page.IsPostBack)
            {
                InitGrade();
                PanelData.Visible = true;
                BtSearch_Click(sender, e);
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// O'Neil becomes O''Neil. Null becomes an empty string.
        /// </summary>
        private static String SqlText(String value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns a list value into a number before it is placed in SQL unquoted. Non-numeric text
        /// throws FormatException, which the callers' catch blocks turn into a page message.
        /// </summary>
        private static Int64 SqlId(String value)
        {
            return Int64.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the text with the current culture and rewrites it in a fixed yyyy-MM-dd HH:mm:ss
        /// form for the SQL literal. Text that does not parse throws, so callers check IsDate
        /// first.
        /// </summary>
        private static String SqlDate(String value)
        {
            return DateTime.Parse(value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Fills the filter controls. The date range defaults to the last 90 days up to today, on
        /// LastFollowDate.
        /// </summary>
        protected void InitGrade()
        {
            DateTime dt = DateTime.Now;
            TxtStartDate.Text = string.Format("{0:yyyy-MM-dd}", dt.AddDays(-90));
            TxtEndDate.Text = string.Format("{0:yyyy-MM-dd}", dt);

            // Only active progress steps are listed, in FlowOrderID order. Steps with EndStage 'Y'
            // get a suffix added to their display name, so end steps can be told apart in the
            // list.
            String StrSql = @"SELECT DecorateProgressID,
                            CASE EndStage WHEN 'Y' THEN DecorateProgressName+'(结束)' ELSE DecorateProgressName END AS DecorateProgressName 
                        FROM DecorateProgress
                        WHERE State='Y'
                        ORDER BY FlowOrderID";
            db.BindDDLBySql(DDLDecorateProgress, "ALL", "DecorateProgressID", "DecorateProgressName", StrSql);
            // Only active customer types whose TypeAttribute is 'normal' are offered, matching the
            // inner join on CustomerType in ShowData. Any other type would filter to an empty
            // result.
            db.BindDDLList(DDLCustomerType, "ALL", "CustomerType", "CustomerTypeID", "TypeName", "State='Y' and TypeAttribute='normal'", "TypeName");
            db.BindDDLList(DDLFollowStage, "ALL", "FollowStage", "FollowStageID", "FollowStageName", "State='Y'", "FlowOrderID");
            // Each active user's display name gets a role label chosen by AdminType. The list is
            // sorted by AdminType, then name, and the option value is the BS_Admin ID that
            // ShowData compares with c.BelongUserID.
            StrSql = @"SELECT ID,
                        CASE AdminType WHEN 'admin' THEN '管理员-' + UserName
                            WHEN 'checker' THEN '检查员-'+ UserName
                            WHEN 'saler' THEN '销售员-' + UserName
                            ELSE UserName 
                        END AS UserName 
                    FROM BS_Admin
                    WHERE State='Y'
                    ORDER BY AdminType,UserName";
            db.BindDDLBySql(DDLUserID, "ALL", "ID", "UserName", StrSql);
        }

        protected void BtSearch_Click(object sender, EventArgs e)
        {
            ShowData();
        }

        /// <summary>
        /// Builds one of two queries and binds the result to GridView1. With an empty phone box it
        /// lists customers that have no open transfer request. With a phone box it does a substring
        /// match capped at 100 rows and skips the open-request check. Both then add the same
        /// optional filters, the IsDayStart condition and an ordering by expiration date. Each
        /// pager and cancel event calls this method again, because the grid's data source is not
        /// kept across postbacks.
        /// </summary>
        protected void ShowData()
        {
            UserInfo user = ar.GetUserInfo();
            // Only users whose AdminType is exactly "saler" keep the transfer-all button. For
            // everyone else it is hidden again on every search.
            if (user.AdminType != "saler")
            {
                BtMenuTransAll.Visible = false;
            }

            // Any exception in building or running the query ends up in the catch below, including
            // a parse failure in SqlId or SqlDate. The grid is then left as it was.
            try
            {
                String SelectCustomerTypeID = DDLCustomerType.SelectedValue.ToString();
                String SelectDecorateProgressID = DDLDecorateProgress.SelectedValue.ToString();
                String SelectFollowStageID = DDLFollowStage.SelectedValue.ToString();
                String SelectPhone = TxtCustPhone_Find.Text.ToString();
                String SelectUserID = DDLUserID.SelectedValue.ToString();
                // Widens the day range to whole days. A start text in yyyy-MM-dd form gets
                // 00:00:00 and an end text gets 23:59:59, so customers followed up on the end day
                // itself are included.
                String SelectStartDate = TxtStartDate.Text.ToString() + " 00:00:00";
                String SelectEndDate = TxtEndDate.Text.ToString() + " 23:59:59";

                SelectPhone = cf.InitString(SelectPhone);
                StringBuilder sb = new StringBuilder();
                // Branches on the phone text after InitString has processed it. Only an exact
                // empty string selects the full list without a row cap.
                if (SelectPhone == "")
                {
                    // ExpirationDate is LastFollowDate plus CurrentDays days. ExpHour is the hours
                    // from that moment to now, so a negative value means not yet expired. For
                    // example, a follow-up 10 days ago with CurrentDays 7 gives about +72, while
                    // one 2 days ago with CurrentDays 7 gives about -120. The NOT EXISTS clause
                    // drops customers in an active CustomerTrans whose CheckState is not 'Y'.
                    sb.AppendFormat(@"SELECT c.CustomerID,c.CustName,c.CustAddress,cf.FromName,ct.TypeName,
                                            cp.ProductName,c.CustPhone,c.CustQQ,c.CustChat,ba.UserName,
                                            ISNULL(d.DecorateProgressName,'无') as DecorateProgressName,
                                            ISNULL(fs.FollowStageName,'无') as FollowStageName,
                                            CONVERT(VARCHAR,c.CreateDate,111) as CreateDate,
                                            CONVERT(VARCHAR,c.LastFollowDate,111) as LastFollowDate,
                                            CONVERT(VARCHAR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),111) as ExpirationDate,
                                            DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE()) as ExpHour
                                         FROM Customer c
                                            INNER JOIN CustomerFrom cf on cf.CustFromID=c.CustFromID AND cf.State='Y'
                                            INNER JOIN CustomerType ct on ct.CustomerTypeID=c.CustTypeID AND ct.State='Y' and ct.TypeAttribute='normal'
                                            INNER JOIN CustomerProduct cp on cp.CustomerProductID=c.CustProductID AND cp.State='Y'
                                            INNER JOIN BS_Admin ba on ba.ID=c.BelongUserID
                                            INNER JOIN CustomerFollow cfw on cfw.CustomerID=c.CustomerID and cfw.CFTrans=c.CustTrans
                                            LEFT JOIN DecorateProgress d on d.DecorateProgressID=cfw.CFDecorateProgress AND d.State='Y'
                                            LEFT JOIN FollowStage fs on fs.FollowStageID=cfw.CFStage AND fs.State='Y'
                                         WHERE c.State='Y' 
                                            and NOT EXISTS (
                                                select csi.ID from ChangeSetItem csi 
                                                INNER JOIN CustomerTrans ctn on ctn.CustomerTransID=csi.ChangeSetID
                                                WHERE csi.ItemID=c.CustomerID
                                                and ctn.State='Y' and ctn.CheckState<>'Y' and csi.State='Y') ", "xx");

                    // The range is applied only when both texts pass IsDate. If either text is
                    // invalid, the whole date filter is dropped rather than half of it.
                    if (cf.IsDate(SelectStartDate) && cf.IsDate(SelectEndDate))
                    {
                        sb.AppendFormat(" and c.LastFollowDate>='{0}' and c.LastFollowDate<='{1}' ", SqlDate(SelectStartDate), SqlDate(SelectEndDate));
                    }

                    // Users of the "saler" type see only customers whose BS_Admin.UserID matches
                    // the SessionAdmin value, and only those with a negative ExpHour. A saler
                    // therefore never sees expired customers here, and those rows are never
                    // painted red.
                    if (user.AdminType == "saler")
                    {
                        sb.AppendFormat(" and ba.UserID='{0}' and DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE())<0 ", ar.SessionAdmin());
                    }

                    // "ALL" is the sentinel value the lists get from InitGrade. Any other value
                    // must be numeric, or SqlId throws.
                    if (SelectCustomerTypeID != "ALL")
                    {
                        sb.AppendFormat(" and ct.CustomerTypeID={0} ", SqlId(SelectCustomerTypeID));
                    }

                    if (SelectDecorateProgressID != "ALL")
                    {
                        sb.AppendFormat(" and d.DecorateProgressID={0} ", SqlId(SelectDecorateProgressID));
                    }

                    if (SelectFollowStageID != "ALL")
                    {
                        sb.AppendFormat(" and fs.FollowStageID={0} ", SqlId(SelectFollowStageID));
                    }

                    if (SelectUserID != "ALL")
                    {
                        sb.AppendFormat(" and c.BelongUserID={0} ", SqlId(SelectUserID));
                    }
                }
                else
                {
                    // Clears the builder before the phone query, even though it is still empty
                    // here.
                    sb.Clear();
                    // The phone text is quote-doubled and placed between % signs, so any customer
                    // whose phone contains the digits matches. TOP 100 caps the rows, and the
                    // message below mentions that cap.
                    sb.AppendFormat(@"SELECT top 100 c.CustomerID,c.CustName,c.CustAddress,cf.FromName,ct.TypeName,
                                            cp.ProductName,c.CustPhone,c.CustQQ,c.CustChat,ba.UserName,
                                            ISNULL(d.DecorateProgressName,'无') as DecorateProgressName,
                                            ISNULL(fs.FollowStageName,'无') as FollowStageName,
                                            CONVERT(VARCHAR,c.CreateDate,111) as CreateDate,
                                            CONVERT(VARCHAR,c.LastFollowDate,111) as LastFollowDate,
                                            CONVERT(VARCHAR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),111) as ExpirationDate,
                                            DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE()) as ExpHour
                                         FROM Customer c
                                            INNER JOIN CustomerFrom cf on cf.CustFromID=c.CustFromID AND cf.State='Y'
                                            INNER JOIN CustomerType ct on ct.CustomerTypeID=c.CustTypeID AND ct.State='Y' and ct.TypeAttribute='normal'
                                            INNER JOIN CustomerProduct cp on cp.CustomerProductID=c.CustProductID AND cp.State='Y'
                                            INNER JOIN BS_Admin ba on ba.ID=c.BelongUserID
                                            INNER JOIN CustomerFollow cfw on cfw.CustomerID=c.CustomerID and cfw.CFTrans=c.CustTrans
                                            LEFT JOIN DecorateProgress d on d.DecorateProgressID=cfw.CFDecorateProgress AND d.State='Y'
                                            LEFT JOIN FollowStage fs on fs.FollowStageID=cfw.CFStage AND fs.State='Y'
                                         WHERE c.State='Y' and c.CustPhone like '%{0}%' ", SqlText(SelectPhone));

                    if (cf.IsDate(SelectStartDate) && cf.IsDate(SelectEndDate))
                    {
                        sb.AppendFormat(" and c.LastFollowDate>='{0}' and c.LastFollowDate<='{1}' ", SqlDate(SelectStartDate), SqlDate(SelectEndDate));
                    }

                    if (user.AdminType == "saler")
                    {
                        sb.AppendFormat(" and ba.UserID='{0}' and DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE())<0 ", ar.SessionAdmin());
                    }

                    if (SelectCustomerTypeID != "ALL")
                    {
                        sb.AppendFormat(" and ct.CustomerTypeID={0} ", SqlId(SelectCustomerTypeID));
                    }

                    if (SelectDecorateProgressID != "ALL")
                    {
                        sb.AppendFormat(" and d.DecorateProgressID={0} ", SqlId(SelectDecorateProgressID));
                    }

                    if (SelectFollowStageID != "ALL")
                    {
                        sb.AppendFormat(" and fs.FollowStageID={0} ", SqlId(SelectFollowStageID));
                    }

                    if (SelectUserID != "ALL")
                    {
                        sb.AppendFormat(" and c.BelongUserID={0} ", SqlId(SelectUserID));
                    }
                }
                // Appended after either branch, so both queries share this condition and the
                // ordering. Every earlier fragment begins with " and " and continues the WHERE
                // clause.
                sb.Append(" and c.IsDayStart='Y' ");
                // Sorts by expiration moment, oldest first, so the most overdue customers (largest
                // ExpHour) come first.
                sb.Append(" order by DATEADD(Day,c.CurrentDays,c.LastFollowDate) ");
                DataTable dt = db.SqlDataTable(sb.ToString());
                // The page size is set before binding so GridView1 can page through the table. The
                // message shows the full row count, not the size of the current page.
                if (dt.Rows.Count > 0)
                {
                    GridView1.PageSize = ar.GridViewPageSize();
                    GridView1.DataSource = dt;
                    GridView1.DataBind();
                    LabMsg.Text = "当前查询共有客户数：" + dt.Rows.Count + "，按姓名查询时最多显示100个";
                }
                else
                {
                    // DataSource is not set on this path. On a new request it is null, so the bind
                    // leaves the grid with no rows.
                    GridView1.DataBind();
                    LabMsg.Text = "当前查询无客户，请添加";
                }
            }
            catch (Exception ex)
            {
                // Puts the exception text in the label and registers a client call to
                // ChangeMsgClass with 'Danger'. The key is empty, so a second registration with
                // the same type and key in one request is not emitted again.
                LabMsg.Text = ex.Message;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        /// <summary>
        /// Leaves edit mode and rebinds, since the grid holds no data source across postbacks.
        /// </summary>
        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            GridView1.EditIndex = -1;
            ShowData();
        }

        /// <summary>
        /// The new page index has to be set before ShowData binds, or the old page would be shown
        /// again.
        /// </summary>
        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            GridView1.PageIndex = e.NewPageIndex;
            ShowData();
        }

        /// <summary>
        /// Reads the ExpHour value from cell 12 of each data row and paints rows with ExpHour 0 or
        /// more in red. Int32.Parse throws if that cell holds non-numeric text, such as an encoded
        /// blank.
        /// </summary>
        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)   //如果当前行为数据行
            {
                int ExpHour = Int32.Parse(e.Row.Cells[12].Text.ToString());
                if (ExpHour >= 0)
                {
                    e.Row.ForeColor = Color.Red;
                }
            }
        }

        /// <summary>
        /// Does the same as GridView1_RowDataBound, but for the transfer preview in GridView2,
        /// where ExpHour sits in cell 7.
        /// </summary>
        protected void GridView2_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)   //如果当前行为数据行
            {
                int ExpHour = Int32.Parse(e.Row.Cells[7].Text.ToString());
                if (ExpHour >= 0)
                {
                    e.Row.ForeColor = Color.Red;
                }
            }
        }

        /// <summary>
        /// Returns from either transfer view to the list. It refreshes the data and shows the
        /// filter controls that StyleEdit hid.
        /// </summary>
        protected void BtMenuList_Click(object sender, EventArgs e)
        {
            //显示列表
            PanelData.Visible = true;
            PanelTransAll.Visible = false;
            PanelTrans.Visible = false;
            ShowData();
            StyleList();
        }

        /// <summary>
        /// StyleList and StyleEdit toggle the same seven filter controls. They must stay in step,
        /// or a control hidden by one would never come back.
        /// </summary>
        protected void StyleList()
        {
            DDLCustomerType.Visible = true;
            DDLDecorateProgress.Visible = true;
            DDLFollowStage.Visible = true;
            TxtCustPhone_Find.Visible = true;
            TxtStartDate.Visible = true;
            TxtEndDate.Visible = true;
            DDLUserID.Visible = true;
        }

        protected void StyleEdit()
        {
            DDLCustomerType.Visible = false;
            DDLDecorateProgress.Visible = false;
            DDLFollowStage.Visible = false;
            TxtCustPhone_Find.Visible = false;
            TxtStartDate.Visible = false;
            TxtEndDate.Visible = false;
            DDLUserID.Visible = false;
        }

        /// <summary>
        /// Fills the target-user list for the selected-customers transfer. It uses the same query
        /// as the filter list, with "N" in place of "ALL".
        /// </summary>
        protected void InitDdlTransC()
        {
            String StrSql = @"SELECT ID,
                            CASE AdminType WHEN 'admin' THEN '管理员-' + UserName
                                WHEN 'checker' THEN '检查员-'+ UserName
                                WHEN 'saler' THEN '销售员-' + UserName
                                ELSE UserName 
                            END AS UserName 
                        FROM BS_Admin
                        WHERE State='Y'
                        ORDER BY AdminType,UserName";
            // With "N" BindDDLBySql inserts no first item, so the list holds only the users and
            // one of them is always chosen; SelectedValue is empty only when no user is active.
            db.BindDDLBySql(DDLUserID_C, "N", "ID", "UserName", StrSql);
        }

        /// <summary>
        /// Does the same as InitDdlTransC for the transfer-all view's list.
        /// </summary>
        protected void InitDdlTransP()
        {
            String StrSql = @"SELECT ID,
                            CASE AdminType WHEN 'admin' THEN '管理员-' + UserName
                                WHEN 'checker' THEN '检查员-'+ UserName
                                WHEN 'saler' THEN '销售员-' + UserName
                                ELSE UserName 
                            END AS UserName 
                        FROM BS_Admin
                        WHERE State='Y'
                        ORDER BY AdminType,UserName";
            db.BindDDLBySql(DDLUserID_P, "N", "ID", "UserName", StrSql);
        }

        /// <summary>
        /// Checks the target user and the note, then records a transfer request for the customers
        /// shown in GridView2. The rows and DataKeys come from the bind in BtMenuTrans_Click and
        /// must still be present on this postback. It fails if SelectUserID equals the ID returned
        /// for "admin". Checks stop at the first failure, and only that message is shown.
        /// </summary>
        protected void BT_Trans_C_Click(object sender, EventArgs e)
        {
            Boolean IsCheck = true;
            String CheckMsg = "";

            String SelectUserID = DDLUserID_C.SelectedValue.ToString();
            String TransName = cf.InitString(TxtCustomerTransName_C.Text.ToString());

            if (SelectUserID == "")
            {
                IsCheck = false;
                CheckMsg = "请选择要转交的销售员";
            }
            else if (SelectUserID.Equals(ar.GetIDByUserID("admin")))
            {
                IsCheck = false;
                CheckMsg = "无法转交给自己";
            }

            // The note is checked only after the user passes. Length is counted in characters
            // after InitString, and 100 is allowed while 101 is not.
            if (IsCheck)
            {
                if (cf.IsNullOrEmpty(TransName))
                {
                    IsCheck = false;
                    CheckMsg = "请输入转交说明内容";
                }
                else if (TransName.Length > 100)
                {
                    IsCheck = false;
                    CheckMsg = "转交说明内容不得大于100字";
                }
            }

            if (IsCheck)
            {
                try
                {
                    // The ID returned for "admin" is stored as CreateUserID. One TransID is drawn
                    // before the loop and shared by every item row and the header, which links
                    // them.
                    String TransUserID = ar.GetIDByUserID("admin");
                    Int64 TransID = at.AutoNewStrID();  //转交的主ID
                    Boolean IsTrans = false;    //处理需要转交的客户，是否有≥1个客户在转交流程中

                    int RecordCount = GridView2.Rows.Count;
                    int TransRecordCount = 0;
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < RecordCount; i++)
                    {
                        String CustomerID = GridView2.DataKeys[i].Value.ToString();
                        // The customer ID from DataKeys is joined into the check query without
                        // quotes. The check looks only for requests with CheckState 'N', while the
                        // list query excludes any CheckState other than 'Y'.
                        String StrSqlChk = @"select ct.CustomerTransID from CustomerTrans ct
                                    inner join ChangeSetItem csi on csi.ChangeSetID=ct.CustomerTransID
                                    where ct.State='Y' and ct.CheckState='N' and csi.State='Y' and csi.ItemID=" + CustomerID;
                        // A customer already in an open request is skipped and not counted, so
                        // each customer gets at most one new item per click.
                        if (!db.IsExistInTable(StrSqlChk))
                        {
                            sb.Clear();
                            sb.AppendFormat(" insert into ChangeSetItem(ID,ChangeSetID,ItemID,State)");
                            sb.AppendFormat(" values({0},{1},{2},'Y') ", at.AutoNewStrID(), TransID, CustomerID);
                            db.ExcuteCommandSql(sb.ToString());
                            IsTrans = true;
                            TransRecordCount += 1;
                        }
                    }

                    // The header is written only after at least one item. If every customer was
                    // skipped, nothing is written and the note is cleared anyway.
                    if (IsTrans)
                    {
                        sb.Clear();
                        sb.AppendFormat(" insert into CustomerTrans(CustomerTransID,CustomerTransName");
                        sb.AppendFormat(@"
                                            ,CreateUserID,State
                                            ,TransType,ChangeUserID
                                            ,CheckState)");
                        // The note is quote-doubled because it goes inside a quoted literal. The
                        // target user is parsed to a number before it is written unquoted into
                        // ChangeUserID. TransType 'C' marks a request made from the
                        // selected-customers view, and CheckState starts as 'N'.
                        sb.AppendFormat(" values({0},'{1}' ", TransID, SqlText(TransName));
                        sb.AppendFormat(" ,'{0}','{1}' ", TransUserID, "Y");
                        sb.AppendFormat(" ,'{0}',{1} ", "C", SqlId(SelectUserID));
                        sb.AppendFormat(" ,'{0}' )", "N");
                        db.ExcuteCommandSql(sb.ToString());

                        // Compares the rows offered with the items written. For example, 5 rows
                        // with 2 already pending gives the partial message with the counts 5 and
                        // 3.
                        if (TransRecordCount >= RecordCount)
                        {
                            LabMsg.Text = "共计[" + RecordCount + "]个客户转交申请成功";
                        }
                        else
                        {
                            LabMsg.Text = "共计[" + RecordCount + "]个客户,仅[" + TransRecordCount + "]个客户转交申请成功(部分客户有转交记录但尚未接收)";
                        }
                        TxtCustomerTransName_C.Text = "";
                    }
                    else
                    {
                        LabMsg.Text = "客户转交申请失败,以下所有客户已有转交记录";
                        TxtCustomerTransName_C.Text = "";
                    }
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "客户转交申请失败" + ex.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = CheckMsg;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        /// <summary>
        /// Copies the checked GridView1 rows into a new DataTable for GridView2. Only the rows on
        /// the current page exist in GridView1.Rows, so checks on other pages are not carried over.
        /// </summary>
        protected void BtMenuTrans_Click(object sender, EventArgs e)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("CustomerID", System.Type.GetType("System.String"));
            dt.Columns.Add("CustomerName", System.Type.GetType("System.String"));
            dt.Columns.Add("UserName", System.Type.GetType("System.String"));
            dt.Columns.Add("CustomerFrom", System.Type.GetType("System.String"));
            dt.Columns.Add("CustomerType", System.Type.GetType("System.String"));
            dt.Columns.Add("CustomerProduct", System.Type.GetType("System.String"));
            dt.Columns.Add("CustomerProgress", System.Type.GetType("System.String"));
            dt.Columns.Add("CustomerFollowStage", System.Type.GetType("System.String"));
            dt.Columns.Add("ExpHour", System.Type.GetType("System.String"));
            for (int index = 0; index < GridView1.Rows.Count; index++)
            {
                GridViewRow row = GridView1.Rows[index];
                // Each row is expected to hold a CheckSelect checkbox in cell 0. A row without one
                // makes the cast return null, and reading Checked then throws.
                CheckBox CheckSelect = (CheckBox)row.Cells[0].FindControl("CheckSelect");
                String CustomerID = GridView1.DataKeys[index].Value.ToString();
                if (CheckSelect.Checked)
                {
                    DataRow newRow = dt.NewRow();
                    newRow["CustomerID"] = CustomerID;
                    // The cell indexes follow GridView1's column layout. Cell 12 must be the
                    // ExpHour column, because GridView2_RowDataBound parses the copied value.
                    newRow["CustomerName"] = row.Cells[1].Text.ToString();
                    newRow["UserName"] = row.Cells[2].Text.ToString();
                    newRow["CustomerFrom"] = row.Cells[3].Text.ToString();
                    newRow["CustomerType"] = row.Cells[4].Text.ToString();
                    newRow["CustomerProduct"] = row.Cells[5].Text.ToString();
                    newRow["CustomerProgress"] = row.Cells[9].Text.ToString();
                    newRow["CustomerFollowStage"] = row.Cells[10].Text.ToString();
                    newRow["ExpHour"] = row.Cells[12].Text.ToString();
                    dt.Rows.Add(newRow);
                }
            }

            // The view switches only if at least one row was checked. Otherwise the list stays and
            // an error message is shown.
            if (dt.Rows.Count > 0)
            {
                PanelData.Visible = false;
                PanelTrans.Visible = true;
                PanelTransAll.Visible = false;
                GridView2.DataSource = dt;
                GridView2.DataBind();

                // The target list is filled here, not in Page_Load, so it is built only when the
                // transfer view opens.
                InitDdlTransC();
                StyleEdit();
            }
            else
            {
                LabMsg.Text = "请勾选需要转交的客户";
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        /// <summary>
        /// Opens the transfer-all view and lists every customer of the session user that is active,
        /// of a 'normal' type, not expired and not in an open request. It uses the same conditions
        /// as the saler branch of ShowData but ignores the page filters.
        /// </summary>
        protected void BtMenuTransAll_Click(object sender, EventArgs e)
        {
            PanelData.Visible = false;
            PanelTrans.Visible = false;
            PanelTransAll.Visible = true;
            InitDdlTransP();
            StyleEdit();

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"SELECT c.CustomerID
                                FROM Customer c
                                INNER JOIN BS_Admin ba on ba.ID=c.BelongUserID
                                INNER JOIN CustomerType ct on ct.CustomerTypeID=c.CustTypeID AND ct.State='Y' and ct.TypeAttribute='normal'
                                WHERE ba.UserID='{0}' and c.State='Y' and DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE())<0
                                    and NOT EXISTS (
                                                select csi.ID from ChangeSetItem csi 
                                                INNER JOIN CustomerTrans ctn on ctn.CustomerTransID=csi.ChangeSetID
                                                WHERE csi.ItemID=c.CustomerID
                                                and ctn.State='Y' and ctn.CheckState<>'Y' and csi.State='Y')
", ar.SessionAdmin());
            DataTable dt = db.SqlDataTable(sb.ToString());
            GridView3.DataSource = dt;
            GridView3.DataBind();
            // BT_Trans_P_Click later reads this label text to see whether there is anything to
            // transfer, so the label must keep its value across the postback.
            LabCustCount.Text = dt.Rows.Count.ToString();
        }

        /// <summary>
        /// Follows the same steps as BT_Trans_C_Click, but over the GridView3 rows and with
        /// TransType 'P'. It first rejects the request when LabCustCount reads "0".
        /// </summary>
        protected void BT_Trans_P_Click(object sender, EventArgs e)
        {
            Boolean IsCheck = true;
            String CheckMsg = "";

            String SelectUserID = DDLUserID_P.SelectedValue.ToString();
            String TransName = cf.InitString(TxtCustomerTransName_P.Text.ToString());

            if (IsCheck)
            {
                if (LabCustCount.Text == "0")
                {
                    IsCheck = false;
                    CheckMsg = "当前没有可转交的客户";
                }
            }

            if (IsCheck)
            {
                if (SelectUserID == "")
                {
                    IsCheck = false;
                    CheckMsg = "请选择要转交的销售员";
                }
                else if (SelectUserID.Equals(ar.GetIDByUserID("admin")))
                {
                    IsCheck = false;
                    CheckMsg = "无法转交给自己";
                }
            }

            if (IsCheck)
            {
                if (cf.IsNullOrEmpty(TransName))
                {
                    IsCheck = false;
                    CheckMsg = "请输入转交说明内容";
                }
                else if (TransName.Length > 100)
                {
                    IsCheck = false;
                    CheckMsg = "转交说明内容不得大于100字";
                }
            }

            if (IsCheck)
            {
                try
                {
                    String TransUserID = ar.GetIDByUserID("admin");
                    Int64 TransID = at.AutoNewStrID();  //转交的主ID
                    Boolean IsTrans = false;    //处理需要转交的客户，是否有≥1个客户在转交流程中

                    // Works from the customer IDs held in GridView3's DataKeys, as bound in
                    // BtMenuTransAll_Click. Customers that became eligible after that bind are not
                    // included.
                    int RecordCount = GridView3.Rows.Count;
                    int TransRecordCount = 0;
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < RecordCount; i++)
                    {
                        String CustomerID = GridView3.DataKeys[i].Value.ToString();
                        String StrSqlChk = @"select ct.CustomerTransID from CustomerTrans ct
                                    inner join ChangeSetItem csi on csi.ChangeSetID=ct.CustomerTransID
                                    where ct.State='Y' and ct.CheckState='N' and csi.State='Y' and csi.ItemID=" + CustomerID;
                        if (!db.IsExistInTable(StrSqlChk))
                        {
                            sb.Clear();
                            sb.AppendFormat(" insert into ChangeSetItem(ID,ChangeSetID,ItemID,State)");
                            sb.AppendFormat(" values({0},{1},{2},'Y') ", at.AutoNewStrID(), TransID, CustomerID);
                            db.ExcuteCommandSql(sb.ToString());
                            IsTrans = true;
                            TransRecordCount += 1;
                        }
                    }

                    if (IsTrans)
                    {
                        sb.Clear();
                        sb.AppendFormat(" insert into CustomerTrans(CustomerTransID,CustomerTransName");
                        sb.AppendFormat(@"
                                            ,CreateUserID,State
                                            ,TransType,ChangeUserID
                                            ,CheckState)");
                        sb.AppendFormat(" values({0},'{1}' ", TransID, SqlText(TransName));
                        sb.AppendFormat(" ,'{0}','{1}' ", TransUserID, "Y");
                        // TransType 'P' marks this header as coming from the transfer-all view,
                        // which separates it from the 'C' requests made from selected rows.
                        sb.AppendFormat(" ,'{0}',{1} ", "P", SqlId(SelectUserID));
                        sb.AppendFormat(" ,'{0}' )", "N");
                        db.ExcuteCommandSql(sb.ToString());

                        if (TransRecordCount >= RecordCount)
                        {
                            LabMsg.Text = "共计[" + RecordCount + "]个客户转交申请成功";
                        }
                        else
                        {
                            LabMsg.Text = "共计[" + RecordCount + "]个客户,仅[" + TransRecordCount + "]个客户转交申请成功(部分客户有转交记录但尚未接收)";
                        }
                        TxtCustomerTransName_P.Text = "";
                    }
                    else
                    {
                        LabMsg.Text = "转交所有申请失败,所有客户已有转交记录";
                        TxtCustomerTransName_P.Text = "";
                    }
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "转交所有申请失败" + ex.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = CheckMsg;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        /// <summary>
        /// Handles only the "ViewUI" command; any other command name does nothing.
        /// </summary>
        protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (e.CommandName.Equals("ViewUI"))
                {
                    //查看客户信息
                    String ID = e.CommandArgument.ToString();
                    // The command argument is appended to the query string unchanged. It is then
                    // passed with a "_blank" target and a window feature string that sets the size
                    // and hides the toolbars.
                    String url = "~/Public/ViewCustomer.aspx?ID=" + ID;
                    at.RedirectForView(Response, url, "_blank",
                        @"'toolbar=0,scrollbars=1,status=0,menubar=0,resizable=1,top=0,left=0,height=800,width=1000");
                    LabMsg.Text = "请至打开的新窗口查看";
                }
            }
            catch
            {
                // Any exception from the view command is replaced by this fixed message, and the
                // exception details are not shown.
                LabMsg.Text = "操作失败";
            }
        }
    }
}
