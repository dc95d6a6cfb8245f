/*
 * Runs an ASP.NET Web Forms page where a user lists, adds, edits and soft-deletes customer
 * records, switching between a list panel, an add panel and an edit panel on postbacks. Page_Load
 * calls ar.AdminRight on every request; on first load it fills the filter lists and runs the
 * search. ShowData builds the list query from the filters and is rerun after paging, cancelling an
 * edit, deleting and returning to the list. Adding writes a Customer row and its first
 * CustomerFollow row in one transaction. Editing raises the customer's CustTrans counter and
 * copies the latest follow row to the new number, so the list's join on CFTrans=CustTrans keeps
 * matching. The customer ID travels from the grid command to the save handler through
 * TxtCustID_Edit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Elrorex.App_Code;

namespace Elrorex
{
    public partial class MyCustomer : System.Web.UI.Page
    {
        ClassDatabase db = new ClassDatabase();
        CheckFunction cf = new CheckFunction();
        AccessRight ar = new AccessRight();
        AutoTransfer at = new AutoTransfer();
        PictureUpload p = new PictureUpload();
        /// <summary>
        /// Protected rather than private, so the page markup can read it; it is refilled from
        /// ar.GetIconPath("admin") on every request.
        /// </summary>
        protected String PageIcon = "";
        /// <summary>
        /// Replaced on each ShowData call by ar.GetUserInfo() before its AdminType is read, so the
        /// initial instance only matters if it is read elsewhere first.
        /// </summary>
        UserInfo uf = new UserInfo();

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs before any other step and on postbacks as well, so every handler on this page
            // comes after this call.
            ar.AdminRight();
            this.PageIcon = ar.GetIconPath("admin");
            
            // Filter lists and default dates are filled only on the first request; postbacks keep
            // the user's selections instead of resetting them.
            if (!this.Page.IsPostBack)
            {
                // The lists must be bound before the search runs, because ShowData reads their
                // SelectedValue and the date boxes.
                InitGrade();//初始化
                this.PanelData.Visible = true;
                this.PanelAdd.Visible = false;
                this.PanelEdit.Visible = false;

                //绑定默认数据
                this.BtSearch_Click(sender, e);
                 
            }
        }

        //初始化控件
        protected void InitGrade()
        {
            // Both default dates come from the same snapshot of the clock, so the window is
            // exactly 90 calendar days ending today.
            DateTime d = DateTime.Now;
            
            // ShowData appends 00:00:00 to this value and 23:59:59 to the end date, so both
            // boundary days are included in full.
            TxtStartDate.Text = String.Format("{0:yyyy-MM-dd}", d.AddDays(-90));
            TxtEndDate.Text = String.Format("{0:yyyy-MM-dd}", d); 

            //跟进阶段
            String strDDL = "SELECT DecorateProgressID,\r\n                            CASE EndStage WHEN 'Y' THEN DecorateProgressName+'(结束)' ELSE DecorateProgressName END AS DecorateProgressName \r\n                        FROM DecorateProgress\r\n                        WHERE State='Y'\r\n                        ORDER BY FlowOrderID";
            // The ALL argument lines up with ShowData, which treats a selected value of ALL as no
            // filter on that column.
            db.BindDDLBySql(this.DDLDecorateProgress, "ALL", "DecorateProgressID", "DecorateProgressName", strDDL);

            //客户类型
            db.BindDDLList(this.DDLCustomerType, "ALL", "CustomerType", "CustomerTypeID", "TypeName"
                , "State='Y' and TypeAttribute='normal'", "TypeName");
            // Ordered by FlowOrderID, the same ordering used for the progress list above, instead
            // of by name.
            db.BindDDLList(this.DDLFollowStage, "ALL", "FollowStage", "FollowStageID", "FollowStageName"
                , "State='Y'", "FlowOrderID");
        }

        //客户资料操作
        //按条件查询客户资料
        protected void BtSearch_Click(object sender, EventArgs e)
        {
            // All the work is in ShowData so that paging, cancel, delete and the list menu can
            // rerun the same query with the current filters.
            ShowData(); 
        }

        //按条件查询客户资料-功能函数
        protected void ShowData()
        {
            try
            { 
                // Each filter value of ALL skips its condition; any other value is inserted
                // unquoted as a number in the WHERE clause below.
                String ddlType = this.DDLCustomerType.SelectedValue.ToString();
                String ddlProgress = this.DDLDecorateProgress.SelectedValue.ToString();
                String ddlStage = this.DDLFollowStage.SelectedValue.ToString();
                String txtPhone = this.TxtCustPhone_Find.Text.ToString();
                // The time suffixes turn each date into an inclusive day boundary; if either
                // resulting string fails cf.IsDate, no date condition is added at all.
                String txtStartDate = this.TxtStartDate.Text.ToString() + " 00:00:00";
                String txtEndDate = this.TxtEndDate.Text.ToString() + " 23:59:59";

                txtPhone = cf.InitString(txtPhone); 

                StringBuilder sbSql = new StringBuilder();
                // Read on every search so that the AdminType check at the end of the query uses
                // the current user.
                uf = ar.GetUserInfo();

                //不输入电话号码时使用组合条件
                if (txtPhone == "")
                {
                    // The inner join on CFTrans=CustTrans picks, for each customer, only the
                    // follow row whose number equals the customer's current counter, so each
                    // listed customer appears once with its latest progress and stage. ExpHour is
                    // the number of hours since LastFollowDate plus CurrentDays. For example, a
                    // last follow-up 10 days ago with CurrentDays 7 gives an expiration 3 days ago
                    // and an ExpHour of about 72. A value below zero means the deadline has not
                    // passed yet.
                    sbSql.AppendFormat(
                       @"SELECT c.CustomerID,c.CustName,c.CustAddress,cf.FromName,ct.TypeName,
                                            cp.ProductName,c.CustPhone,c.CustQQ,c.CustChat,c.DelayDays,
                                            ISNULL(d.DecorateProgressName,'无') as DecorateProgressName,
                                            ISNULL(fs.FollowStageName,'无') as FollowStageName,
                                            CONVERT(VARCHAR,c.CreateDate,111) as CreateDate,
                                            CONVERT(VARCHAR,c.LastFollowDate,111) as LastFollowDate,
                                            CONVERT(VARCHAR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),111) as ExpirationDate,
                                            DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE()) as ExpHour,
                                            case c.IsDayStart when 'Y' then '正常' else '停止' end as IsDayStart
                                         FROM Customer c
                                            INNER JOIN CustomerFrom cf on cf.CustFromID=c.CustFromID AND cf.State='Y'
                                            INNER JOIN CustomerType ct on ct.CustomerTypeID=c.CustTypeID AND ct.State='Y' and ct.TypeAttribute='normal'
                                            INNER JOIN CustomerProduct cp on cp.CustomerProductID=c.CustProductID AND cp.State='Y'
                                            INNER JOIN BS_Admin ba on ba.ID=c.BelongUserID
                                            INNER JOIN CustomerFollow cfw on cfw.CustomerID=c.CustomerID and cfw.CFTrans=c.CustTrans
                                            LEFT JOIN DecorateProgress d on d.DecorateProgressID=cfw.CFDecorateProgress AND d.State='Y'
                                            LEFT JOIN FollowStage fs on fs.FollowStageID=cfw.CFStage AND fs.State='Y'
                                         WHERE ba.UserID='{0}' and c.State='Y' ", ar.SessionAdmin());
 
                    // Both dates must be valid; when only one is, the search runs with no date
                    // range instead of a half-open one.
                    if (cf.IsDate(txtStartDate) && cf.IsDate(txtEndDate))
                    {
                        sbSql.AppendFormat(" and c.LastFollowDate>='{0}' and c.LastFollowDate<='{1}' ", txtStartDate, txtEndDate);
                    }
                     
                    if (ddlType != "ALL")
                    {
                        sbSql.AppendFormat(" and ct.CustomerTypeID={0} ", ddlType);
                    }

                    if (ddlProgress != "ALL")
                    {
                        // The condition is on the LEFT JOINed table, so choosing a progress also
                        // drops customers whose follow row has no active progress.
                        sbSql.AppendFormat(" and d.DecorateProgressID={0} ", ddlProgress);
                    }

                    if (ddlStage != "ALL")
                    {
                        sbSql.AppendFormat(" and fs.FollowStageID={0} ", ddlStage);
                    }

                    
                }
                else
                {
                    //输入手机号码时限定100行
                    sbSql.Clear();
                    // Same columns and joins as the branch above. It adds a substring match on
                    // CustPhone and caps the result at 100 rows; the same date and dropdown
                    // filters then follow.
                    sbSql.AppendFormat(
                     @"SELECT top 100 c.CustomerID,c.CustName,c.CustAddress,cf.FromName,ct.TypeName,
                                            cp.ProductName,c.CustPhone,c.CustQQ,c.CustChat,c.DelayDays,
                                            ISNULL(d.DecorateProgressName,'无') as DecorateProgressName,
                                            ISNULL(fs.FollowStageName,'无') as FollowStageName,
                                            CONVERT(VARCHAR,c.CreateDate,111) as CreateDate,
                                            CONVERT(VARCHAR,c.LastFollowDate,111) as LastFollowDate,
                                            CONVERT(VARCHAR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),111) as ExpirationDate,
                                            DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE()) as ExpHour,
                                            case c.IsDayStart when 'Y' then '正常' else '停止' end as IsDayStart
                                         FROM Customer c
                                            INNER JOIN CustomerFrom cf on cf.CustFromID=c.CustFromID AND cf.State='Y'
                                            INNER JOIN CustomerType ct on ct.CustomerTypeID=c.CustTypeID AND ct.State='Y' and ct.TypeAttribute='normal'
                                            INNER JOIN CustomerProduct cp on cp.CustomerProductID=c.CustProductID AND cp.State='Y'
                                            INNER JOIN BS_Admin ba on ba.ID=c.BelongUserID
                                            INNER JOIN CustomerFollow cfw on cfw.CustomerID=c.CustomerID and cfw.CFTrans=c.CustTrans
                                            LEFT JOIN DecorateProgress d on d.DecorateProgressID=cfw.CFDecorateProgress AND d.State='Y'
                                            LEFT JOIN FollowStage fs on fs.FollowStageID=cfw.CFStage AND fs.State='Y'
                                         WHERE ba.UserID='{0}' and c.State='Y' and c.CustPhone like '%{1}%' ", ar.SessionAdmin(),txtPhone);

                    if (cf.IsDate(txtStartDate) && cf.IsDate(txtEndDate))
                    {
                        sbSql.AppendFormat(" and c.LastFollowDate>='{0}' and c.LastFollowDate<='{1}' ", txtStartDate, txtEndDate);
                    }

                    if (ddlType != "ALL")
                    {
                        sbSql.AppendFormat(" and ct.CustomerTypeID={0} ", ddlType);
                    }

                    if (ddlProgress != "ALL")
                    {
                        sbSql.AppendFormat(" and d.DecorateProgressID={0} ", ddlProgress);
                    }

                    if (ddlStage != "ALL")
                    {
                        sbSql.AppendFormat(" and fs.FollowStageID={0} ", ddlStage);
                    }
                }
                                                               
                // Only users whose AdminType is admin see customers with IsDayStart other than
                // 'Y'; everyone else sees running customers only.
                if(uf.AdminType != "admin")
                {
                    sbSql.Append(" and c.IsDayStart='Y' ");
                }

                // Sorting by the computed expiration puts the customers whose follow-up falls due
                // first at the top, whichever branch built the query.
                sbSql.Append(" order by DATEADD(Day,c.CurrentDays,c.LastFollowDate) ");

                DataTable dt = db.SqlDataTable(sbSql.ToString());


                // The page size is refreshed from ar.GridViewPageSize on every bind. The count in
                // the message is the whole result, not just the rows on the current page.
                if (dt.Rows.Count > 0)
                {
                    this.GridView1.PageSize = ar.GridViewPageSize();
                    this.GridView1.DataSource = dt;
                    this.GridView1.DataBind();
                    this.LabMsg.Text = "当前查询共有客户数：" + dt.Rows.Count + "，按姓名查询时最多显示100个(红色：超时；蓝色：停止；绿色：延期；黑色：普通)";
                }
                else
                {
                    // No data source is assigned on this branch before binding.
                    this.GridView1.DataBind();
                    this.LabMsg.Text = "当前查询无客户，请添加";
                }

            }
            catch (Exception ex)
            {
                // Any exception is shown as its message in LabMsg, together with a startup call to
                // ChangeMsgClass('Danger'); the grid is left untouched.
                this.LabMsg.Text = ex.Message;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        /// <summary>
        /// Colours follow the legend written by ShowData: blue for stopped, red for expired, green
        /// for delayed, black otherwise. The grid's column layout decides which field lands in each
        /// cell. This handler expects cell 13 to hold the status text, and cells 11 and 12 to hold
        /// integer text.
        /// </summary>
        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Header, footer and pager rows are skipped, since only data rows carry these cells.
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                //超时改变颜色
                if (e.Row.Cells[13].Text.Equals("停止", StringComparison.CurrentCultureIgnoreCase))
                {
                    e.Row.ForeColor = System.Drawing.Color.Blue;
                    // For stopped rows the two cells are blanked and the numeric checks below are
                    // not reached.
                    e.Row.Cells[10].Text = "";
                    e.Row.Cells[11].Text = "";
                 }
                else
                {
                    // An ExpHour of zero or more means the computed expiration has been reached.
                    // For example, 72 turns the row red and -5 moves on to the delay check.
                    if (int.Parse(e.Row.Cells[11].Text) >= 0)
                    {
                        e.Row.ForeColor = System.Drawing.Color.Red;
                    }
                    else
                    {
                        // This check is reached only for rows that are not yet expired, so an
                        // expired row stays red even when it also has delay days.
                        if (int.Parse(e.Row.Cells[12].Text) > 0)
                        {
                            e.Row.ForeColor = System.Drawing.Color.DarkGreen;
                        }
                    } 
                }
                
            }
        }

        //GridView1
        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // Leaves edit mode and rebinds; the data source is not kept across postbacks, so
            // ShowData has to query again.
            this.GridView1.EditIndex = -1;
            this.ShowData();
        }

        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The new page index is set before requerying, so the fresh bind shows the requested
            // page.
            this.GridView1.PageIndex = e.NewPageIndex;
            this.ShowData();
        }

        //菜单事件
        //显示添加资料界面
        protected void BtMenuAdd_Click(object sender, EventArgs e)
        {
            this.PanelAdd.Visible = true;
            this.PanelData.Visible = false;
            this.PanelEdit.Visible = false;
            // The add dropdowns are bound each time the add panel opens, so any selection made
            // earlier is reset to the lists' first entries.
            InitDdlAdd();
            this.StyleAdd();
             
        }

        /// <summary>
        /// Hides the search filters while the add panel is shown; StyleList makes them visible
        /// again.
        /// </summary>
        protected void StyleAdd()
        {
            this.DDLCustomerType.Visible = false;
            this.DDLDecorateProgress.Visible = false;
            this.DDLFollowStage.Visible = false;
            this.TxtCustPhone_Find.Visible = false;
            this.TxtStartDate.Visible = false;
            this.TxtEndDate.Visible = false;
        }

        //菜单事件
        //显示客户资料界面
        protected void BtMenuList_Click(object sender, EventArgs e)
        {
            this.PanelAdd.Visible = false;
            this.PanelData.Visible = true;
            this.PanelEdit.Visible = false;
            this.ShowData();
            this.StyleList();
        }

        protected void StyleList()
        {
            this.BtMenuAdd.Visible = true;

            this.DDLCustomerType.Visible = true;
            this.DDLDecorateProgress.Visible = true;
            this.DDLFollowStage.Visible = true;
            this.TxtCustPhone_Find.Visible = true;
            this.TxtStartDate.Visible = true;
            this.TxtEndDate.Visible = true;
        }

        /// <summary>
        /// Unlike StyleAdd, this leaves the two date boxes visible.
        /// </summary>
        protected void StyleEdit()
        {
            this.BtMenuAdd.Visible = true;

            this.DDLCustomerType.Visible = false;
            this.DDLDecorateProgress.Visible = false;
            this.DDLFollowStage.Visible = false;
            this.TxtCustPhone_Find.Visible = false;

        }

        //载入ddl属性表Add
        protected void InitDdlAdd()
        {
            // The default arguments differ: the three required lists get N, while the optional
            // follow-up lists below get NULL. BT_Add_Click inserts all these values unquoted, so
            // each list's values must be numeric or the literal NULL.
            db.BindDDLList(this.DDLProductID_Add, "N", "CustomerProduct", "CustomerProductID", "ProductName"
                , "State='Y'", "ProductName");
            db.BindDDLList(this.DDLFromID_Add, "N", "CustomerFrom", "CustFromID", "FromName"
                , "State='Y'", "FromName");
            db.BindDDLList(this.DDLTypeID_Add, "N", "CustomerType", "CustomerTypeID", "TypeName"
                , "State='Y' and TypeAttribute='normal'", "TypeName");
            db.BindDDLList(this.DDLCustomerFollowType_Add, "NULL", "CustomerFollowType", "CustFollTypeID", "FollTypeName"
                , "State='Y'", "FollTypeName");
            db.BindDDLList(this.DDLDecorateProgress_Add, "NULL", "DecorateProgress", "DecorateProgressID", "DecorateProgressName"
                , "State='Y'", "DecorateProgressName");
            db.BindDDLList(this.DDLHouseProperty_Add, "NULL", "HouseProperty", "HousePropertyID", "HousePropertyName"
                , "State='Y'", "HousePropertyName");
            db.BindDDLList(this.DDLFollowStage_Add, "NULL", "FollowStage", "FollowStageID", "FollowStageName"
                , "State='Y'", "FollowStageName");
            db.BindDDLList(this.DDLHouseModel_Add, "NULL", "HouseModel", "HouseModelID", "HouseModelName"
                , "State='Y'", "HouseModelName");
            db.BindDDLList(this.DDLFollowMark_Add, "NULL", "CustomerFollowMark", "CustFollMarkID", "FollMarkName"
                , "State='Y'", "FollMarkName");
        }

        //载入ddl属性表Edit
        protected void InitDdlEdit()
        {
            // Must run before the SelectedValue assignments in FindCustomerDetailForEdit. Setting
            // a value that is not in a list's items throws.
            db.BindDDLList(this.DDLCustProductID_Edit, "N", "CustomerProduct", "CustomerProductID", "ProductName"
                , "State='Y'", "ProductName");
            db.BindDDLList(this.DDLCustFromID_Edit, "N", "CustomerFrom", "CustFromID", "FromName"
                , "State='Y'", "FromName");
            db.BindDDLList(this.DDLCustTypeID_Edit, "N", "CustomerType", "CustomerTypeID", "TypeName"
                , "State='Y' and TypeAttribute='normal'", "TypeName");
        }

        //处理添加数据
        protected void BT_Add_Click(object sender, EventArgs e)
        {
            #region 添加客户
            // Each check below runs only while checkData is still true, so only the first failing
            // rule's message reaches the user.
            Boolean checkData = true;
            String checkString = "";

            String txtCustName = cf.InitString(this.TxtCustName_Add.Text.ToString());
            String txtCustAddress = cf.InitString(this.TxtCustAddress_Add.Text.ToString());
            String ddlFromID = this.DDLFromID_Add.SelectedValue.ToString();
            String ddlTypeID = this.DDLTypeID_Add.SelectedValue.ToString();
            String ddlProductID = this.DDLProductID_Add.SelectedValue.ToString();
            String txtPhone = cf.InitString(this.TxtCustPhone_Add.Text.ToString());
            String txtQQ = cf.InitString(this.TxtCustQQ_Add.Text.ToString());
            String txtBirth = cf.InitString(this.TxtCustBirth_Add.Text.ToString());

            String ddlCustomerFollowType = this.DDLCustomerFollowType_Add.SelectedValue.ToString();
            String ddlHouseModel = this.DDLHouseModel_Add.SelectedValue.ToString();
            String ddlDecorateProgress = this.DDLDecorateProgress_Add.SelectedValue.ToString();
            String ddlHouseProperty = this.DDLHouseProperty_Add.SelectedValue.ToString();
            String ddlFollowStage = this.DDLFollowStage_Add.SelectedValue.ToString();
            String txtOther = cf.InitString(this.TxtCFOther_Add.Text.ToString());
            String ddlFollowMark = this.DDLFollowMark_Add.SelectedValue.ToString();

            //判断内容
            if (txtCustName == "")
            {
                checkData = false;
                checkString = "请输入客户姓名";
            }
            else if (txtCustName.Length > 20)
            {
                checkData = false;
                checkString = "客户姓名不得大于20字";
            }

            if (checkData)
            {
                if (txtBirth == "")
                {
                    // A blank birthday is allowed when adding and is replaced by this fixed
                    // default; the edit form instead requires one.
                    txtBirth = "1900-01-01";
                }
                else
                {
                    if (cf.IsDate(txtBirth))
                    {
                        //正确
                    }
                    else
                    {
                        checkData = false;
                        checkString = "生日格式错误";
                    }
                }
            }

            if (checkData)
            {
                if (ddlFromID == "")
                {
                    checkData = false;
                    checkString = "请选择客户来源";
                }
            }

            if (checkData)
            {
                if (ddlTypeID == "")
                {
                    checkData = false;
                    checkString = "请选择客户类型";
                }
            }

            if (checkData)
            {
                if (ddlProductID == "")
                {
                    checkData = false;
                    checkString = "请选择意向产品";
                }
            }

            if (checkData)
            {
                if (txtPhone == "")
                {
                    checkData = false;
                    checkString = "请输入联系电话";
                }
                else if (txtPhone.Length > 20)
                {
                    checkData = false;
                    checkString = "联系电话不得大于20字";
                }
                else
                {
                    // The uniqueness check covers all Customer rows whatever their State, so a
                    // phone on a soft-deleted customer still blocks a new one.
                    if (db.IsExistInTable("select top 1 CustomerID from Customer where CustPhone='" + txtPhone + "' "))
                    {
                        checkData = false;
                        checkString = "联系电话[" + txtPhone + "]已存在，不允许添加";
                    }
                }
            }



            if (checkData)
            {
                // QQ/WeChat is optional. When it is given, it must be at most 50 characters and
                // must not match any existing customer's CustQQ.
                if (txtQQ != "")
                {
                    if (txtQQ.Length > 50)
                    {
                        checkData = false;
                        checkString = "QQ/微信号码不得大于50字";
                    }
                    else
                    {
                        if (db.IsExistInTable("select top 1 CustomerID from Customer where CustQQ='" + txtQQ + "' "))
                        {
                            checkData = false;
                            checkString = "QQ/微信号码[" + txtQQ + "]已存在，不允许添加";
                        }
                    }
                }
            }

            if (checkData)
            {
                if (txtCustAddress == "")
                {
                    checkData = false;
                    checkString = "请输入客户地址"; 
                }
                else if (txtCustAddress.Length > 50)
                {
                    checkData = false;
                    checkString = "客户地址不得大于50字";
                }
            }

            if (checkData)
            {
                if (txtOther == "")
                {
                    // An empty note is replaced by a fixed default text, so the first follow row
                    // always has a CFOther value.
                    txtOther = "新增客户";
                }
                else if (txtOther.Length > 1500)
                {
                    checkData = false;
                    checkString = "其他内容不得大于1500字";
                }
            }


            if (checkData)
            {
                try
                {
                    String employeeID = ar.GetIDByUserID("admin");
                    // One new ID serves as both the CustomerID and the CustFollID of the first
                    // follow row.
                    Int64 custID = at.AutoNewStrID();
                    // The same cycleDays value fills both CurrentDays and CycleDays, so a new
                    // customer's first deadline is one full cycle after creation.
                    Int32 cycleDays = ar.SiteCycleDays();

                    //客户与开发记录同在一个事务中写入
                    List<string> listSql = new List<string>();
                    StringBuilder sbSql = new StringBuilder();
                    sbSql.AppendFormat(
                       @" insert into Customer(CustomerID,CustTrans
                                            ,CustName,CustAddress,CustFromID
                                            ,CustTypeID,CustProductID,CustPhone
                                            ,CustQQ,CreateUserID
                                            ,EditUserID,CurrentDays
                                            ,DelayDays,BelongUserID,CustBirth,CycleDays,IsDayStart)");
                    // CustTrans starts at 1, and the follow row below is written with CFTrans 1.
                    // ShowData's join needs both numbers to match, or the new customer would not
                    // appear in the list.
                    sbSql.AppendFormat(" values({0},{1} ", custID, 1);
                    sbSql.AppendFormat(" ,'{0}','{1}',{2} ", txtCustName, txtCustAddress, ddlFromID);
                    sbSql.AppendFormat(" ,{0},{1},'{2}' ", ddlTypeID, ddlProductID, txtPhone);
                    sbSql.AppendFormat(" ,'{0}',{1} ", txtQQ, employeeID);
                    sbSql.AppendFormat(" ,{0},{1} ", employeeID, cycleDays);
                    // DelayDays starts at 0, so the new row is not coloured as delayed. employeeID
                    // fills BelongUserID as well as both user columns, and IsDayStart 'Y' marks
                    // the customer as running.
                    sbSql.AppendFormat(" ,{0},{1},'{2}',{3},'Y') ", 0, employeeID, txtBirth, cycleDays);
                    listSql.Add(sbSql.ToString());

                    //插入开发记录
                    sbSql.Clear();
                    sbSql.AppendFormat(
                    @" insert into CustomerFollow(CustFollID,CustomerID
                                            ,CFTrans,CFFollowType,CFHouseModel
                                            ,CFDecorateProgress,CFProperty
                                            ,CFStage,CFType,CFOther,CFTranType,CreateUserID,CFFollowMark)");
                    sbSql.AppendFormat(" values({0},{1} ", custID, custID);
                    // CFTrans is fixed at 1 to pair with the Customer row's CustTrans; the
                    // remaining values come straight from the add-panel dropdowns.
                    sbSql.AppendFormat(" ,{0},{1},{2} ", 1, ddlCustomerFollowType, ddlHouseModel);
                    sbSql.AppendFormat(" ,{0},{1} ", ddlDecorateProgress, ddlHouseProperty);
                    // CFType receives the customer type ID chosen on the form.
                    sbSql.AppendFormat(" ,{0},{1},'{2}' ", ddlFollowStage, ddlTypeID, txtOther);
                    sbSql.AppendFormat(" ,'{0}',{1},{2}) ", "ADD", employeeID, ddlFollowMark);
                    listSql.Add(sbSql.ToString());
                    // A zero result from ExecuteSqlTran is treated as failure. The empty-message
                    // exception sends control to the catch below, which prints the failure text
                    // with no extra detail.
                    if (db.ExecuteSqlTran(listSql) == 0)
                    {
                        throw new Exception("");
                    }



                    //操作成功
                    this.LabMsg.Text = "添加客户资料成功[" + txtCustName + "]";
                    // Only the text boxes are cleared after a successful add; the dropdowns keep
                    // their selections for the next entry.
                    this.TxtCustName_Add.Text = "";
                    this.TxtCustAddress_Add.Text = "";
                    this.TxtCustPhone_Add.Text = "";
                    this.TxtCustQQ_Add.Text = "";
                    this.TxtCustBirth_Add.Text = "";
                    this.TxtCFOther_Add.Text = "";
                }
                catch (Exception ex)
                {
                    this.LabMsg.Text = "添加客户资料失败[" + txtCustName + "]" + ex.Message.ToString();
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }

            }
            else
            {
                this.LabMsg.Text = checkString;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }


            #endregion

        }


        //GridView1-编辑用户
        //根据客户ID查询客户
        protected void FindCustomerDetailForEdit(Int64 ID)
        {
            // Lists are bound first so that the selections assigned below find their items.
            this.InitDdlEdit();

            StringBuilder sbSql = new StringBuilder();

            // The query also requires the customer to belong to the session user and to be active.
            // When no row matches, dt.Rows[0] throws, and GridView1_RowCommand catches it and
            // shows its generic failure message.
            sbSql.AppendFormat(
                @"SELECT c.CustomerID,c.CustName,c.CustAddress,c.CustFromID,
                                    c.CustTypeID,c.CustProductID,c.CustPhone,c.CustQQ,
                                    CONVERT(VARCHAR,c.CustBirth,111) as CustBirth
                                 FROM Customer c
                                    INNER JOIN BS_Admin ba on ba.ID=c.BelongUserID
                                 WHERE c.CustomerID={0} and ba.UserID='{1}'  and c.State='Y' ",ID,ar.SessionAdmin());

            DataTable dt = db.SqlDataTable(sbSql.ToString());

            this.TxtCustName_Edit.Text = dt.Rows[0]["CustName"].ToString();
            this.TxtCustBirth_Edit.Text = dt.Rows[0]["CustBirth"].ToString();
            this.TxtCustQQ_Edit.Text = dt.Rows[0]["CustQQ"].ToString();
            this.TxtCustPhone_Edit.Text = dt.Rows[0]["CustPhone"].ToString(); 
            this.TxtCustAddress_Edit.Text = dt.Rows[0]["CustAddress"].ToString();
            this.DDLCustFromID_Edit.SelectedValue = dt.Rows[0]["CustFromID"].ToString();
            this.DDLCustTypeID_Edit.SelectedValue = dt.Rows[0]["CustTypeID"].ToString();
            // Setting Text on a list control selects the item with that value, just as
            // SelectedValue does on the two lines above.
            this.DDLCustProductID_Edit.Text = dt.Rows[0]["CustProductID"].ToString();

        }

        //编辑
        protected void BT_Edit_Click(object sender, EventArgs e)
        {
            Boolean checkData = true;
            String checkString = "";

            // The ID comes from TxtCustID_Edit, which GridView1_RowCommand fills when the edit
            // panel opens. Non-numeric text makes Int64.Parse throw before any validation runs.
            Int64 customerID = Int64.Parse(this.TxtCustID_Edit.Text.ToString());
            String txtCustName = cf.InitString(this.TxtCustName_Edit.Text.ToString());
            String txtCustAddress = cf.InitString(this.TxtCustAddress_Edit.Text.ToString());
            String ddlFromID = this.DDLCustFromID_Edit.SelectedValue.ToString();
            String ddlTypeID = this.DDLCustTypeID_Edit.SelectedValue.ToString();
            String ddlProductID = this.DDLCustProductID_Edit.SelectedValue.ToString();
            String txtPhone = cf.InitString(this.TxtCustPhone_Edit.Text.ToString());
            String txtQQ = cf.InitString(this.TxtCustQQ_Edit.Text.ToString());
            String txtBirth = cf.InitString(this.TxtCustBirth_Edit.Text.ToString());

            //判断内容
            if (txtCustName == "")
            {
                checkData = false;
                checkString = "请输入客户姓名";
            }
            else if (txtCustName.Length > 20)
            {
                checkData = false;
                checkString = "客户姓名不得大于20字";
            }

            if (checkData)
            {
                // Unlike the add handler, an empty birthday is rejected here instead of being
                // defaulted.
                if (txtBirth == "")
                {
                    checkData = false;
                    checkString = "请输入生日";
                }
                else
                {
                    if (cf.IsDate(txtBirth))
                    {
                        //正确
                    }
                    else
                    {
                        checkData = false;
                        checkString = "生日格式错误";
                    }
                }
            }

            if (checkData)
            {
                if (ddlFromID == "")
                {
                    checkData = false;
                    checkString = "请选择客户来源";
                }
            }

            if (checkData)
            {
                if (ddlTypeID == "")
                {
                    checkData = false;
                    checkString = "请选择客户类型";
                }
            }

            if (checkData)
            {
                if (ddlProductID == "")
                {
                    checkData = false;
                    checkString = "请选择意向产品";
                }
            }

            if (checkData)
            {
                if (txtPhone == "")
                {
                    checkData = false;
                    checkString = "请输入联系电话"; 
                }
                else if (txtPhone.Length > 20)
                {
                    checkData = false;
                    checkString = "联系电话不得大于20字";
                }
                else
                {
                    // The phone must be unique among all other customers. Excluding the customer's
                    // own ID lets an unchanged phone pass.
                    if (db.IsExistInTable("select top 1 CustomerID from Customer where CustPhone='" + txtPhone + "' " +
                                         "and CustomerID<>" + customerID + " "))
                    {
                        checkData = false;
                        checkString = "联系电话[" + txtPhone + "]已存在，不允许添加";
                    }
                }
            }
             
            if (checkData)
            {
                if (txtQQ == "")
                {
                    //可不填，与添加时相同
                }
                else if (txtQQ.Length > 50)
                {
                    checkData = false;
                    checkString = "QQ/微信号码不得大于50字";
                }
                else
                {
                    if (db.IsExistInTable("select top 1 CustomerID from Customer where CustQQ='" + txtQQ + "' " +
                                        "and CustomerID<>" + customerID + " "))
                    {
                        checkData = false;
                        checkString = "QQ/微信号码[" + txtQQ + "]已存在，不允许添加";
                    }
                }
            }

            if (checkData)
            {
                if (txtCustAddress == "")
                {
                    checkData = false;
                    checkString = "请输入客户地址";
                }
                else if (txtCustAddress.Length > 50)
                {
                    checkData = false;
                    checkString = "客户地址不得大于50字";
                }
            }

            //只能编辑自己的客户
            if (checkData && !db.IsExistInTable("select top 1 c.CustomerID from Customer c inner join BS_Admin ba on ba.ID=c.BelongUserID where c.CustomerID=@ID and ba.UserID=@UserID and c.State='Y' ",
                new SqlParameter("@ID", customerID), new SqlParameter("@UserID", ar.SessionAdmin())))
            {
                checkData = false;
                checkString = "客户资料不存在或不属于当前用户，无法编辑";
            }

            //============================================================================
            if (checkData)
            {
                try
                {
                    String employeeID = ar.GetIDByUserID("admin");
                    Int32 cycleDays = ar.SiteCycleDays();
                    Int64 CustTrans = 0;
                    String custTime = String.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now);

                    StringBuilder sbSql = new StringBuilder();
                    // Reads the next counter value. If no row is found, CustTrans stays 0 and is
                    // set to 1 below.
                    sbSql.AppendFormat("select CustTrans+1 from Customer where CustomerID={0}",customerID);
                    SqlDataReader dr = db.ExcuteReader(sbSql.ToString());
                    while (dr.Read())
                    {
                        CustTrans = Int64.Parse(dr[0].ToString());
                    }
                    dr.Close();

                    if (CustTrans == 0)
                    {
                        CustTrans = 1;
                    }


                    //修改：客户与开发记录同在一个事务中写入
                    List<string> listSql = new List<string>();
                    sbSql.Clear();
                    // {10} is the new CustTrans. The follow insert below writes a row with the
                    // same number, which is what keeps ShowData's join on CFTrans=CustTrans
                    // matching after the update.
                    sbSql.AppendFormat(
                       @" update Customer set CustTrans={10}
                                            ,CustName='{0}',CustAddress='{1}'
                                            ,CustFromID={2},CustTypeID={3}
                                            ,CustProductID={4},CustPhone='{5}'
                                            ,CustQQ='{6}',EditUserID={7}
                                            ,EditDate='{8}',CustBirth='{9}' ",
                       txtCustName, txtCustAddress, ddlFromID, ddlTypeID, ddlProductID, txtPhone, txtQQ, employeeID,custTime,txtBirth,CustTrans);
                    sbSql.AppendFormat(" where CustomerID={0}", customerID);
                    listSql.Add(sbSql.ToString());

                    //插入开发记录
                    sbSql.Clear();
                    // Copies the follow row at the previous number into a new row at the new
                    // number. It keeps the house, progress, property and stage values, and
                    // replaces CFType with the edited type, CFOther with fixed text and CFTranType
                    // with EDIT. For example, a customer at counter 3 reads 4, the update sets 4,
                    // and follow row 3 is copied as row 4. When no row exists at the previous
                    // number, nothing is inserted.
                    sbSql.AppendFormat(
                        @"INSERT INTO CustomerFollow
                                         (CustFollID,CustomerID,CFTrans,CFFollowType,CFHouseModel,CFDecorateProgress
                                         ,CFProperty,CFStage,CFType,CFOther,CFTranType,CreateUserID)
                                     SELECT 
                                         {0},CustomerID,{1},CFFollowType,CFHouseModel,CFDecorateProgress
                                         ,CFProperty,CFStage,{6},'{2}','EDIT',{3}
                                      FROM CustomerFollow WHERE CustomerID={4} and CFTrans={5} ",
                        at.AutoNewStrID(), CustTrans, "修改客户基础资料", employeeID, customerID, CustTrans - 1,ddlTypeID);

                    listSql.Add(sbSql.ToString());
                    // Both statements are sent together so the counter change and its follow row
                    // are applied through one ExecuteSqlTran call; a zero result goes to the catch
                    // as a failure.
                    if (db.ExecuteSqlTran(listSql) == 0)
                    {
                        throw new Exception("");
                    }


                    //操作成功
                    this.LabMsg.Text = "编辑客户资料成功[" + txtCustName + "]";
                }
                catch (Exception ex)
                {
                    this.LabMsg.Text = "编辑客户资料失败[" + txtCustName + "]" + ex.Message.ToString();
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }

            }
            else
            {
                this.LabMsg.Text = checkString;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }

            
        }

        //菜单事件
        //删除客户资料
        protected void BtMenuDel_Click(object sender, EventArgs e)
        {
            Boolean checkData = true;
            String checkString = "";

            int count = 0;
            List<String> chkData = new List<String>();
            String SqlStr = "";
            // Only the rows bound on the current grid page are looked at, so ticked rows on other
            // pages are not collected. DataKeys is indexed in step with Rows.
            for (int i = 0; i < this.GridView1.Rows.Count; i++)
            {
                CheckBox chk = (CheckBox)this.GridView1.Rows[i].Cells[0].FindControl("CheckSelect");
                String dataKey = GridView1.DataKeys[i].Value.ToString();
                if (chk.Checked == true)
                {
                    count++;
                    chkData.Add(dataKey);
                }
            }
             

            if (checkData)
            {
                if (count == 0)
                {
                    checkData = false;
                    checkString = "请勾选需要删除的数据";
                }
                else
                {
                    try
                    {
                        foreach (String item in chkData)
                        {
                            // Empty keys are skipped but were still counted above, so the success
                            // message counts ticked rows rather than rows updated.
                            if (item != "")
                            {
                                // Deleting only sets State to 'N'. Each update is its own call, so
                                // an exception part-way leaves the earlier rows already marked.
                                // Marked rows drop out of ShowData, which filters on c.State='Y'.
                                SqlStr = "update Customer set State='N' where CustomerID='" + item + "'";
                                db.ExcuteCommandSql(SqlStr);
                            }
                        }
                        // The requery shows the list without the removed rows before the result
                        // message is set.
                        this.ShowData();
                        checkString = "删除[" + count + "]笔数据成功";

                    }
                    catch (Exception ex)
                    {
                        checkData = false;
                        checkString = "删除数据失败[" + count + "]" + ex.Message.ToString();
                    }

                }
            }



            if (checkData)
            {
                this.LabMsg.Text = checkString;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Info')", true);
            }
            else
            {
                this.LabMsg.Text = checkString;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }

            this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "$(this).dialog('close')", true);
        }


        //GridView Button顯示編輯畫面
        protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {

                // EditUI stores the ID in TxtCustID_Edit for BT_Edit_Click, swaps panels, then
                // loads the record. A failed load, such as a customer the session user does not
                // own, goes to the catch below.
                if (e.CommandName.Equals("EditUI"))
                {
                    Int64 ID = Int64.Parse(e.CommandArgument.ToString());
                    this.TxtCustID_Edit.Text = ID.ToString();
                    this.PanelData.Visible = false;
                    this.PanelAdd.Visible = false;
                    this.PanelEdit.Visible = true;
                    this.FindCustomerDetailForEdit(ID);
                    this.StyleEdit();

                    this.LabMsg.Text = "修改客户资料[" + this.TxtCustName_Edit.Text + "]";


                }
                else if (e.CommandName.Equals("ViewUI"))
                {
                    String id = e.CommandArgument.ToString();
                    // The ID is passed unchanged into the query string of the view page, which
                    // opens in a new window through at.RedirectForView with the size and toolbar
                    // options given.
                    String url = "~/Public/ViewCustomer.aspx?ID="+id;

                    at.RedirectForView(this.Response, url, "_blank", @"'toolbar=0,scrollbars=1,status=0,menubar=0,resizable=1,top=0,left=0,height=800,width=1000");
                    this.LabMsg.Text = "请至打开的新窗口查看";

                }
            }
            catch
            {
                // Any failure in either command, including a parse error or a missing record,
                // shows only this generic message.
                this.LabMsg.Text = "操作失败";
            }

        }
    }
}
