/*
 * Admin page that lists customers whose customer type has TypeAttribute 'safe', filters them, and
 * lets an admin soft-delete them, export them, or move one back to a 'normal' type. The first load
 * fills the filter lists and a 90-day date range, then runs ShowData, which builds the SQL from
 * the filters and binds GridView1. Paging, cancel, list and delete all re-run ShowData, because
 * the grid keeps no data source between requests. The EditUI row command stores the customer ID in
 * TxtCustID_Edit and swaps PanelData for PanelEdit. BT_Edit_Click later reads that ID and runs the
 * activation update and the follow-up insert together. Checks on ar.GetUserInfo().AdminType hide
 * the delete, edit and export controls from users who are not 'admin'.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Collections.Generic;

using Elrorex.App_Code;

namespace Elrorex
{
    /// <summary>
    /// Code-behind for the page, which lives for one request, so the helper fields at the bottom
    /// and all filter values are rebuilt on every postback.
    /// </summary>
    public class SafeCustomer : System.Web.UI.Page
    {
        /// <summary>
        /// ASP.NET fills each protected control field from the markup control with the same ID, so
        /// renaming a field here needs the matching ID there.
        /// </summary>
        protected Label LabMsg;
        protected Button BtMenuList;
        protected Button BtMenuDel;
        protected Button BtDel;
        protected Button BtExport;
        protected TextBox TxtStartDate;
        protected TextBox TxtEndDate;
        protected DropDownList DDLCustomerType;
        protected DropDownList DDLDecorateProgress;
        protected DropDownList DDLFollowStage;
        protected DropDownList DDLUserID;
        protected TextBox TxtCustPhone_Find;
        protected Button BtSearch;
        protected Panel PanelEdit;
        protected TextBox TxtCustName_Edit;
        protected TextBox TxtCustID_Edit;
        protected DropDownList DDLCustFromID_Edit;
        protected DropDownList DDLCustProductID_Edit;
        protected TextBox TxtCustQQ_Edit;
        protected TextBox TxtCustBirth_Edit;
        protected DropDownList DDLCustTypeID_Edit;
        protected TextBox TxtCustPhone_Edit;
        protected DropDownList DDLUserID_Edit;
        protected Label LabUserName_Edit;
        protected TextBox TxtCustAddress_Edit;
        protected Button BT_Edit;
        protected Panel PanelData;
        protected GridView GridView1;
        protected GridView GridView2;

        /// <summary>
        /// ar.AdminRight() is called first on every request, before any control is touched. Only
        /// the first GET fills the lists and runs the default search. On postbacks the lists keep
        /// their items through view state, and the event handler that fired decides what to load.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            ar.AdminRight();
            PageIcon = ar.GetIconPath("admin");            
            if (!Page.IsPostBack)
            {
                InitGrade();
                PanelData.Visible = true;
                PanelEdit.Visible = false;
                // Reuses the search handler so the first view and a Search click take the same
                // ShowData path.
                BtSearch_Click(sender, e);
            }
        }
        /// <summary>
        /// Sets the default date range to the 90 days ending today, in the yyyy-MM-dd form ShowData
        /// expects before it appends a time of day, then binds the four filter lists. Each bind
        /// passes "ALL" as its second argument, the same string that NumericFilter and ShowData
        /// treat as no filter.
        /// </summary>
        protected void InitGrade()
        {
            DateTime dt = DateTime.Now;
            TxtStartDate.Text = string.Format("{0:yyyy-MM-dd}",dt.AddDays(-90));
            TxtEndDate.Text = string.Format("{0:yyyy-MM-dd}", dt);
            // Rows whose EndStage is 'Y' get a marker appended to their name so that end stages
            // stand out. Only State='Y' stages are listed, in FlowOrderID order.
            string sql = @"SELECT DecorateProgressID,
                            CASE EndStage WHEN 'Y' THEN DecorateProgressName+'(结束)' ELSE DecorateProgressName END AS DecorateProgressName 
                        FROM DecorateProgress
                        WHERE State='Y'
                        ORDER BY FlowOrderID";
            db.BindDDLBySql(DDLDecorateProgress, "ALL", "DecorateProgressID", "DecorateProgressName", sql);
            // Only customer types with TypeAttribute='safe' are offered, which matches the join
            // condition in ShowData.
            db.BindDDLList(DDLCustomerType, "ALL", "CustomerType", "CustomerTypeID", "TypeName", "State='Y' and TypeAttribute='safe'","TypeName");
            db.BindDDLList(DDLFollowStage, "ALL", "FollowStage", "FollowStageID", "FollowStageName", "State='Y'","FlowOrderID");
            // User names get a prefix chosen by AdminType, and the ORDER BY groups users by role
            // before name.
            sql = @"SELECT ID,
                        CASE AdminType WHEN 'admin' THEN '管理员-' + UserName
                            WHEN 'checker' THEN '检查员-'+ UserName
                            WHEN 'saler' THEN '销售员-' + UserName
                            ELSE UserName 
                        END AS UserName 
                    FROM BS_Admin
                    WHERE State='Y'
                    ORDER BY AdminType,UserName";
            db.BindDDLBySql(DDLUserID, "ALL", "ID", "UserName", sql);
        }

        protected void BtSearch_Click(object sender, EventArgs e)
        {
            ShowData();
        }
        /// <summary>
        /// Reads the filters, builds one SELECT and binds the result to GridView1. With no phone
        /// text it returns every matching row. With phone text it adds a LIKE on CustPhone and TOP
        /// 100. Any exception, including a FormatException from NumericFilter or from the date
        /// parse, ends in the catch, which shows the message in LabMsg.
        /// </summary>
        protected void ShowData()
        {
            UserInfo ui = ar.GetUserInfo();
            // Users who are not admin lose the delete button on every call, which also undoes
            // StyleList showing it.
            if (ui.AdminType !="admin")
            {
                BtDel.Visible = false;
            }
            try
            {
                // NumericFilter throws on any value other than "ALL" or integer text, so only
                // integers reach the WHERE clauses appended below.
                string sCustomerType = NumericFilter(DDLCustomerType.SelectedValue.ToString());
                string sDecorateProgress = NumericFilter(DDLDecorateProgress.SelectedValue.ToString());
                string sFollowStage = NumericFilter(DDLFollowStage.SelectedValue.ToString());
                string sPhone = TxtCustPhone_Find.Text.ToString();
                string sUserID = NumericFilter(DDLUserID.SelectedValue.ToString());
                sPhone = cf.InitString(sPhone);
                // Whole days are searched: for an end date in yyyy-MM-dd form the upper bound
                // becomes that day at 23:59:59, so rows followed up late on the end date still
                // match.
                string sGradeDate_Start = TxtStartDate.Text.ToString() + " 00:00:00";
                string sGradeDate_End = TxtEndDate.Text.ToString() + " 23:59:59";
                StringBuilder sb = new StringBuilder();
                if (sPhone == "")
                {
                    // CustomerFollow is matched on CFTrans=c.CustTrans, the follow-up rows of the
                    // customer's current transaction. A customer with no such row is dropped by
                    // the INNER JOIN. DecorateProgress and FollowStage are LEFT JOINs, and a
                    // missing name comes back as the literal given in ISNULL.
                    sb.Append(@"SELECT c.CustomerID,c.CustName,c.CustAddress,cf.FromName,ct.TypeName,
                                            cp.ProductName,c.CustPhone,c.CustQQ,c.CustChat,
                                            ISNULL(d.DecorateProgressName,'无') as DecorateProgressName,
                                            ISNULL(fs.FollowStageName,'无') as FollowStageName,
                                            CONVERT(VARCHAR,c.CreateDate,111) as CreateDate,
                                            CONVERT(VARCHAR,c.LastFollowDate,111) as LastFollowDate,
                                            CONVERT(VARCHAR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),111) as ExpirationDate,
                                            DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE()) as ExpHour,
                                            ba.UserName
                                         FROM Customer c
                                            INNER JOIN CustomerFrom cf on cf.CustFromID=c.CustFromID AND cf.State='Y'
                                            INNER JOIN CustomerType ct on ct.CustomerTypeID=c.CustTypeID AND ct.State='Y' and ct.TypeAttribute='safe'
                                            INNER JOIN CustomerProduct cp on cp.CustomerProductID=c.CustProductID AND cp.State='Y'
                                            INNER JOIN BS_Admin ba on ba.ID=c.BelongUserID
                                            INNER JOIN CustomerFollow cfw on cfw.CustomerID=c.CustomerID and cfw.CFTrans=c.CustTrans
                                            LEFT JOIN DecorateProgress d on d.DecorateProgressID=cfw.CFDecorateProgress AND d.State='Y'
                                            LEFT JOIN FollowStage fs on fs.FollowStageID=cfw.CFStage AND fs.State='Y'
                                         WHERE c.State='Y' ");
                    // Both bounds must pass cf.IsDate before DateTime.Parse is used. If either
                    // date box fails, no date condition is added and the range is unbounded.
                    if (cf.IsDate(sGradeDate_Start) && cf.IsDate(sGradeDate_End))
                    {
                        sb.AppendFormat(" and c.LastFollowDate>='{0:yyyy-MM-dd HH:mm:ss}' and c.LastFollowDate<='{1:yyyy-MM-dd HH:mm:ss}' ",DateTime.Parse(sGradeDate_Start),DateTime.Parse(sGradeDate_End));
                    }
                    if (sCustomerType != "ALL")
                    {
                        sb.AppendFormat(" and ct.CustomerTypeID={0} ", sCustomerType);
                    }
                    if (sDecorateProgress != "ALL")
                    {
                        // Filtering on d.DecorateProgressID drops rows whose LEFT JOIN found no
                        // progress, so choosing a stage never returns the rows shown with the
                        // ISNULL default.
                        sb.AppendFormat(" and d.DecorateProgressID={0} ", sDecorateProgress);
                    }
                    if (sFollowStage != "ALL")
                    {
                        sb.AppendFormat(" and fs.FollowStageID={0} ", sFollowStage);
                    }
                    // Through the join, ba.ID is the customer's BelongUserID, so this keeps only
                    // customers owned by the chosen user.
                    if (sUserID != "ALL")
                    {
                        sb.AppendFormat(" and ba.ID={0} ", sUserID);
                    }
                }
                else
                {
                    sb.Clear();
                    // Uses the same column list and joins as the other branch, plus the phone LIKE
                    // and TOP 100. Single quotes in the phone text are doubled so the value stays
                    // inside its string literal. A change to the SELECT has to be made in both
                    // branches to keep the grid columns the same.
                    sb.AppendFormat(@"SELECT top 100 c.CustomerID,c.CustName,c.CustAddress,cf.FromName,ct.TypeName,
                                            cp.ProductName,c.CustPhone,c.CustQQ,c.CustChat,
                                            ISNULL(d.DecorateProgressName,'无') as DecorateProgressName,
                                            ISNULL(fs.FollowStageName,'无') as FollowStageName,
                                            CONVERT(VARCHAR,c.CreateDate,111) as CreateDate,
                                            CONVERT(VARCHAR,c.LastFollowDate,111) as LastFollowDate,
                                            CONVERT(VARCHAR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),111) as ExpirationDate,
                                            DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE()) as ExpHour,
                                            ba.UserName
                                         FROM Customer c
                                            INNER JOIN CustomerFrom cf on cf.CustFromID=c.CustFromID AND cf.State='Y'
                                            INNER JOIN CustomerType ct on ct.CustomerTypeID=c.CustTypeID AND ct.State='Y' and ct.TypeAttribute='safe'
                                            INNER JOIN CustomerProduct cp on cp.CustomerProductID=c.CustProductID AND cp.State='Y'
                                            INNER JOIN BS_Admin ba on ba.ID=c.BelongUserID
                                            INNER JOIN CustomerFollow cfw on cfw.CustomerID=c.CustomerID and cfw.CFTrans=c.CustTrans
                                            LEFT JOIN DecorateProgress d on d.DecorateProgressID=cfw.CFDecorateProgress AND d.State='Y'
                                            LEFT JOIN FollowStage fs on fs.FollowStageID=cfw.CFStage AND fs.State='Y'
                                         WHERE c.State='Y' and c.CustPhone like '%{0}%' ",sPhone.Replace("'", "''"));
                    if (cf.IsDate(sGradeDate_Start) && cf.IsDate(sGradeDate_End))
                    {
                        sb.AppendFormat(" and c.LastFollowDate>='{0:yyyy-MM-dd HH:mm:ss}' and c.LastFollowDate<='{1:yyyy-MM-dd HH:mm:ss}' ", DateTime.Parse(sGradeDate_Start), DateTime.Parse(sGradeDate_End));
                    }
                    if (sCustomerType != "ALL")
                    {
                        sb.AppendFormat(" and ct.CustomerTypeID={0} ", sCustomerType);
                    }
                    if (sDecorateProgress != "ALL")
                    {
                        sb.AppendFormat(" and d.DecorateProgressID={0} ", sDecorateProgress);
                    }
                    if (sFollowStage != "ALL")
                    {
                        sb.AppendFormat(" and fs.FollowStageID={0} ", sFollowStage);
                    }
                    if (sUserID != "ALL")
                    {
                        sb.AppendFormat(" and ba.ID={0} ", sUserID);
                    }
                }
                // Rows are ordered by expiry, which is CurrentDays added onto LastFollowDate,
                // soonest first. ExpHour is the number of hours since that expiry. A last
                // follow-up 10 days ago with CurrentDays 7 gives an expiry 3 days ago and an
                // ExpHour of about 72. A future expiry gives a negative value.
                sb.Append(" order by DATEADD(Day,c.CurrentDays,c.LastFollowDate) ");
                DataTable dt = db.SqlDataTable(sb.ToString());
                if (dt.Rows.Count > 0)
                {
                    // PageSize is set before binding, so paging through
                    // GridView1_PageIndexChanging uses the same size on each re-query.
                    GridView1.PageSize = ar.GridViewPageSize();
                    GridView1.DataSource = dt;
                    GridView1.DataBind();
                    // dt.Rows.Count is the full result count, not the number of rows on the
                    // current page.
                    LabMsg.Text = "当前查询共有客户数：" + dt.Rows.Count + "，按姓名查询时最多显示100个";
                    if (ui.AdminType == "admin")
                    {
                        BtExport.Visible = true;
                    }
                }
                else
                {
                    // DataBind runs without dt as its source, which leaves the grid empty. The
                    // export button is hidden because there is nothing to export.
                    GridView1.DataBind();
                    BtExport.Visible = false;
                    LabMsg.Text = "当前查询无客户，请添加";
                }
            }
            catch (Exception ex)
            {
                LabMsg.Text = ex.Message;
                // Registers a startup call to the client function ChangeMsgClass with 'Danger' to
                // restyle the message.
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
        /// <summary>
        /// Runs for each grid row. For data rows shown to users who are not admin, it hides the
        /// row's selection checkbox and edit button. The markup must place CheckSelect in cell 0
        /// and ButtonEdit in cell 10, or the cast gives null and setting Visible throws.
        /// </summary>
        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            UserInfo ui = ar.GetUserInfo();
            //非管理员不能修改或删除客户
            if (e.Row.RowType == DataControlRowType.DataRow
                && ui.AdminType != "admin")
            {
                CheckBox cb = e.Row.Cells[0].FindControl("CheckSelect") as CheckBox;
                cb.Visible = false;
                Button bt = e.Row.Cells[10].FindControl("ButtonEdit") as Button;
                bt.Visible = false;
            }
        }
        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // Leaves edit mode and re-queries, because the grid keeps no data source between
            // requests.
            GridView1.EditIndex = -1;
            ShowData();
        }
        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The new index is stored before ShowData re-runs the query and binds, so the binding
            // renders the requested page.
            GridView1.PageIndex = e.NewPageIndex;
            ShowData();
        }
        /// <summary>
        /// Switches back from the edit panel to the list. StyleList must run before ShowData,
        /// because StyleList shows BtDel for everyone and ShowData then hides it again for users
        /// who are not admin.
        /// </summary>
        protected void BtMenuList_Click(object sender, EventArgs e)
        {
            PanelData.Visible = true;
            PanelEdit.Visible = false;
            StyleList();
            ShowData();
        }
        /// <summary>
        /// Shows the delete button and every filter control. StyleEdit hides the same set, so the
        /// two must list the same controls to toggle cleanly.
        /// </summary>
        protected void StyleList()
        {
            BtDel.Visible = true;
            DDLCustomerType.Visible = true;
            DDLDecorateProgress.Visible = true;
            DDLFollowStage.Visible = true;
            TxtCustPhone_Find.Visible = true;
            TxtEndDate.Visible = true;
            TxtStartDate.Visible = true;
            DDLUserID.Visible = true;
        }
        protected void StyleEdit()
        {
            BtDel.Visible = false;
            DDLCustomerType.Visible = false;
            DDLDecorateProgress.Visible = false;
            DDLFollowStage.Visible = false;
            TxtCustPhone_Find.Visible = false;
            TxtEndDate.Visible = false;
            TxtStartDate.Visible = false;
            DDLUserID.Visible = false;
        }
        /// <summary>
        /// Binds the edit-panel lists. The type list offers only TypeAttribute='normal' types, the
        /// target of activation in BT_Edit_Click. The owner list uses the same role-prefixed query
        /// as the filter list. BT_Edit_Click treats a selected value of "0" in the type and owner
        /// lists as no choice made.
        /// </summary>
        protected void InitDdlEdit()
        {
            db.BindDDLList(DDLCustProductID_Edit, "N", "CustomerProduct", "CustomerProductID", "ProductName", "State='Y'", "ProductName");
            db.BindDDLList(DDLCustFromID_Edit, "N", "CustomerFrom", "CustFromID", "FromName", "State='Y'", "FromName");
            db.BindDDLList(DDLCustTypeID_Edit, "NULL", "CustomerType", "CustomerTypeID", "TypeName", "State='Y' and TypeAttribute='normal'", "TypeName");
            string sql = @"SELECT ID,
                            CASE AdminType WHEN 'admin' THEN '管理员-' + UserName
                                WHEN 'checker' THEN '检查员-'+ UserName
                                WHEN 'saler' THEN '销售员-' + UserName
                                ELSE UserName 
                            END AS UserName 
                        FROM BS_Admin
                        WHERE State='Y'
                        ORDER BY AdminType,UserName";
            db.BindDDLBySql(DDLUserID_Edit, "NULL", "ID", "UserName", sql);
        }
        /// <summary>
        /// Loads one active customer into the edit panel. InitDdlEdit runs first because the lists
        /// must already hold items before a value from the row can be selected. If no row matches,
        /// for example after a soft delete, dt.Rows[0] throws and the catch in GridView1_RowCommand
        /// reports the failure. The type and owner lists are not preset from the row, so the user
        /// must pick both.
        /// </summary>
        protected void FindCustomerDetailForEdit(long ID)
        {
            InitDdlEdit();
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"SELECT c.CustomerID,c.CustName,c.CustAddress,c.CustFromID,
                                    c.CustTypeID,c.CustProductID,c.CustPhone,c.CustQQ,ba.UserName,
                                    CONVERT(VARCHAR,c.CustBirth,111) as CustBirth,c.BelongUserID
                                 FROM Customer c
                                    INNER JOIN BS_Admin ba on ba.ID=c.BelongUserID
                                 WHERE c.CustomerID={0} and c.State='Y' ", ID);
            DataTable dt = db.SqlDataTable(sb.ToString());
            TxtCustName_Edit.Text = dt.Rows[0]["CustName"].ToString();
            TxtCustBirth_Edit.Text = dt.Rows[0]["CustBirth"].ToString();
            TxtCustQQ_Edit.Text = dt.Rows[0]["CustQQ"].ToString();
            TxtCustPhone_Edit.Text = dt.Rows[0]["CustPhone"].ToString();
            TxtCustAddress_Edit.Text = dt.Rows[0]["CustAddress"].ToString();
            DDLCustFromID_Edit.SelectedValue = dt.Rows[0]["CustFromID"].ToString();
            // Setting Text on a DropDownList selects the item with that value, the same as setting
            // SelectedValue.
            DDLCustProductID_Edit.Text = dt.Rows[0]["CustProductID"].ToString();
            LabUserName_Edit.Text = "原归属:" + dt.Rows[0]["UserName"].ToString();
        }
        /// <summary>
        /// Reactivates the customer whose ID EditUI left in TxtCustID_Edit. Validation stops at the
        /// first error: a type must be chosen, the customer must not already have a 'normal' type,
        /// and an owner must be chosen. On success, the Customer update and the CustomerFollow
        /// insert are passed together to ExecuteSqlTran, and a return above zero counts as success.
        /// </summary>
        protected void BT_Edit_Click(object sender, EventArgs e)
        {
            bool isRight = true;
            string sErr = "";
            // This parse sits outside any try, so an empty or altered ID box throws instead of
            // showing a message.
            long lCustomerID = long.Parse(TxtCustID_Edit.Text.ToString());
            string sCustName = cf.InitString(TxtCustName_Edit.Text.ToString());
            string sCustTypeID = DDLCustTypeID_Edit.SelectedValue.ToString();
            string sUserID = DDLUserID_Edit.SelectedValue.ToString();
            if (sCustTypeID == "0")
            {
                isRight = false;
                sErr = "请选择激活客户类型";
            }
            else if (db.IsExistInTable("select top 1 c.CustomerID from Customer c inner join CustomerType ct on c.CustTypeID=ct.CustomerTypeID where c.CustomerID=" + lCustomerID
                + " and ct.TypeAttribute='normal' "))
            {
                isRight = false;
                sErr = "该客户已激活,不需要重复激活";
            }
            // Checked only when the type checks passed, so sErr keeps the first error found.
            if (isRight && sUserID == "0")
            {
                isRight = false;
                sErr = "请选择客户归属";
            }

            if (isRight)
            {
                try
                {
                    // The ID looked up for the user name "admin" is recorded as EditUserID and
                    // CreateUserID, whoever is logged in.
                    string sCreateUserID = ar.GetIDByUserID("admin");
                    ar.SiteCycleDays();
                    long lCustTrans = 0;
                    string sCurrentTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
                    List<string> listSql = new List<string>();
                    StringBuilder sb = new StringBuilder();
                    // Reads the next transaction number. CustTrans 3 gives 4, and the new
                    // follow-up row gets CFTrans 4, copied from the row with CFTrans 3.
                    sb.AppendFormat("select CustTrans+1 from Customer where CustomerID={0}", lCustomerID);
                    SqlDataReader dr = db.ExcuteReader(sb.ToString());
                    try
                    {
                        while (dr.Read())
                        {
                            lCustTrans = long.Parse(dr[0].ToString());
                        }
                    }
                    finally
                    {
                        // The reader is closed in finally, so it is released even if long.Parse
                        // throws inside the loop.
                        dr.Close();
                    }
                    // When no Customer row is read, lCustTrans stays 0, so numbering starts at 1.
                    if (lCustTrans == 0)
                    {
                        lCustTrans = 1;
                    }
                    sb.Clear();
                    // The same timestamp goes into EditDate and LastFollowDate, CurrentDays is
                    // reset from the row's own CycleDays, and DelayDays is set to 0. The expiry
                    // used by ShowData therefore restarts from now.
                    sb.AppendFormat(@" update Customer set CustTrans={0},CustTypeID={1},EditUserID={2},EditDate='{3}',LastFollowDate='{3}',
                                                            CurrentDays=CycleDays,BelongUserID={4},DelayDays=0,IsDayStart='Y' ", lCustTrans, long.Parse(sCustTypeID), sCreateUserID, sCurrentTime,long.Parse(sUserID));
                    sb.AppendFormat(" where CustomerID={0}", lCustomerID);
                    listSql.Add(sb.ToString());

                    sb.Clear();
                    // Copies the previous transaction's follow-up fields into a new row for the
                    // new transaction. CFType is set to the chosen type ID in placeholder {6},
                    // CFOther to a fixed note, and CFTranType to 'ACTI'. Reading CFTrans
                    // lCustTrans-1 and writing lCustTrans keeps the CFTrans=CustTrans join in
                    // ShowData finding a row after the update.
                    sb.AppendFormat(@"INSERT INTO CustomerFollow
                                         (CustFollID,CustomerID,CFTrans,CFFollowType,CFHouseModel,CFDecorateProgress
                                         ,CFProperty,CFStage,CFType,CFOther,CFTranType,CreateUserID)
                                     SELECT 
                                         {0},CustomerID,{1},CFFollowType,CFHouseModel,CFDecorateProgress
                                         ,CFProperty,CFStage,{6},'{2}','ACTI',{3}
                                      FROM CustomerFollow WHERE CustomerID={4} and CFTrans={5} ", at.AutoNewStrID(), lCustTrans, "激活封存客户", sCreateUserID, lCustomerID, lCustTrans - 1, long.Parse(sCustTypeID));
                    listSql.Add(sb.ToString());

                    if (db.ExecuteSqlTran(listSql) > 0)
                    {
                        LabMsg.Text = "激活客户成功[" + sCustName + "]";
                    }
                    else
                    {
                        LabMsg.Text = "激活客户失败[" + sCustName + "]";
                        Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                    }
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "激活客户失败[" + sCustName + "]" + ex.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = sErr;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
        /// <summary>
        /// Soft-deletes the checked customers on the current grid page by setting State='N', which
        /// removes them from every query here that filters on c.State='Y'. Each key runs its own
        /// UPDATE, so a failure part way leaves the earlier rows deleted. The catch then reports
        /// the number checked, not the number changed.
        /// </summary>
        protected void BtMenuDel_Click(object sender, EventArgs e)
        {
            bool isRight = true;
            string sErr = "";
            int iSelected = 0;

            List<string> listKey = new List<string>();

            string sql = "";
            // GridView1.Rows holds only the current page's rows. DataKeys[i] needs DataKeyNames
            // set in the markup, and its value is used as the CustomerID.
            for (int i = 0; i < GridView1.Rows.Count; i++)
            {
                CheckBox cb = (CheckBox)GridView1.Rows[i].Cells[0].FindControl("CheckSelect");
                string skey = GridView1.DataKeys[i].Value.ToString();
                if (cb.Checked)
                {
                    iSelected++;
                    listKey.Add(skey);
                }
            }
            if (isRight)
            {
                if (iSelected == 0)
                {
                    isRight = false;
                    sErr = "请勾选需要删除的数据";
                }
                else
                {
                    try
                    {

                        foreach (string s in listKey)
                        {
                            if (!(s == ""))
                            {
                                sql = "update Customer set State='N' where CustomerID='" + s + "'";
                                db.ExcuteCommandSql(sql);
                            }
                        }
                        // Re-queries after the updates so the deleted rows leave the grid before
                        // the message is set.
                        ShowData();
                        sErr = "删除[" + iSelected + "]笔数据成功";

                    }
                    catch (Exception ex)
                    {
                        isRight = false;
                        sErr = "删除数据失败[" + iSelected + "]" + ex.Message.ToString();
                    }
                }
            }
            if (isRight)
            {
                LabMsg.Text = sErr;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Info')", true);
            }
            else
            {
                LabMsg.Text = sErr;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
            Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "$(this).dialog('close')", true);
        }
        /// <summary>
        /// Handles the row buttons. EditUI parses CommandArgument as a customer ID, stores it in
        /// TxtCustID_Edit for BT_Edit_Click, swaps the panels and loads the record; only admin
        /// users may change the owner list. ViewUI passes a ViewCustomer.aspx URL, with the
        /// argument as ID, to at.RedirectForView. Any exception, such as a non-numeric argument or
        /// a missing customer row, shows a generic failure message.
        /// </summary>
        protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                //Edit
                if (e.CommandName.Equals("EditUI"))
                {
                    long vID = long.Parse(e.CommandArgument.ToString());
                    TxtCustID_Edit.Text = vID.ToString();
                    PanelData.Visible = false;
                    PanelEdit.Visible = true;
                    if (ar.GetUserInfo().AdminType == "admin")
                    {
                        DDLUserID_Edit.Enabled = true;
                    }
                    else
                    {
                        DDLUserID_Edit.Enabled = false;
                    }
                    FindCustomerDetailForEdit(vID);
                    StyleEdit();
                    // Runs after FindCustomerDetailForEdit, so the name box already holds the
                    // loaded name.
                    LabMsg.Text = "修改客户资料[" + TxtCustName_Edit.Text + "]";
                }
                if (e.CommandName.Equals("ViewUI"))
                {
                    string vID = e.CommandArgument.ToString();
                    //View
                    String url = "~/Public/ViewCustomer.aspx?ID=" + vID;
                    at.RedirectForView(Response, url, "_blank", @"'toolbar=0,scrollbars=1,status=0,menubar=0,resizable=1,top=0,left=0,height=800,width=1000");
                    LabMsg.Text = "请至打开的新窗口查看";
                }

            }
            catch
            {
                LabMsg.Text = "操作失败";
            }
        }
        /// <summary>
        /// Exports with the same type, progress, stage, phone and date filters as ShowData, passing
        /// "safe" and the date clause to at.ExportExcelTable. The start date gets no time appended
        /// because DateTime.Parse of a date-only string already gives midnight. sDateWhere stays
        /// null when either date fails cf.IsDate. NumericFilter is not inside a try here, so a bad
        /// value throws.
        /// </summary>
        protected void BtExport_Click(object sender, EventArgs e)
        {
            string sCustomerType = NumericFilter(DDLCustomerType.SelectedValue.ToString());
            string sDecorateProgress = NumericFilter(DDLDecorateProgress.SelectedValue.ToString());
            string sFollowStage = NumericFilter(DDLFollowStage.SelectedValue.ToString());
            string sPhone = TxtCustPhone_Find.Text.ToString();
            sPhone = cf.InitString(sPhone);
            string sGradeDate_Start = TxtStartDate.Text.ToString();
            string sGradeDate_End = TxtEndDate.Text.ToString() + " 23:59:59";
            string sDateWhere = null;
            if (cf.IsDate(sGradeDate_Start) && cf.IsDate(sGradeDate_End))
            {
                sDateWhere = string.Format(" c.LastFollowDate>='{0:yyyy-MM-dd HH:mm:ss}' and c.LastFollowDate<='{1:yyyy-MM-dd HH:mm:ss}' ",
                    DateTime.Parse(sGradeDate_Start), DateTime.Parse(sGradeDate_End));
            }
            GridView2.DataSource = at.ExportExcelTable("ALL", sCustomerType, sDecorateProgress, sFollowStage
                , sPhone, "safe",sDateWhere);
            GridView2.DataBind();
            // The file name is "SafeCustomer" plus a 14-digit yyyyMMddHHmmss timestamp and ".xls",
            // so exports made in different seconds get different names.
            String Filename = "SafeCustomer" + DateTime.Now.ToString("yyyyMMddHHmmss");
            Filename = Filename + ".xls";
            at.ExportExcelFromGridView(Filename, GridView2);
            // GridView2 is unbound after the export so its rows are not bound again with the page.
            GridView2.DataSource = null;
            GridView2.DataBind();
        }
        /// <summary>
        /// Left empty so that the base check, which throws when a control such as GridView2 is
        /// rendered outside a server form, is skipped.
        /// </summary>
        public override void VerifyRenderingInServerForm(Control control)
        {
            /* Verifies that the control is rendered */
        }
        /// <summary>
        /// "ALL" passes through unchanged. Any other value is parsed as a long and printed back, so
        /// "007" becomes "7", and text that is not an integer throws a FormatException or
        /// OverflowException.
        /// </summary>
        private static string NumericFilter(string value)
        {
            return value == "ALL" ? value : long.Parse(value).ToString();
        }
        /// <summary>
        /// New instances are made with each page object, so each request gets its own set.
        /// </summary>
        private ClassDatabase db = new ClassDatabase();
        private CheckFunction cf = new CheckFunction();
        private AccessRight ar = new AccessRight();
        private AutoTransfer at = new AutoTransfer();
        private PictureUpload p = new PictureUpload();
        /// <summary>
        /// Set in Page_Load. It is protected so the markup, which derives from this class, can read
        /// it.
        /// </summary>
        protected string PageIcon = "";
    }
}
