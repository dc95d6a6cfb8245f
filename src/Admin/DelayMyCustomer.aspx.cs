/*
 * Lists the signed-in admin's active customers whose follow-up deadline (LastFollowDate plus
 * CurrentDays) is still ahead, and lets the admin file delay requests for them. Page_Load runs the
 * rights check on every request and, on the first request only, fills the filters and runs the
 * search; ShowData builds the SQL from the filter controls and binds GridView1. Three panels take
 * turns: the list, a per-customer form fed from the rows checked in GridView1 into GridView2, and
 * a bulk form whose GridView3 holds every matching customer. Both submit handlers write one
 * ChangeSetItem row per customer without a pending delay, then one DelayDay header sharing the
 * same change-set ID.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Elrorex.App_Code;

namespace Elrorex
{
    public partial class DelayMyCustomer : Page
    {
        /// <summary>
        /// A new page object, and so a new set of these helpers, is created for each request, so
        /// nothing held in them carries over between postbacks.
        /// </summary>
        ClassDatabase db = new ClassDatabase();
        CheckFunction cf = new CheckFunction();
        AccessRight ar = new AccessRight();
        AutoTransfer at = new AutoTransfer();
        /// <summary>
        /// Protected so the markup can read it; it is set again on every load, postbacks included.
        /// </summary>
        protected string PageIcon = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            ar.AdminRight();
            PageIcon = ar.GetIconPath("admin");//页面第一个图标
            
            // Filling the drop-downs only on the first request keeps the items and the user's
            // selections from view state; rebinding on each postback would reset the filters
            // before the click handlers read them.
            if (!this.IsPostBack)
            {
                InitGrade();
                PanelData.Visible = true;
                // The search handler is called directly so the first view shows the same result a
                // click on Search would.
                BtSearch_Click(sender, e);
            }
        }
        //赋初值
        protected void InitGrade()
        {
            // Default window is the last 90 days up to today, e.g. a request on day D gives D-90
            // to D; ShowData later pads these dates with start and end times.
            DateTime TimeNow = DateTime.Now;
            TxtStartDate.Text = string.Format("{0:yyyy-MM-dd}", TimeNow.AddDays(-90));
            TxtEndDate.Text = string.Format("{0:yyyy-MM-dd}", TimeNow);
            // End stages get a suffix on their display name so they stand out in the list;
            // ordering by FlowOrderID keeps the stages in process order.
            string sql = @"SELECT DecorateProgressID,
                            CASE EndStage WHEN 'Y' THEN DecorateProgressName+'(结束)' ELSE DecorateProgressName END AS DecorateProgressName 
                        FROM DecorateProgress
                        WHERE State='Y'
                        ORDER BY FlowOrderID";
            // The "ALL" argument matches the value ShowData compares against to skip a filter, so
            // the first entry means no restriction.
            db.BindDDLBySql(DDLDecorateProgress, "ALL", "DecorateProgressID", "DecorateProgressName", sql);
            // Same State and TypeAttribute conditions as the CustomerType join in ShowData, so
            // every listed type can match rows.
            db.BindDDLList(DDLCustomerType, "ALL", "CustomerType", "CustomerTypeID", "TypeName", "State='Y' and TypeAttribute='normal'", "TypeName");
            db.BindDDLList(DDLFollowStage, "ALL", "FollowStage", "FollowStageID", "FollowStageName", "State='Y'", "FlowOrderID");
        }
        //查询事件 *****
        protected void BtSearch_Click(object sender, EventArgs e)
        {
            ShowData();
        }
        //显示表格数据
        protected void ShowData()
        {
            // Any failure while building or running the query is shown in LabMsg with error
            // styling instead of reaching the user as an error page.
            try
            {
                string strTypeID = this.DDLCustomerType.SelectedValue.ToString();//客户类型ID
                string strProgressID = this.DDLDecorateProgress.SelectedValue.ToString();//装修进度ID
                string strFollowStageID = this.DDLFollowStage.SelectedValue.ToString();//跟进情况
                string strCustPhone = TxtCustPhone_Find.Text.ToString();
                //“跟起日期”检索条件
                string txtStartDate = TxtStartDate.Text.ToString() + " 00:00:00";
                // Padding the start to 00:00:00 and the end to 23:59:59 makes the range cover both
                // whole days; an end text T becomes "T 23:59:59".
                string txtEndDate = TxtEndDate.Text.ToString() + " 23:59:59";
                strCustPhone = cf.InitString(strCustPhone);
                StringBuilder SbSql = new StringBuilder();
                // Two query shapes: without a phone text the full list is returned and customers
                // listed in a pending CustomerTrans are left out; with a phone text a LIKE match
                // returns at most 100 rows and that exclusion is not applied.
                if (strCustPhone == "")
                {
                    // CustomerFollow is joined on CFTrans = CustTrans; as an inner join, a
                    // customer with several matching follow rows appears once per row.
                    // ExpirationDate is LastFollowDate plus CurrentDays, and ExpHour is the hours
                    // from that deadline to now, negative while it is still ahead: last follow at
                    // noon of day 0 with CurrentDays 30, viewed at noon of day 29, gives -24. The
                    // WHERE keeps only negative ExpHour. Style 111 renders dates as yyyy/mm/dd.
                    SbSql.AppendFormat(@"SELECT c.CustomerID,c.CustName,c.CustAddress,cf.FromName,ct.TypeName,
                                            cp.ProductName,c.CustPhone,c.CustQQ,c.CustChat,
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
                                         WHERE ba.UserID='{0}' and c.State='Y' and DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE())<0
                                            and NOT EXISTS (
                                                select csi.ID from ChangeSetItem csi 
                                                INNER JOIN CustomerTrans ctn on ctn.CustomerTransID=csi.ChangeSetID
                                                WHERE csi.ItemID=c.CustomerID
                                                and ctn.State='Y' and ctn.CheckState<>'Y' and csi.State='Y') ", ar.SessionAdmin());
                    // The date filter is added only when both padded texts pass the check; if
                    // either fails, no date limit is applied at all.
                    if (cf.IsDate(txtStartDate) && cf.IsDate(txtEndDate))
                    {
                        SbSql.AppendFormat(" and c.LastFollowDate>='{0}' and c.LastFollowDate<='{1}' ", txtStartDate, txtEndDate);
                    }
                    // IDs are written straight into the SQL text, so each filter is appended only
                    // when it is not "ALL" and the numeric check accepts it.
                    if (strTypeID != "ALL" && cf.IsNumeric(strTypeID))
                    {
                        SbSql.AppendFormat(" and ct.CustomerTypeID={0} ", strTypeID);
                    }
                    if (strProgressID != "ALL" && cf.IsNumeric(strProgressID))
                    {
                        // Putting the progress test in the WHERE drops customers whose LEFT JOIN
                        // found no progress (shown as the fallback name), because a NULL ID never
                        // equals a value.
                        SbSql.AppendFormat(" and d.DecorateProgressID={0} ", strProgressID);
                    }
                    if (strFollowStageID != "ALL" && cf.IsNumeric(strFollowStageID))
                    {
                        // Same effect as the progress filter: rows with no matching follow stage
                        // drop out once a stage is chosen.
                        SbSql.AppendFormat(" and fs.FollowStageID={0} ", strFollowStageID);
                    }
                }
                else
                {
                    SbSql.Clear();
                    // TOP 100 is applied together with the ORDER BY appended below, so the 100
                    // customers with the nearest deadlines are kept.
                    SbSql.AppendFormat(@"SELECT top 100 c.CustomerID,c.CustName,c.CustAddress,cf.FromName,ct.TypeName,
                                            cp.ProductName,c.CustPhone,c.CustQQ,c.CustChat,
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
                                         WHERE ba.UserID='{0}' and c.State='Y' and c.CustPhone like '%{1}%' and DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE())<0"
                        , ar.SessionAdmin(), strCustPhone);
                    // These optional filters repeat the other branch word for word; a change to
                    // one branch needs the same change here.
                    if (cf.IsDate(txtStartDate) && cf.IsDate(txtEndDate))
                    {
                        SbSql.AppendFormat(" and c.LastFollowDate>='{0}' and c.LastFollowDate<='{1}' ", txtStartDate, txtEndDate);
                    }
                    if (strTypeID != "ALL" && cf.IsNumeric(strTypeID))
                    {
                        SbSql.AppendFormat(" and ct.CustomerTypeID={0} ", strTypeID);
                    }
                    if (strProgressID != "ALL" && cf.IsNumeric(strProgressID))
                    {
                        SbSql.AppendFormat(" and d.DecorateProgressID={0} ", strProgressID);
                    }
                    if (strFollowStageID != "ALL" && cf.IsNumeric(strFollowStageID))
                    {
                        SbSql.AppendFormat(" and fs.FollowStageID={0} ", strFollowStageID);
                    }
                }

                // Appended after every filter in both branches so the IsDayStart condition always
                // applies; it must stay before the ORDER BY.
                SbSql.Append(" and c.IsDayStart='Y' ");
                // Earliest deadline first, so the customers closest to expiry lead the list.
                SbSql.Append(" order by DATEADD(Day,c.CurrentDays,c.LastFollowDate) ");




                // The whole result is loaded on each call; the grid has no cached source, so every
                // page change or cancel queries again.
                DataTable dt = db.SqlDataTable(SbSql.ToString());//载入客户数据
                if (dt.Rows.Count > 0)
                {
                    //首先查询基础数据赋值
                    GridView1.PageSize = ar.GridViewPageSize();
                    GridView1.DataSource = dt;
                    GridView1.DataBind();
                    // The count is the full row count of the query, not the rows on the current
                    // grid page.
                    LabMsg.Text = "当前查询共有客户数：" + dt.Rows.Count.ToString() + "，按姓名查询时最多显示100个";
                }
                else
                {
                    GridView1.DataBind();
                    LabMsg.Text = "当前查询无客户，请添加";
                }
            }
            catch (Exception ee)
            {
                LabMsg.Text = ee.Message.ToString();
                // Client script switches LabMsg to its error style; the same call is used for
                // every error message on this page.
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
        //取消编辑表格 *****
        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // Setting EditIndex to -1 leaves edit mode; the grid must be rebound because its data
            // is not kept between requests.
            this.GridView1.EditIndex = -1;
            ShowData();
        }
        //表格换页操作处理 *****
        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The new page index is set before ShowData so the rebind shows the requested page of
            // a freshly queried table.
            this.GridView1.PageIndex = e.NewPageIndex;
            ShowData();
        }
        //菜单点击事件*****
        //列表
        protected void BtMenuList_Click(object sender, EventArgs e)
        {
            // Returns to the list: both delay panels are hidden, the data is queried again and the
            // filter controls hidden by StyleEdit are shown again.
            PanelData.Visible = true;
            PanelTransAll.Visible = false;
            PanelTrans.Visible = false;
            ShowData();
            StyleList();
        }
        //列表样式
        protected void StyleList()
        {
            // Opposite of StyleEdit; the two must list the same controls or a filter stays hidden
            // after leaving a delay form.
            DDLCustomerType.Visible = true;
            DDLDecorateProgress.Visible = true;
            DDLFollowStage.Visible = true;
            TxtCustPhone_Find.Visible = true;
            TxtStartDate.Visible = true;
            TxtEndDate.Visible = true;
        }
        //编辑样式
        protected void StyleEdit()
        {
            // Hides the filters while a delay form is open, since they do not apply to the
            // customers shown there.
            DDLCustomerType.Visible = false;
            DDLDecorateProgress.Visible = false;
            DDLFollowStage.Visible = false;
            TxtCustPhone_Find.Visible = false;
            TxtStartDate.Visible = false;
            TxtEndDate.Visible = false;
        }
        //转户操作2
        protected void InitDdlTransC()
        {
        }
        //所有转户初始*
        protected void InitDdlTransP()
        {
        }
        //======================提交===========================
        //客户延期操作*****
        protected void BT_Trans_C_Click(object sender, EventArgs e)
        {
            // Checks run in order (days given, numeric, above zero, then comment given and at most
            // 100 characters); the first failure sets note and the later checks are skipped.
            bool IsSave = true;
            string note = "";
            string strDelayDays = TxtDelayDays.Text.ToString();
            string strComment = cf.InitString(TxtCustomerTransName_C.Text.ToString());
            if (strDelayDays == "")
            {
                IsSave = false;
                note = "请输入延期天数";
            }
            else if (!cf.IsNumeric(strDelayDays))
            {
                IsSave = false;
                note = "延期天数必须为数字";
            }
            else if (int.Parse(strDelayDays) <= 0)
            {
                IsSave = false;
                note = "延期天数必须大于0";
            }
            // The comment is checked only when the days passed, so note always holds the first
            // error found.
            if (IsSave)
            {
                if (cf.IsNullOrEmpty(strComment))
                {
                    IsSave = false;
                    note = "请输入延期说明内容";
                }
                else if (strComment.Length > 100)
                {
                    IsSave = false;
                    note = "延期说明内容不得大于100字";
                }
            }
            if (IsSave)
            {
                try
                {
                    string CreateUserID = ar.GetIDByUserID("admin");
                    // One change-set ID links every ChangeSetItem written in this submit to the
                    // single DelayDay header inserted afterwards.
                    long CSID = at.AutoNewStrID();//变更单号
                    bool IsSaveItem = false;//保存了客户转户记录
                    // GridView2 holds the customers checked in BtMenuTrans_Click; its DataKeys
                    // come back from view state on this postback.
                    int allCount = GridView2.Rows.Count;
                    int saveCount = 0;
                    StringBuilder sbSql = new StringBuilder();
                    for (int i = 0; i < allCount; i++)//明细
                    {
                        string strCustomerID = GridView2.DataKeys[i].Value.ToString();
                        // A customer already on an active item of an active DelayDay still at
                        // CheckState 'N' is skipped, so this page does not add a second pending
                        // delay for them.
                        string sqlTest = @"select dd.DelayDayID from DelayDay dd
                                    inner join ChangeSetItem csi on csi.ChangeSetID=dd.DelayDayID
                                    where dd.State='Y' and dd.CheckState='N' and csi.State='Y' and csi.ItemID=" + strCustomerID + "";
                        if (!this.db.IsExistInTable(sqlTest))
                        {
                            sbSql.Clear();
                            sbSql.AppendFormat(@" insert into ChangeSetItem(ID,ChangeSetID,ItemID,State)", CSID);
                            // Each item gets its own new ID, points at CSID and is stored with
                            // State 'Y'.
                            sbSql.AppendFormat(@" values({0},{1},{2},'Y') ", at.AutoNewStrID(), CSID, strCustomerID);
                            this.db.ExcuteCommandSql(sbSql.ToString());
                            IsSaveItem = true;
                            saveCount++;
                        }
                    }
                    // The header is written only when at least one item was saved, so a submit
                    // where every customer was skipped leaves no rows behind.
                    if (IsSaveItem)
                    {
                        //表1
                        sbSql.Clear();
                        // Header values: DelayDayID is CSID, the name is the comment, State 'Y',
                        // DelayType 'C', ChangeUserID 0, CheckState 'N' and the entered days. The
                        // pending check above joins on this ID, so a later submit treats these
                        // customers as pending.
                        sbSql.AppendFormat(@" insert into DelayDay(DelayDayID,DelayDayName
                                            ,CreateUserID,State
                                            ,DelayType,ChangeUserID
                                            ,CheckState,DelayDays)", CSID);
                        sbSql.AppendFormat(@" values({0},'{1}' ", CSID, strComment);
                        sbSql.AppendFormat(@" ,'{0}','{1}' ", CreateUserID, "Y");
                        sbSql.AppendFormat(@" ,'{0}',{1} ", "C", 0);
                        sbSql.AppendFormat(@" ,'{0}',{1} )", "N", strDelayDays);
                        this.db.ExcuteCommandSql(sbSql.ToString());

                        // Equality means no customer was skipped; with 5 rows and 3 saved, the
                        // else branch reports 5 customers with 3 succeeded.
                        if (saveCount >= allCount)
                        {
                            LabMsg.Text = "共计[" + allCount + "]个客户延期申请成功";
                        }
                        else
                        {
                            LabMsg.Text = "共计[" + allCount + "]个客户,[" + saveCount + "]个客户延期申请成功(部分客户有延期记录但尚未签核)";
                        }
                        // Only the comment box is cleared after success; the days value stays in
                        // its text box.
                        TxtCustomerTransName_C.Text = "";
                    }
                    else
                    {
                        // Every customer in the form already had a pending delay, so nothing was
                        // written.
                        LabMsg.Text = "客户延期申请失败,以下所有客户已有延期记录";
                        TxtCustomerTransName_C.Text = "";
                        Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                    }
                }
                catch (Exception ee)
                {
                    LabMsg.Text = "客户延期申请失败" + ee.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = note;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
        //个别延期
        protected void BtMenuTrans_Click(object sender, EventArgs e)
        {
            // Builds a table of the checked rows only; it becomes GridView2's source and so the
            // set that BT_Trans_C submits.
            int checkid = 0;
            DataTable dtCustomer = new DataTable();//转移数据
            dtCustomer.Columns.Add("CustomerID", Type.GetType("System.String"));
            dtCustomer.Columns.Add("CustomerName", Type.GetType("System.String"));
            dtCustomer.Columns.Add("CustomerFrom", Type.GetType("System.String"));
            dtCustomer.Columns.Add("CustomerType", Type.GetType("System.String"));
            dtCustomer.Columns.Add("CustomerProduct", Type.GetType("System.String"));
            dtCustomer.Columns.Add("CustomerProgress", Type.GetType("System.String"));
            dtCustomer.Columns.Add("CustomerFollowStage", Type.GetType("System.String"));
            for (int i = 0; i < this.GridView1.Rows.Count; i++)//赋值
            {
                GridViewRow row = this.GridView1.Rows[i];
                // The selection checkbox must be named CheckSelect in the first column's template.
                CheckBox cb = (CheckBox)row.Cells[0].FindControl("CheckSelect");
                string custid = GridView1.DataKeys[i].Value.ToString();
                if (cb.Checked)
                {
                    DataRow dr = dtCustomer.NewRow();
                    dr["CustomerID"] = custid;
                    // Cells are read by position (1 to 4, 8 and 9), so reordering GridView1's
                    // columns in the markup changes what is copied into the form.
                    dr["CustomerName"] = row.Cells[1].Text.ToString();
                    dr["CustomerFrom"] = row.Cells[2].Text.ToString();
                    dr["CustomerType"] = row.Cells[3].Text.ToString();
                    dr["CustomerProduct"] = row.Cells[4].Text.ToString();
                    dr["CustomerProgress"] = row.Cells[8].Text.ToString();
                    dr["CustomerFollowStage"] = row.Cells[9].Text.ToString();
                    dtCustomer.Rows.Add(dr);
                }
            }
            // With at least one checked row the page switches to the per-customer form; otherwise
            // it stays on the list and shows an error.
            if (dtCustomer.Rows.Count > 0)
            {
                GridViewRow row = GridView1.Rows[checkid];
                string strCustomerID = GridView1.DataKeys[checkid].Value.ToString();
                PanelData.Visible = false;
                PanelTrans.Visible = true;
                PanelTransAll.Visible = false;
                GridView2.DataSource = dtCustomer;
                GridView2.DataBind();
                InitDdlTransC();
                StyleEdit();
                return;
            }
            LabMsg.Text = "请勾选需要延期的客户";
            Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
        }
        //一键延期
        protected void BtMenuTransAll_Click(object sender, EventArgs e)
        {
            // Switches straight to the bulk form; GridView3 is filled here and its rows are what
            // BT_Trans_P submits.
            PanelData.Visible = false;
            PanelTrans.Visible = false;
            PanelTransAll.Visible = true;
            InitDdlTransP();
            StyleEdit();
            //显示转移客户数目
            StringBuilder sbSql = new StringBuilder();
            // Unlike ShowData, this query ignores the filter controls, IsDayStart and the
            // pending-transfer exclusion and uses fewer joins, so its count can differ from the
            // list.
            sbSql.AppendFormat(@"SELECT c.CustomerID
                                FROM Customer c
                                INNER JOIN BS_Admin ba on ba.ID=c.BelongUserID
                                INNER JOIN CustomerType ct on ct.CustomerTypeID=c.CustTypeID AND ct.State='Y' and ct.TypeAttribute='normal'
                                WHERE ba.UserID='{0}' and c.State='Y' and DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE())<0", ar.SessionAdmin());
            DataTable dt = db.SqlDataTable(sbSql.ToString());
            GridView3.DataSource = dt;
            GridView3.DataBind();
            // Shows how many customers the bulk submit will cover.
            LabCustCount.Text = dt.Rows.Count.ToString();


        }
        //一键客户延期操作*****
        //修改数据(核签2)
        protected void BT_Trans_P_Click(object sender, EventArgs e)
        {
            // Mirrors BT_Trans_C but reads the _P text boxes and loops over GridView3; changes to
            // the validation or inserts must be made in both handlers.
            bool IsSave = true;
            string note = "";
            string strDelayDays = TxtDelayDays_P.Text.ToString();
            string strComment = cf.InitString(TxtCustomerTransName_P.Text.ToString());
            if (strDelayDays == "")
            {
                IsSave = false;
                note = "请输入延期天数";
            }
            else if (!cf.IsNumeric(strDelayDays))
            {
                IsSave = false;
                note = "延期天数必须为数字";
            }
            else if (int.Parse(strDelayDays) <= 0)
            {
                IsSave = false;
                note = "延期天数必须大于0";
            }
            if (IsSave)
            {
                if (cf.IsNullOrEmpty(strComment))
                {
                    IsSave = false;
                    note = "请输入延期说明内容";
                }
                else if (strComment.Length > 100)
                {
                    IsSave = false;
                    note = "延期说明内容不得大于100字";
                }
            }
            if (IsSave)
            {
                try
                {
                    string CreateUserID = ar.GetIDByUserID("admin");
                    long CSID = at.AutoNewStrID();//变更单号

                    bool IsSaveItem = false;//保存了客户转户记录
                    // Every row in GridView3 is a candidate, i.e. all of the admin's customers
                    // whose deadline is still ahead.
                    int allCount = GridView3.Rows.Count;
                    int saveCount = 0;
                    StringBuilder sbSql = new StringBuilder();
                    for (int i = 0; i < allCount; i++)//明细
                    {
                        string strCustomerID = GridView3.DataKeys[i].Value.ToString();
                        // Same pending-delay test as the per-customer handler; customers that
                        // match are skipped and counted as not saved.
                        string sqlTest = @"select dd.DelayDayID from DelayDay dd
                                    inner join ChangeSetItem csi on csi.ChangeSetID=dd.DelayDayID
                                    where dd.State='Y' and dd.CheckState='N' and csi.State='Y' and csi.ItemID=" + strCustomerID + " ";
                        if (!this.db.IsExistInTable(sqlTest))
                        {
                            sbSql.Clear();
                            sbSql.AppendFormat(@" insert into ChangeSetItem(ID,ChangeSetID,ItemID,State)", CSID);
                            sbSql.AppendFormat(@" values({0},{1},{2},'Y') ", at.AutoNewStrID(), CSID, strCustomerID);
                            this.db.ExcuteCommandSql(sbSql.ToString());
                            IsSaveItem = true;
                            saveCount++;
                        }
                    }
                    if (IsSaveItem)
                    {
                        //表1
                        sbSql.Clear();
                        // Same header layout as in BT_Trans_C, with CheckState 'N' marking the
                        // request as awaiting sign-off.
                        sbSql.AppendFormat(@" insert into DelayDay(DelayDayID,DelayDayName
                                            ,CreateUserID,State
                                            ,DelayType,ChangeUserID
                                            ,CheckState,DelayDays)", CSID);
                        sbSql.AppendFormat(@" values({0},'{1}' ", CSID, strComment);
                        sbSql.AppendFormat(@" ,'{0}','{1}' ", CreateUserID, "Y");
                        sbSql.AppendFormat(@" ,'{0}',{1} ", "C", 0);
                        sbSql.AppendFormat(@" ,'{0}',{1} )", "N", strDelayDays);
                        this.db.ExcuteCommandSql(sbSql.ToString());

                        // Full success only when no customer was skipped; otherwise the message
                        // gives both the total and the saved count.
                        if (saveCount >= allCount)
                        {
                            LabMsg.Text = "共计[" + allCount + "]个客户延期申请成功";

                        }
                        else
                        {
                            LabMsg.Text = "共计[" + allCount + "]个客户,[" + saveCount + "]个客户延期申请成功(部分客户有延期记录但尚未签核)";
                        }
                        TxtCustomerTransName_P.Text = "";
                    }
                    else
                    {
                        // All customers were skipped because each already has a pending delay; no
                        // header is written.
                        LabMsg.Text = "延期所有申请失败,所有客户已有延期记录";
                        TxtCustomerTransName_P.Text = "";
                        Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                    }
                }
                catch (Exception ee)
                {
                    LabMsg.Text = "延期所有申请失败" + ee.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = note;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
        //查看客户资料*****
        protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // Any failure while handling the command leaves only a generic failure message.
            try
            {
                // Only the ViewUI command is handled; other commands raised by the grid pass
                // through without effect.
                if (e.CommandName.Equals("ViewUI"))
                {
                    // The command argument carries the customer ID, which is appended to the view
                    // page's query string.
                    string keyValue = e.CommandArgument.ToString();
                    string url = "~/Public/ViewCustomer.aspx?ID=" + keyValue;//调转至客户页面
                    // Passes the view page URL, the "_blank" target and a window-features string;
                    // LabMsg then tells the user to look in the new window.
                    at.RedirectForView(Response, url, "_blank", "'toolbar=0,scrollbars=1,status=0,menubar=0,resizable=1,top=0,left=0,height=800,width=1000");
                    LabMsg.Text = "请至打开的新窗口查看";
                }
            }
            catch
            { LabMsg.Text = "操作失败"; }
        }
    }
}
