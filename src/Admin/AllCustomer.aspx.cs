/*
 * Lists customers that match the filter controls, and lets users edit one customer, soft-delete
 * the checked rows, flip their cycle state or export the list to Excel. On the first request
 * Page_Load fills the filter lists and default dates, then runs BtSearch_Click, which calls
 * ShowData. ShowData builds one SQL string from the filters and binds it to GridView1, and
 * GridView1_RowDataBound then colours each row by its cycle state and overdue hours. The EditUI
 * row command swaps PanelData for PanelEdit and loads the customer. BT_Edit_Click then validates
 * the input and sends an update plus a follow-record insert as one list to ExecuteSqlTran. The
 * field uf is reassigned on each request in Page_Load, and the hidden TxtCustID_Edit and
 * TxtUserID_Edit carry the edited ID and its original owner between postbacks.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Text;
using Elrorex.App_Code;
using System.Collections.Generic;
using System.Globalization;

namespace Elrorex
{
    public partial class AllCustomer : System.Web.UI.Page
    {
        private ClassDatabase db = new ClassDatabase();
        private CheckFunction cf = new CheckFunction();
        private AccessRight ar = new AccessRight();
        private AutoTransfer at = new AutoTransfer();
        private PictureUpload p = new PictureUpload();

        /// <summary>
        /// Replaced by ar.GetUserInfo() at the start of every request; ShowData and
        /// GridView1_RowCommand read AdminType from it to decide which buttons and controls to
        /// enable.
        /// </summary>
        private UserInfo uf = new UserInfo();
        /// <summary>
        /// Protected so the page's markup, which derives from this class, can read it.
        /// </summary>
        protected string PageIcon = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            //权限
            uf = ar.GetUserInfo();
            ar.AdminRight();

            PageIcon = ar.GetIconPath("admin");
            // Only the first request resets the lists, dates and panels; postbacks keep the user's
            // filter choices and the panel that is showing.
            if (!Page.IsPostBack)
            {
                InitGrade();
                
                PanelData.Visible = true;
                PanelEdit.Visible = false;

                // Runs the search at once with the default filters, so the grid is filled on first
                // view; sender and e are passed through but not used.
                BtSearch_Click(sender, e);
            }
        }


        /// <summary>
        /// 初始化
        /// </summary>
        protected void InitGrade()
        {
            // The default range covers the last 90 days up to today: for today D the start box
            // shows D minus 90 days and the end box shows D, both as yyyy-MM-dd.
            DateTime tnow = DateTime.Now;
            TxtStartDate.Text = String.Format("{0:yyyy-MM-dd}", tnow.AddDays(-90));
            TxtEndDate.Text = String.Format("{0:yyyy-MM-dd}", tnow);

            //初始化装修进度
            string reStr = @"SELECT DecorateProgressID,
                            CASE EndStage WHEN 'Y' THEN DecorateProgressName+'(结束)' ELSE DecorateProgressName END AS DecorateProgressName 
                        FROM DecorateProgress
                        WHERE State='Y'
                        ORDER BY FlowOrderID";
            // The "ALL" passed here is the value that ShowData and BtExport_Click compare
            // SelectedValue against to mean "no filter", so any other text in that position would
            // turn the progress filter on; stages whose EndStage is 'Y' are labelled with "(结束)"
            // and listed in FlowOrderID order.
            db.BindDDLBySql(DDLDecorateProgress, "ALL", "DecorateProgressID", "DecorateProgressName", reStr);
            //初始化客户类型
            db.BindDDLList(DDLCustomerType, "ALL", "CustomerType", "CustomerTypeID", "TypeName", "State='Y' and TypeAttribute='normal'", "TypeName");
            //初始化跟进状态
            db.BindDDLList(DDLFollowStage, "ALL", "FollowStage", "FollowStageID", "FollowStageName", "State='Y'", "FlowOrderID");
            //初始化用户
            reStr = @"SELECT ID,
                        CASE AdminType WHEN 'admin' THEN '管理员-' + UserName
                            WHEN 'checker' THEN '检查员-'+ UserName
                            WHEN 'saler' THEN '销售员-' + UserName
                            ELSE UserName 
                        END AS UserName 
                    FROM BS_Admin
                    WHERE State='Y'
                    ORDER BY AdminType,UserName";
            // Each user's name gets a role prefix, and the list is ordered by AdminType and then
            // by name; its values are BS_Admin.ID, the same key that ShowData filters on as
            // c.BelongUserID.
            db.BindDDLBySql(DDLUserID, "ALL", "ID", "UserName", reStr);
        }

        /// <summary>
        /// 查询
        /// </summary>
        protected void BtSearch_Click(object sender, EventArgs e)
        {
            // Page_Load, BtMenuList_Click and the grid events all reach the same query through
            // ShowData, so every search path shares one set of filter rules.
            ShowData();
        }

        //日期统一格式
        private static string SqlDateText(string value)
        {
            // DateTime.Parse reads the text in the current culture and throws FormatException if
            // it cannot, and the result is always rewritten in one fixed invariant form; for
            // example, a yyyy-MM-dd value with " 23:59:59" appended comes back as the same day and
            // time in yyyy-MM-dd HH:mm:ss.
            return DateTime.Parse(value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        //编号统一格式
        private static string SqlIdText(string value)
        {
            // Int64.Parse throws on anything that is not an integer within Int64 range, so the
            // returned text holds only an optional sign and digits: " 42" becomes "42", "007"
            // becomes "7", and "4x" throws FormatException.
            return Int64.Parse(value).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 数据显示
        /// </summary>
        protected void ShowData()
        {
            // Any exception in here, including a parse failure in SqlIdText or SqlDateText, ends
            // in the catch below, which shows the exception text in LabMsg instead of the grid.
            try
            {
                string scope = DDLCustomerSel.SelectedValue.ToString();
                string custType = DDLCustomerType.SelectedValue.ToString();
                string decorateProgress = DDLDecorateProgress.SelectedValue.ToString();
                string followStage = DDLFollowStage.SelectedValue.ToString();
                string custPhone = TxtCustPhone_Find.Text.ToString();
                string tmpuid = DDLUserID.SelectedValue.ToString();
                // The start box gets midnight and the end box gets the last second of its day, so
                // customers created at any time on the end date are included.
                string sdate = TxtStartDate.Text.ToString()+" 00:00:00";
                string edate = TxtEndDate.Text.ToString()+" 23:59:59";
                string IsDayStart = DDLIsDayStart.SelectedValue.ToString();


                custPhone = cf.InitString(custPhone);

                // Each list value is either "ALL", meaning no filter, or a numeric key that is
                // normalised here and then spliced into the WHERE clause.
                if (custType != "ALL")
                {
                    custType = SqlIdText(custType);
                }
                if (decorateProgress != "ALL")
                {
                    decorateProgress = SqlIdText(decorateProgress);
                }
                if (followStage != "ALL")
                {
                    followStage = SqlIdText(followStage);
                }
                if (tmpuid != "ALL")
                {
                    tmpuid = SqlIdText(tmpuid);
                }
                // Both dates are reformatted only when both pass the check; otherwise they keep
                // their raw text, and the same check below leaves out the date condition
                // completely.
                if (cf.IsDate(sdate) && cf.IsDate(edate))
                {
                    sdate = SqlDateText(sdate);
                    edate = SqlDateText(edate);
                }

                StringBuilder reStr = new StringBuilder();
                // An empty phone box lists every customer that matches. A phone entry instead
                // limits the result to 100 rows whose CustPhone contains the text; the rest of the
                // WHERE clause is the same in both branches.
                if (custPhone == "")
                {
                    // The INNER JOINs drop a customer whose source, type or product is inactive,
                    // and one with no CustomerFollow row for its current CustTrans, while the LEFT
                    // JOINs keep rows whose progress or stage is missing and show them as '无'.
                    // ExpHour counts the hours past LastFollowDate plus CurrentDays days: a last
                    // follow 10 days ago with CurrentDays 7 gives an expiry 3 days ago and ExpHour
                    // near 72.
                    reStr.Append(@"SELECT c.CustomerID,c.CustName,c.CustAddress,cf.FromName,ct.TypeName,
                                            cp.ProductName,c.CustPhone,c.CustQQ,c.CustChat,
                                            ISNULL(d.DecorateProgressName,'无') as DecorateProgressName,
                                            ISNULL(fs.FollowStageName,'无') as FollowStageName,
                                            CONVERT(VARCHAR,c.CreateDate,111) as CreateDate,
                                            CONVERT(VARCHAR,c.LastFollowDate,111) as LastFollowDate,
                                            CONVERT(VARCHAR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),111) as ExpirationDate,
                                            DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE()) as ExpHour,
                                            case c.IsDayStart when 'Y' then '正常' else '停止' end as IsDayStart,
                                            c.DelayDays
                                         FROM Customer c
                                            INNER JOIN CustomerFrom cf on cf.CustFromID=c.CustFromID AND cf.State='Y'
                                            INNER JOIN CustomerType ct on ct.CustomerTypeID=c.CustTypeID AND ct.State='Y' and ct.TypeAttribute='normal'
                                            INNER JOIN CustomerProduct cp on cp.CustomerProductID=c.CustProductID AND cp.State='Y'
                                            INNER JOIN BS_Admin ba on ba.ID=c.BelongUserID
                                            INNER JOIN CustomerFollow cfw on cfw.CustomerID=c.CustomerID and cfw.CFTrans=c.CustTrans
                                            LEFT JOIN DecorateProgress d on d.DecorateProgressID=cfw.CFDecorateProgress AND d.State='Y'
                                            LEFT JOIN FollowStage fs on fs.FollowStageID=cfw.CFStage AND fs.State='Y'
                                         WHERE c.State='Y' ");

                    if (cf.IsDate(sdate) && cf.IsDate(edate))
                    {
                        // Compares CreateDate with both bounds inclusively; the bounds are in the
                        // reformatted yyyy-MM-dd HH:mm:ss form.
                        reStr.AppendFormat(" and c.CreateDate>='{0}' and c.CreateDate<='{1}' ", sdate,edate);
                    }
                    
                    
                    if (custType != "ALL")
                    {
                        reStr.AppendFormat(" and ct.CustomerTypeID={0} ", custType);
                    }
                    if (decorateProgress != "ALL")
                    {
                        // This tests the LEFT JOINed d, so rows whose progress came back as null
                        // fall out, and customers shown as '无' appear only when the progress
                        // filter is ALL.
                        reStr.AppendFormat(" and d.DecorateProgressID={0} ", decorateProgress);
                    }
                    if (followStage != "ALL")
                    {
                        reStr.AppendFormat(" and fs.FollowStageID={0} ", followStage);
                    }
                    // "COM" keeps customers whose cycle has run out (ExpHour 0 or more) and "PRI"
                    // keeps those still inside it; for example, ExpHour -5 is listed under PRI
                    // only, and any other scope value adds no condition.
                    if (scope == "COM")
                    {
                        reStr.Append(" and DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE())>=0 ");
                    }
                    else if (scope == "PRI")
                    {
                        reStr.Append(" and DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE())<0 ");
                    }
                    if (tmpuid != "ALL")
                    {
                        reStr.AppendFormat(" and c.BelongUserID={0} ", tmpuid);
                    }
                    // Y or N limits the list to running or stopped cycles; any other value leaves
                    // both in.
                    if (IsDayStart == "Y")
                    {
                        reStr.Append(" and c.IsDayStart='Y' ");
                    }
                    else if (IsDayStart == "N")
                    {
                        reStr.Append(" and c.IsDayStart='N' ");
                    }
                }
                else
                {
                    reStr.Clear();
                    // LIKE with a wildcard on both sides matches the entered text anywhere in the
                    // phone number, so "138" finds every number containing 138.
                    reStr.AppendFormat(@"SELECT top 100 c.CustomerID,c.CustName,c.CustAddress,cf.FromName,ct.TypeName,
                                            cp.ProductName,c.CustPhone,c.CustQQ,c.CustChat,
                                            ISNULL(d.DecorateProgressName,'无') as DecorateProgressName,
                                            ISNULL(fs.FollowStageName,'无') as FollowStageName,
                                            CONVERT(VARCHAR,c.CreateDate,111) as CreateDate,
                                            CONVERT(VARCHAR,c.LastFollowDate,111) as LastFollowDate,
                                            CONVERT(VARCHAR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),111) as ExpirationDate,
                                            DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE()) as ExpHour,
                                            case c.IsDayStart when 'Y' then '正常' else '停止' end as IsDayStart,
                                            c.DelayDays
                                         FROM Customer c
                                            INNER JOIN CustomerFrom cf on cf.CustFromID=c.CustFromID AND cf.State='Y'
                                            INNER JOIN CustomerType ct on ct.CustomerTypeID=c.CustTypeID AND ct.State='Y' and ct.TypeAttribute='normal'
                                            INNER JOIN CustomerProduct cp on cp.CustomerProductID=c.CustProductID AND cp.State='Y'
                                            INNER JOIN BS_Admin ba on ba.ID=c.BelongUserID
                                            INNER JOIN CustomerFollow cfw on cfw.CustomerID=c.CustomerID and cfw.CFTrans=c.CustTrans
                                            LEFT JOIN DecorateProgress d on d.DecorateProgressID=cfw.CFDecorateProgress AND d.State='Y'
                                            LEFT JOIN FollowStage fs on fs.FollowStageID=cfw.CFStage AND fs.State='Y'
                                         WHERE c.State='Y' and c.CustPhone like '%{0}%' ", custPhone);

                    if (cf.IsDate(sdate) && cf.IsDate(edate))
                    {
                        reStr.AppendFormat(" and c.CreateDate>='{0}' and c.CreateDate<='{1}' ", sdate, edate);
                    }

                    if (custType != "ALL")
                    {
                        reStr.AppendFormat(" and ct.CustomerTypeID={0} ", custType);
                    }
                    if (decorateProgress != "ALL")
                    {
                        reStr.AppendFormat(" and d.DecorateProgressID={0} ", decorateProgress);
                    }
                    if (followStage != "ALL")
                    {
                        reStr.AppendFormat(" and fs.FollowStageID={0} ", followStage);
                    }
                    if (scope == "COM")
                    {
                        reStr.Append(" and DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE())>=0 ");
                    }
                    else if (scope == "PRI")
                    {
                        reStr.Append(" and DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE())<0 ");
                    }
                    if (tmpuid != "ALL")
                    {
                        reStr.AppendFormat(" and c.BelongUserID={0} ", tmpuid);
                    }
                    if (IsDayStart == "Y")
                    {
                        reStr.Append(" and c.IsDayStart='Y' ");
                    }
                    else if (IsDayStart == "N")
                    {
                        reStr.Append(" and c.IsDayStart='N' ");
                    }
                }

                // Sorts both branches by expiry date, earliest first, so customers who are
                // furthest overdue come first, and in the phone branch TOP 100 keeps the 100
                // earliest expiries.
                reStr.Append(" order by DATEADD(Day,c.CurrentDays,c.LastFollowDate) ");

                // The whole result is bound and GridView1 pages through it, so the count in LabMsg
                // is every matching customer, not just the rows on the current page.
                DataTable dt=db.SqlDataTable(reStr.ToString());
                if (dt.Rows.Count > 0)
                {
                    GridView1.PageSize = ar.GridViewPageSize();
                    GridView1.DataSource = dt;
                    GridView1.DataBind();

                    LabMsg.Text = "当前查询共有客户数：" + dt.Rows.Count + "，按姓名查询时最多显示100个(红色：超时；蓝色：停止；绿色：延期；黑色：普通)";
                    // Only the admin role has the export, delete and cycle buttons made visible
                    // here; for other roles those buttons keep whatever visibility they already
                    // had.
                    if (uf.AdminType == "admin")
                    {
                        BtExport.Visible = true;
                        BtDel.Visible = true;
                        BtEditDay.Visible = true;
                    }
                }
                else
                {
                    // With no rows, all three admin buttons are hidden whatever the role, so no
                    // action can be started from an empty list.
                    GridView1.DataBind();
                    //隐藏导出按钮
                    BtExport.Visible = false;
                    //隐藏删除按钮
                    BtDel.Visible = false;
                    BtEditDay.Visible = false;
                    LabMsg.Text = "当前查询无客户，请添加";
                }
            }
            catch (Exception ex)
            {
                LabMsg.Text = ex.Message;
                // Each failure path on this page registers the same startup call
                // ChangeMsgClass('Danger'), and success paths use 'Info'.
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        /// <summary>
        /// 格式处理
        /// </summary>
        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // A local copy shadows the field uf and is fetched again for each row that is bound.
            UserInfo uf = ar.GetUserInfo();

            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // The checks read cells by position: cell 11 must hold the IsDayStart text, cell
                // 10 the integer ExpHour and cell 13 an integer, and reordering the grid's columns
                // breaks them. Stopped rows turn blue, with cells 9 and 10 blanked. Otherwise
                // ExpHour 0 or more turns red, and failing that, cell 13 above 0 turns green; for
                // example, ExpHour -5 with cell 13 at 3 is green.
                if (e.Row.Cells[11].Text.Equals("停止", StringComparison.CurrentCultureIgnoreCase))
                {
                    e.Row.ForeColor = System.Drawing.Color.Blue;
                    e.Row.Cells[9].Text = "";
                    e.Row.Cells[10].Text = "";
                }
                else if (int.Parse(e.Row.Cells[10].Text) >= 0)
                {
                    e.Row.ForeColor = System.Drawing.Color.Red;
                }
                else if (int.Parse(e.Row.Cells[13].Text) > 0)
                {
                    e.Row.ForeColor = System.Drawing.Color.DarkGreen;
                }

                // Sales users cannot open the edit panel from a row, and non-admins get no
                // selection box. A hidden checkbox never reads as checked, so BtMenuDel_Click and
                // BtMenuEdit_Click collect nothing for those users.
                if(uf.AdminType=="saler")
                {
                    Button ButtonEdit = (Button)e.Row.Cells[12].FindControl("ButtonEdit");
                    ButtonEdit.Visible = false;
                }
                if (uf.AdminType != "admin")
                {
                    CheckBox chkSelect = e.Row.Cells[0].FindControl("CheckSelect") as CheckBox;
                    chkSelect.Visible = false;
                }
            }
        }

        /// <summary>
        /// 点击编辑中断
        /// </summary>
        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // Leaves row edit mode and rebinds from a new query, since the grid's data source is
            // not kept across postbacks.
            GridView1.EditIndex = -1;
            ShowData();
        }

        /// <summary>
        /// 翻页
        /// </summary>
        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The new page index must be set before ShowData rebinds; otherwise the grid would
            // redraw the old page.
            GridView1.PageIndex = e.NewPageIndex;
            ShowData();
        }



        //-------------------编辑-------------------
        protected void BtMenuList_Click(object sender, EventArgs e)
        {
            // Returns from the edit panel, shows the filter controls again and re-runs the query,
            // which also decides again whether the admin buttons are visible.
            PanelData.Visible = true;
            PanelEdit.Visible = false;

            StyleList();
            ShowData();
        }

        //查询界面
        protected void StyleList()
        {
            DDLCustomerType.Visible = true;
            DDLDecorateProgress.Visible = true;
            DDLFollowStage.Visible = true;
            TxtCustPhone_Find.Visible = true;
            TxtStartDate.Visible = true;
            TxtEndDate.Visible = true;
            DDLUserID.Visible = true;
            DDLCustomerSel.Visible = true;
            DDLIsDayStart.Visible = true;
        }

        //编辑界面
        protected void StyleEdit()
        {
            // Hides the filters and all three admin buttons while editing; StyleList does not show
            // the buttons again, and that is left to ShowData.
            BtDel.Visible = false;
            DDLCustomerType.Visible = false;
            DDLDecorateProgress.Visible = false;
            DDLFollowStage.Visible = false;
            TxtCustPhone_Find.Visible = false;
            TxtStartDate.Visible = false;
            TxtEndDate.Visible = false;
            DDLUserID.Visible = false;
            DDLCustomerSel.Visible = false;
            DDLIsDayStart.Visible = false;

            BtEditDay.Visible = false;
            BtExport.Visible = false;
        }

        //初始化编辑函数
        protected void InitDdlEdit()
        {
            //初始化意向产品
            db.BindDDLList(DDLCustProductID_Edit, "N", "CustomerProduct", "CustomerProductID", "ProductName", "State='Y'", "ProductName");
            //初始化客户来源
            db.BindDDLList(DDLCustFromID_Edit, "N", "CustomerFrom", "CustFromID", "FromName", "State='Y'", "FromName");
            //初始化客户类型
            db.BindDDLList(DDLCustTypeID_Edit, "N", "CustomerType", "CustomerTypeID", "TypeName", "State='Y' and TypeAttribute='normal'", "TypeName");
            //初始化所属用户
            string reStr = @"SELECT ID,
                            CASE AdminType WHEN 'admin' THEN '管理员-' + UserName
                                WHEN 'checker' THEN '检查员-'+ UserName
                                WHEN 'saler' THEN '销售员-' + UserName
                                ELSE UserName 
                            END AS UserName 
                        FROM BS_Admin
                        WHERE State='Y'
                        ORDER BY AdminType,UserName";
            // The owner list uses the same query as the filter list, so its values line up with
            // BelongUserID. All four edit lists must be bound before FindCustomerDetailForEdit
            // sets SelectedValue, because setting a value the list does not contain throws
            // ArgumentOutOfRangeException.
            db.BindDDLBySql(DDLUserID_Edit, "N", "ID", "UserName", reStr);
        }

        //customer详细信息载入
        protected void FindCustomerDetailForEdit(Int64 ID)
        {
            // Reads one active customer by ID together with its current ExpHour; CustBirth is
            // formatted with style 111 (yyyy/mm/dd).
            StringBuilder reStr = new StringBuilder();

            reStr.AppendFormat(@"SELECT c.CustomerID,c.CustName,c.CustAddress,c.CustFromID,
                                    c.CustTypeID,c.CustProductID,c.CustPhone,c.CustQQ,c.IsDayStart,
                                    CONVERT(VARCHAR,c.CustBirth,111) as CustBirth,c.BelongUserID,
                                    DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE()) as ExpHour
                                 FROM Customer c
                                    INNER JOIN BS_Admin ba on ba.ID=c.BelongUserID
                                 WHERE c.CustomerID={0} and c.State='Y' ",ID);

            // If the customer has no active row, for example after a soft delete, Rows[0] throws,
            // and the caller's catch in GridView1_RowCommand shows "操作失败".
            DataTable dt = db.SqlDataTable(reStr.ToString());

            TxtCustName_Edit.Text = dt.Rows[0]["CustName"].ToString();
            TxtCustBirth_Edit.Text = dt.Rows[0]["CustBirth"].ToString();
            TxtCustQQ_Edit.Text = dt.Rows[0]["CustQQ"].ToString();
            TxtCustPhone_Edit.Text = dt.Rows[0]["CustPhone"].ToString();
            TxtCustAddress_Edit.Text = dt.Rows[0]["CustAddress"].ToString();
            DDLCustFromID_Edit.SelectedValue = dt.Rows[0]["CustFromID"].ToString();
            DDLCustTypeID_Edit.SelectedValue = dt.Rows[0]["CustTypeID"].ToString();
            // Setting Text on a DropDownList selects the item whose value matches, the same as
            // setting SelectedValue.
            DDLCustProductID_Edit.Text=dt.Rows[0]["CustProductID"].ToString();
            DDLUserID_Edit.SelectedValue = dt.Rows[0]["BelongUserID"].ToString();
            // Keeps the owner as loaded, so that BT_Edit_Click can tell whether the owner list was
            // changed and the cycle must restart.
            TxtUserID_Edit.Text = dt.Rows[0]["BelongUserID"].ToString();

            string IsDayStart = dt.Rows[0]["IsDayStart"].ToString();
            // Stopped cycles show a fixed label. For running cycles the hours are shown as overdue
            // or as remaining: ExpHour 30 reads "超时 30 小时" in red, and -12 reads "还有 12 小时" in
            // black.
            if (IsDayStart.Equals("N"))
            {
                LabCustHours.Text = "周期状态停止";
                LabCustHours.ForeColor = System.Drawing.Color.Black;
            }
            else
            {
                Int32 expHour = System.Convert.ToInt32(dt.Rows[0]["ExpHour"].ToString());
                if (expHour >= 0)
                {
                    LabCustHours.Text = "(周期状态正常),跟进时间已超时 " + expHour + " 小时";
                    LabCustHours.ForeColor = System.Drawing.Color.Red;
                }
                else
                {
                    LabCustHours.Text = "(周期状态正常),距离超时还有 " + (-expHour) + " 小时";
                    LabCustHours.ForeColor = System.Drawing.Color.Black;
                }
            }
        }        

        /// <summary>
        /// 数据更新
        /// </summary>
        protected void BT_Edit_Click(object sender, EventArgs e)
        {
            // Checks run in order and each later one is skipped once reBool is false, so reStr
            // holds only the first problem found.
            bool reBool = true;
            string reStr = "";

            // The ID comes from the hidden box that GridView1_RowCommand filled when the edit
            // panel was opened.
            Int64 tmpID = System.Int64.Parse(TxtCustID_Edit.Text.ToString());
            //编辑页面
            string custName = cf.InitString(TxtCustName_Edit.Text.ToString());
            string custAddress = cf.InitString(TxtCustAddress_Edit.Text.ToString());
            string custFromID = DDLCustFromID_Edit.SelectedValue.ToString();
            string custTypeID = DDLCustTypeID_Edit.SelectedValue.ToString();
            string custProductID = DDLCustProductID_Edit.SelectedValue.ToString();
            string custPhone = cf.InitString(TxtCustPhone_Edit.Text.ToString());
            string custQQ = cf.InitString(TxtCustQQ_Edit.Text.ToString());
            string custBirth = cf.InitString(TxtCustBirth_Edit.Text.ToString());
            string belongUserID = DDLUserID_Edit.SelectedValue.ToString();
            string oldBelongUserID = TxtUserID_Edit.Text.ToString();

            if (custName == "")
            {
                reBool = false;
                reStr = "请输入客户姓名";
            }
            else if (custName.Length > 20)
            {
                reBool = false;
                reStr = "客户姓名不得大于20字";
            }
            if (reBool)
            {
                // An empty birthday is stored as 1900-01-01, so the update always writes a date
                // into CustBirth.
                if (custBirth == "")
                {
                    custBirth = "1900-01-01";
                }
                else if (!cf.IsDate(custBirth))
                {
                    reBool = false;
                    reStr = "生日格式错误";
                }
            }
            if (reBool && custFromID == "")
            {
                reBool = false;
                reStr = "请选择客户来源";
            }
            if (reBool && custTypeID == "")
            {
                reBool = false;
                reStr = "请选择客户类型";
            }
            if (reBool && custProductID == "")
            {
                reBool = false;
                reStr = "请选择意向产品";
            }

            if (reBool)
            {
                if (custPhone == "")
                {
                    reBool = false;
                    reStr = "请输入联系电话";
                }
                else if (custPhone.Length > 20)
                {
                    reBool = false;
                    reStr = "联系电话不得大于20字";
                }
                else if (db.IsExistInTable("select top 1 CustomerID from Customer where CustPhone='" + custPhone + "' and CustomerID<>" + tmpID + " "))
                {
                    reBool = false;
                    reStr = "联系电话[" + custPhone + "]已存在，不允许添加";
                }
            }

            // QQ/WeChat is optional; length and uniqueness are checked only when it is filled in,
            // using the same rule of excluding this customer.
            if (reBool && custQQ != "")
            {
                if (custQQ.Length > 50)
                {
                    reBool = false;
                    reStr = "QQ/微信号码不得大于50字";
                }
                else if (db.IsExistInTable("select top 1 CustomerID from Customer where CustQQ='" + custQQ + "' and CustomerID<>" + tmpID + " "))
                {
                    reBool = false;
                    reStr = "QQ/微信号码[" + custQQ + "]已存在，不允许添加";
                }
            }

            if (reBool)
            {
                if (custAddress == "")
                {
                    reBool = false;
                    reStr = "请输入客户地址";
                }
                else if (custAddress.Length > 50)
                {
                    reBool = false;
                    reStr = "客户地址不得大于50字";
                }
            }

            //数据处理
            if (reBool)
            {
                try
                {
                    // The list values and the birthday are normalised inside the try, so a bad
                    // value becomes a failure message rather than an unhandled error.
                    custFromID = SqlIdText(custFromID);
                    custTypeID = SqlIdText(custTypeID);
                    custProductID = SqlIdText(custProductID);
                    belongUserID = SqlIdText(belongUserID);
                    custBirth = SqlDateText(custBirth);

                    // This value is written as the update's EditUserID and as the follow record's
                    // CreateUserID.
                    string adminID = ar.GetIDByUserID("admin");
                    string tmpCycleDays = ar.SiteCycleDays().ToString();   //平台客户基础周期天数

                    Int64 maxTrans = 0;
                    string nowDate = String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);

                    List<string> cmdList = new List<string>();
                    //客户跟进最大次数
                    StringBuilder reSql = new StringBuilder();
                    // Reads the next transaction number: a customer with CustTrans 4 gives
                    // maxTrans 5, and the new follow row copies the one at CFTrans 4.
                    reSql.AppendFormat("select CustTrans+1 from Customer where CustomerID={0}",tmpID);
                    SqlDataReader tmpReader = db.ExcuteReader(reSql.ToString());
                    while (tmpReader.Read())
                    {
                        maxTrans = Int64.Parse(tmpReader[0].ToString());
                    }
                    // The reader is closed before the transaction runs, so the connection is not
                    // still reading when the commands are sent.
                    tmpReader.Close();

                    // If no row was read, maxTrans stays 0 and is raised to 1, so the copy below
                    // looks for CFTrans 0.
                    if (maxTrans == 0)
                    {
                        maxTrans = 1;
                    }

                    //更新语句
                    reSql.Clear();
                    // The placeholders are filled out of order: {10} is the new CustTrans and {11}
                    // is the owner. Moving CustTrans to maxTrans makes the list's join
                    // cfw.CFTrans=c.CustTrans point at the follow row inserted next; if that
                    // insert copies nothing, the customer drops out of ShowData's results.
                    reSql.AppendFormat(@" update Customer set CustTrans={10}
                                            ,CustName='{0}',CustAddress='{1}'
                                            ,CustFromID={2},CustTypeID={3}
                                            ,CustProductID={4},CustPhone='{5}'
                                            ,CustQQ='{6}',EditUserID={7}
                                            ,EditDate='{8}',CustBirth='{9}',BelongUserID={11} ",
                          custName, custAddress, custFromID, custTypeID, custProductID,
                          custPhone, custQQ, adminID, nowDate, custBirth, maxTrans,belongUserID);

                    // A different owner restarts the cycle from now and turns it on; both sides
                    // are plain integer text, so an unchanged owner compares equal.
                    if (belongUserID != oldBelongUserID)
                    {
                        reSql.AppendFormat(@" ,LastFollowDate='{0}',IsDayStart='Y' ",nowDate);
                    }

                    reSql.AppendFormat(" where CustomerID={0}",tmpID);

                    cmdList.Add(reSql.ToString());

                    //跟进记录
                    reSql.Clear();
                    // Copies the previous follow row (CFTrans maxTrans-1) into a new row at
                    // maxTrans, with CustFollID from at.AutoNewStrID(). In the copy, CFType
                    // becomes the new customer type ID, CFOther holds the edit note and CFTranType
                    // is 'EDIT'.
                    reSql.AppendFormat(@"INSERT INTO CustomerFollow
                                         (CustFollID,CustomerID,CFTrans,CFFollowType,CFHouseModel,CFDecorateProgress
                                         ,CFProperty,CFStage,CFType,CFOther,CFTranType,CreateUserID)
                                     SELECT 
                                         {0},CustomerID,{1},CFFollowType,CFHouseModel,CFDecorateProgress
                                         ,CFProperty,CFStage,{6},'{2}','EDIT',{3}
                                      FROM CustomerFollow WHERE CustomerID={4} and CFTrans={5} ",
                                     at.AutoNewStrID(),maxTrans,"修改客户基础资料",adminID,tmpID,(maxTrans-1),custTypeID);

                    cmdList.Add(reSql.ToString());

                    // The update and the insert go to ExecuteSqlTran as one list, and a result
                    // above zero counts as success. The details are then reloaded so the
                    // overdue-hours label reflects any cycle restart.
                    if (db.ExecuteSqlTran(cmdList) > 0)
                    {
                        LabMsg.Text = "编辑客户资料成功[" + custName + "]";
                        if (belongUserID != oldBelongUserID)
                        {
                            LabMsg.Text += "，且周期状态已启动，重置周期";
                        }
                        FindCustomerDetailForEdit(tmpID);
                    }
                    else
                    {
                        LabMsg.Text = "编辑客户资料失败[" + custName + "]";
                        Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                    }
                }
                catch (Exception ex)
                {
                    // The message keeps the customer name and adds the exception text after it.
                    LabMsg.Text = "编辑客户资料失败[" + custName + "]" + ex.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = reStr;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        //删除所有选择的记录
        protected void BtMenuDel_Click(object sender, EventArgs e)
        {
            bool reBool = true;
            string reStr = "";

            int tmpSelected = 0;

            List<string> slist = new List<string>();

            string reSql = "";

            // GridView1.Rows holds only the rows on the current page, so only checked customers on
            // the visible page are collected, by their data keys.
            for (int i = 0; i < GridView1.Rows.Count; i++)
            {
                CheckBox chkSelect = (CheckBox)GridView1.Rows[i].Cells[0].FindControl("CheckSelect");
                string tmpKeyID = GridView1.DataKeys[i].Value.ToString();

                if (chkSelect.Checked)
                {
                    tmpSelected = tmpSelected + 1;
                    slist.Add(tmpKeyID);
                }
            }

            if (reBool)
            {
                if (tmpSelected == 0)
                {
                    reBool = false;
                    reStr = "请勾选需要删除的数据";
                }
                else
                {
                    try
                    {
                        foreach (string tmpID in slist)
                        {
                            // Each delete is a separate statement setting State='N' rather than a
                            // removal, so the customer vanishes from every query that requires
                            // State='Y'. If a later statement fails, the earlier ones stay
                            // applied, and the message still reports the whole selected count as
                            // failed.
                            if (tmpID != "")
                            {
                                reSql = "update Customer set State='N' where CustomerID='" + SqlIdText(tmpID) + "'";

                                db.ExcuteCommandSql(reSql);
                            }
                        }
                        // Refreshes the grid before the message is set; ShowData has its own
                        // catch, so a query error there does not reach this method's catch.
                        ShowData();
                        reStr = "删除[" + tmpSelected + "]笔数据成功";
                    }
                    catch (Exception ex)
                    {
                        reBool = false;
                        reStr = "删除数据失败[" + tmpSelected + "]" + ex.Message.ToString();
                    }
                }
            }

            if (reBool)
            {
                LabMsg.Text = reStr;
                // Success messages are styled with 'Info'; failures below use 'Danger'.
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Info')", true);

            }
            else
            {
                LabMsg.Text = reStr;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }

            //关闭Dialog
            Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "$(this).dialog('close')", true);
        }


        /// <summary>
        /// Only EditUI and ViewUI are handled; any other command name passes through with no
        /// effect.
        /// </summary>
        protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (e.CommandName.Equals("EditUI"))
                {
                    Int64 CustomerID = Int64.Parse(e.CommandArgument.ToString());
                    TxtCustID_Edit.Text = CustomerID.ToString();
                    PanelData.Visible = false;
                    PanelEdit.Visible = true;

                    // Only admins can reassign the owner. A disabled list is not posted back, so
                    // for other roles its SelectedValue comes from view state and stays the owner
                    // that was loaded.
                    if (uf.AdminType == "admin")
                    {
                        DDLUserID_Edit.Enabled = true;
                    }
                    else
                    {
                        DDLUserID_Edit.Enabled = false;
                    }

                    // The order matters: the lists are bound first, then the customer's values are
                    // selected in them, then the filters are hidden.
                    InitDdlEdit();
                    FindCustomerDetailForEdit(CustomerID);
                    StyleEdit();

                    LabMsg.Text = "修改客户资料[" + TxtCustName_Edit.Text + "]";
                }
                else if (e.CommandName.Equals("ViewUI"))
                {
                    string tmpID = e.CommandArgument.ToString();
                    string httpUrl = "~/Public/ViewCustomer.aspx?ID=" + tmpID;

                    // Opens the read-only customer page for this ID in a new window, with the
                    // given size and toolbar settings.
                    at.RedirectForView(Response, httpUrl, "_blank", "'toolbar=0,scrollbars=1,status=0,menubar=0,resizable=1,top=0,left=0,height=800,width=1000");
                    LabMsg.Text = "请至打开的新窗口查看";
                }
            }
            catch
            {
                // Any failure here, such as a non-numeric argument or a customer with no active
                // row, gets the same generic message.
                LabMsg.Text = "操作失败";
            }
        }
        //导出EXCEL
        protected void BtExport_Click(object sender, EventArgs e)
        {
            // Reads the same filters as ShowData; scope, the list filters and the phone go to
            // at.ExportExcelTable as separate arguments, while dates, owner and cycle state go in
            // as a WHERE fragment.
            string scope = DDLCustomerSel.SelectedValue.ToString();
            string custType = DDLCustomerType.SelectedValue.ToString();
            string decorateProgress = DDLDecorateProgress.SelectedValue.ToString();
            string followStage = DDLFollowStage.SelectedValue.ToString();
            string custPhone = TxtCustPhone_Find.Text.ToString();
            string tmpuid = DDLUserID.SelectedValue.ToString();
            string IsDayStart = DDLIsDayStart.SelectedValue.ToString();
            custPhone = cf.InitString(custPhone);

            if (custType != "ALL")
            {
                custType = SqlIdText(custType);
            }
            if (decorateProgress != "ALL")
            {
                decorateProgress = SqlIdText(decorateProgress);
            }
            if (followStage != "ALL")
            {
                followStage = SqlIdText(followStage);
            }

            // With no time added, the start date parses as midnight, so both paths get the same
            // range as ShowData.
            string sdate = TxtStartDate.Text.ToString();
            string edate = TxtEndDate.Text.ToString() + " 23:59:59";

            //与列表相同的条件：建档日期、归属及周期状态
            string strWhere=" 1=1 ";
            // The fragment starts with " 1=1 " so each condition can be added with a leading "and"
            // whether or not earlier conditions were added.
            if (cf.IsDate(sdate) && cf.IsDate(edate))
            {
                strWhere += String.Format(" and c.CreateDate>='{0}' and c.CreateDate<='{1}' ",SqlDateText(sdate),SqlDateText(edate));
            }
            if (tmpuid != "ALL")
            {
                strWhere += " and c.BelongUserID=" + SqlIdText(tmpuid) + " ";
            }
            if (IsDayStart == "Y")
            {
                strWhere += " and c.IsDayStart='Y' ";
            }
            else if (IsDayStart == "N")
            {
                strWhere += " and c.IsDayStart='N' ";
            }

            GridView2.DataSource = at.ExportExcelTable(scope, custType, decorateProgress, followStage, custPhone, "normal",strWhere);
            GridView2.DataBind();

            // The timestamp uses the yyyyMMddHHmmss format, so the name is "AllCustomer" followed
            // by 14 digits and ".xls".
            string filename = "AllCustomer" + System.DateTime.Now.ToString("yyyyMMddHHmmss");
            filename = filename + ".xls";

            at.ExportExcelFromGridView(filename, this.GridView2);
            // GridView2 is cleared after the export, so it is left with no rows.
            GridView2.DataSource = null;
            GridView2.DataBind();

        }

        /// <summary>
        /// The empty override turns off the Page check that throws when a server control such as
        /// GridView2 is rendered outside a runat=server form.
        /// </summary>
        public override void VerifyRenderingInServerForm(Control control)
        {

        }

        //修改周期状态
        protected void BtMenuEdit_Click(object sender, EventArgs e)
        {

            bool reBool = true;
            string reStr = "";

            int tmpSelected = 0;
            List<string> slist = new List<string>();
            string reSql = "";
            // As with delete, only checked rows on the current page are collected; each one adds
            // an update and then an insert to slist, and that order matters for the insert's CASE.
            for (int i = 0; i < GridView1.Rows.Count; i++)
            {
                CheckBox chkSelect = (CheckBox)GridView1.Rows[i].Cells[0].FindControl("CheckSelect");
                string tmpKeyID = GridView1.DataKeys[i].Value.ToString();
                StringBuilder reSql1 = new StringBuilder();
                if (chkSelect.Checked)
                {
                    // Only keys of checked rows are normalised; unchecked keys are never used.
                    tmpKeyID = SqlIdText(tmpKeyID);
                }
                if (chkSelect.Checked)
                {
                    tmpSelected = tmpSelected + 1;
                    // Flips IsDayStart between Y and N and moves CustTrans on by one, so the
                    // list's join expects a follow row one step higher.
                    reSql = string.Format("update Customer set IsDayStart=case when IsDayStart='Y' then 'N' else 'Y' end,CustTrans=CustTrans+1 where CustomerID='{0}'", tmpKeyID);
                    slist.Add(reSql);

                    // The new follow row copies the highest CFTrans row and adds one to it. The
                    // CASE runs after the flip in the same transaction, so a customer going from Y
                    // to N reads 'N' and gets {3}, the "normal to stopped" note, while N to Y gets
                    // {4}.
                    reSql1.AppendFormat(@"INSERT INTO CustomerFollow
                                         (CustFollID,CustomerID,CFTrans,CFFollowType,CFHouseModel,CFDecorateProgress
                                         ,CFProperty,CFStage,CFType,CFOther,CFTranType,CreateUserID)
                                        SELECT
	                                        {0}
	                                        ,cf.CustomerID
	                                        ,cf.CFTrans + 1
	                                        ,cf.CFFollowType
	                                        ,cf.CFHouseModel
	                                        ,cf.CFDecorateProgress
	                                        ,cf.CFProperty
	                                        ,cf.CFStage
	                                        ,cf.CFType
	                                        ,CASE
		                                        WHEN c.IsDayStart = 'Y' THEN '{4}'
		                                        ELSE '{3}'
	                                        END
	                                        ,'EDIT'
	                                        ,'{1}'
                                        FROM CustomerFollow cf
                                        INNER JOIN Customer c
	                                        ON c.CustomerID = cf.CustomerID
                                        WHERE cf.CustomerID = {2}
                                        AND cf.CFTrans = (SELECT
		                                        MAX(cftrans)
	                                        FROM CustomerFollow
	                                        WHERE CustomerID = {2}) ",
                                     at.AutoNewStrID(), ar.GetIDByUserID("admin"), tmpKeyID, "客户周期由正常改为停止", "客户周期由停止改为正常");

                    slist.Add(reSql1.ToString());
                }
            }
            if (reBool)
            {
                if (tmpSelected == 0)
                {
                    reBool = false;
                    reStr = "请勾选需要修改周期状态的数据";
                }
                else
                {

                    //执行更新
                    try
                    {
                        // Unlike delete, every update and insert runs in one ExecuteSqlTran call,
                        // and a result above zero counts as success for all selected rows.
                        if (db.ExecuteSqlTran(slist) > 0)
                        {
                            ShowData();
                            reStr = "修改[" + tmpSelected + "]笔数据的周期状态成功";
                        }
                        else
                        {
                            reBool = false;
                            reStr = "修改数据的周期状态失败[" + tmpSelected + "]";
                        }

                    }
                    catch (Exception ex)
                    {
                        reBool = false;
                        reStr = "修改数据的周期状态失败[" + tmpSelected + "]" + ex.Message.ToString();
                    }
                }
            }
            if (reBool)
            {
                LabMsg.Text = reStr;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Info')", true);

            }
            else
            {
                LabMsg.Text = reStr;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }

            //关闭Dialog
            Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "$(this).dialog('close')", true);
        }
    }
}
