/*
 * Lists the signed-in admin's customers whose follow-up deadline has not yet passed, and lets the
 * user open one to record a follow-up or move it into a 'safe' customer type. On the first
 * request, Page_Load fills the filter lists and runs ShowData. The TrackUI row command hides the
 * list and calls FindCustomerDetailForEdit, which writes the CustomerID into LabCustomerID. That
 * label is the state shared by the detail view, GridView2 paging, BT_Add_Click and
 * BtSafekeep_Click, so a customer must be loaded before any of them runs. Each save reads the next
 * transaction number, then passes a Customer update and a CustomerFollow insert together to
 * db.ExecuteSqlTran.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Drawing;

namespace Elrorex
{
    using App_Code;
    public partial class CustomerFollow : System.Web.UI.Page
    {
        //-- 静态类库
        ClassDatabase db = new ClassDatabase();
        CheckFunction cf = new CheckFunction();
        AccessRight ar = new AccessRight();
        AutoTransfer at = new AutoTransfer();
        PictureUpload p = new PictureUpload();
        //--

        protected string PageIcon = "";
        /// <summary>
        /// The two ar calls run on every request, postbacks included. The filter lists, panel
        /// visibility and default search are set only on the first request; on postbacks the
        /// controls keep the user's choices through view state.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            ar.AdminRight();
            PageIcon = ar.GetIconPath("admin");
            if (!this.Page.IsPostBack)
            {
                InitGrade();
                PanelData.Visible = true;
                PanelTrack.Visible = false;
                // The handler ignores sender and e, so passing Page_Load's own arguments just
                // triggers ShowData.
                BtSearch_Click(sender, e);
            }
        }

        protected void InitGrade()
        {
            // The default window runs from 90 days before now to today, both formatted yyyy-MM-dd.
            // ShowData later appends 00:00:00 and 23:59:59 so that both ends cover whole days.
            DateTime n = System.DateTime.Now;
            TxtStartDate.Text = string.Format("{0:yyyy-MM-dd}", n.AddDays(-90));
            TxtEndDate.Text = string.Format("{0:yyyy-MM-dd}", n);
            // A custom query is used here instead of BindDDLList so that end stages (EndStage='Y')
            // get a marker appended to their names. The list is ordered by FlowOrderID, the
            // process order, rather than by name.
            string strSql = @"SELECT DecorateProgressID,
                            CASE EndStage WHEN 'Y' THEN DecorateProgressName+'(结束)' ELSE DecorateProgressName END AS DecorateProgressName 
                        FROM DecorateProgress
                        WHERE State='Y'
                        ORDER BY FlowOrderID";
            // ShowData skips any filter whose selected value is the string "ALL", the same text
            // passed here.
            db.BindDDLBySql(DDLDecorateProgress, "ALL", "DecorateProgressID", "DecorateProgressName", strSql);
            // Only 'normal' types are offered, which matches the join in ShowData; customers in
            // 'safe' types never appear in the list anyway.
            db.BindDDLList(DDLCustomerType, "ALL", "CustomerType", "CustomerTypeID", "TypeName", "State='Y' and TypeAttribute='normal'", "TypeName");
            db.BindDDLList(DDLFollowStage, "ALL", "FollowStage", "FollowStageID", "FollowStageName", "State='Y'", "FlowOrderID");
        }

        protected void BtSearch_Click(object sender, EventArgs e)
        {
            ShowData();
        }

        //-- 查询数据
        protected void ShowData()
        {
            try
            {
                String TypeID = DDLCustomerType.SelectedValue.ToString();
                String ProgressID = DDLDecorateProgress.SelectedValue.ToString();
                String StageID = DDLFollowStage.SelectedValue.ToString();
                String CustPhone = TxtCustPhone_Find.Text.ToString();
                // The date condition is added only when both composed strings pass cf.IsDate. For
                // example, a start box of 2000-01-01 becomes the bound 2000-01-01 00:00:00, and
                // the end bound ends at 23:59:59 of its day.
                String StartDate = TxtStartDate.Text.ToString() + " 00:00:00";
                String EndDate = TxtEndDate.Text.ToString() + " 23:59:59";
                CustPhone = cf.InitString(CustPhone);
                StringBuilder strSql = new StringBuilder();
                // The two branches build the same query. With no phone text, every match is
                // returned. With phone text, at most 100 rows are returned (top 100), and
                // CustPhone must contain the text anywhere (LIKE '%text%').
                if (CustPhone == "")
                {
                    // The inner join on cfw.CFTrans=c.CustTrans picks the follow row whose number
                    // equals the customer's current transaction, which is the one written by the
                    // latest save. ExpirationDate is LastFollowDate plus CurrentDays days, and
                    // ExpHour is the number of hours from then until now. The WHERE clause keeps
                    // only rows where ExpHour is below 0. Example: last follow 10 days ago with
                    // CurrentDays 15 gives ExpHour about -120, so the row is kept; with
                    // CurrentDays 7 it is about +72, so the row is dropped.
                    strSql.AppendFormat(@"SELECT c.CustomerID,c.CustName,c.CustAddress,cf.FromName,ct.TypeName,
                                            cp.ProductName,c.CustPhone,c.CustQQ,c.CustChat,c.DelayDays,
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
                                         WHERE ba.UserID='{0}' and c.State='Y' and DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE())<0", ar.SessionAdmin());
                    // The range filters on LastFollowDate, not on CreateDate.
                    if (cf.IsDate(StartDate) && cf.IsDate(EndDate))
                    {
                        strSql.AppendFormat(@" and c.LastFollowDate>='{0}' and c.LastFollowDate<='{1}' ", StartDate, EndDate);
                    }
                    if (TypeID != "ALL")
                    {
                        strSql.AppendFormat(@" and ct.CustomerTypeID={0} ", TypeID);
                    }
                    if (ProgressID != "ALL")
                    {
                        // Progress and stage are LEFT joined, but testing their IDs in WHERE drops
                        // rows with no matching active progress or stage as soon as one is chosen.
                        strSql.AppendFormat(@" and d.DecorateProgressID={0} ", ProgressID);
                    }
                    if (StageID != "ALL")
                    {
                        strSql.AppendFormat(@" and fs.FollowStageID={0} ", StageID);
                    }
                }
                else
                {
                    strSql.Clear();
                    strSql.AppendFormat(@"SELECT top 100 c.CustomerID,c.CustName,c.CustAddress,cf.FromName,ct.TypeName,
                                            cp.ProductName,c.CustPhone,c.CustQQ,c.CustChat,c.DelayDays,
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
                                         WHERE ba.UserID='{0}' and c.State='Y' and c.CustPhone like '%{1}%' and DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE())<0", ar.SessionAdmin(), CustPhone);
                    if (cf.IsDate(StartDate) && cf.IsDate(EndDate))
                    {
                        strSql.AppendFormat(@" and c.LastFollowDate>='{0}' and c.LastFollowDate<='{1}' ", StartDate, EndDate);
                    }
                    if (TypeID != "ALL")
                    {
                        strSql.AppendFormat(@" and ct.CustomerTypeID={0} ", TypeID);
                    }
                    if (ProgressID != "ALL")
                    {
                        strSql.AppendFormat(@" and d.DecorateProgressID={0} ", ProgressID);
                    }
                    if (StageID != "ALL")
                    {
                        strSql.AppendFormat(@" and fs.FollowStageID={0} ", StageID);
                    }

                }

                // Both branches share this tail. Each optional filter above starts with " and", so
                // appending here keeps the SQL valid. Ordering by the expiration moment lists the
                // customers due soonest first.
                strSql.Append(@" and c.IsDayStart='Y' ");
                strSql.Append(@" order by DATEADD(Day,c.CurrentDays,c.LastFollowDate) ");
                DataTable dt = db.SqlDataTable(strSql.ToString());
                // The count in the message is the number of rows returned, so in the phone branch
                // it is capped at 100.
                if (dt.Rows.Count > 0)
                {
                    GridView1.PageSize = ar.GridViewPageSize();
                    this.GridView1.DataSource = dt;
                    this.GridView1.DataBind();
                    LabMsg.Text = "当前查询共有客户数：" + dt.Rows.Count.ToString() + "，按姓名查询时最多显示100个";
                }
                else
                {
                    // DataSource is not assigned here. Because it is not kept between requests,
                    // this bind leaves the grid empty.
                    this.GridView1.DataBind();
                    LabMsg.Text = "当前查询无客户，请添加";
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, from building the query through binding, is shown as the exception
                // text. A client script call to ChangeMsgClass('Danger') is also registered.
                LabMsg.Text = ex.Message;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // Cancelling an edit resets EditIndex to -1 and rebinds with the current filters.
            GridView1.EditIndex = -1;
            ShowData();
        }

        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The DataTable is not kept across postbacks, so changing page reruns the whole query
            // with the filter values as they stand now.
            GridView1.PageIndex = e.NewPageIndex;
            ShowData();
        }

        protected void GridView2_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            GridView2.PageIndex = e.NewPageIndex;
            // The customer is read back from LabCustomerID, which FindCustomerDetailForEdit
            // filled; Int64.Parse throws if that label is empty. Reloading rebinds and reselects
            // the form dropdowns, so unsaved choices in the follow-up form are replaced by the
            // stored ones.
            Int64 ID = Int64.Parse(LabCustomerID.Text.ToString());
            FindCustomerDetailForEdit(ID);
        }

        protected void BtMenuList_Click(object sender, EventArgs e)
        {
            // Returning to the list reruns the search, and StyleList restores the filter controls
            // that StyleEdit hid.
            PanelTrack.Visible = false;
            PanelData.Visible = true;
            ShowData();
            StyleList();
        }

        protected void StyleList()
        {
            // This is the inverse of StyleEdit. PanelData visibility is set by the callers, not
            // here.
            DDLCustomerType.Visible = true;
            DDLDecorateProgress.Visible = true;
            DDLFollowStage.Visible = true;
            TxtCustPhone_Find.Visible = true;
            TxtStartDate.Visible = true;
            TxtEndDate.Visible = true;
        }

        protected void StyleEdit()
        {
            // This hides every filter input while a single customer is open and shows PanelTrack.
            // Hiding PanelData is left to GridView1_RowCommand.
            DDLCustomerType.Visible = false;
            DDLDecorateProgress.Visible = false;
            DDLFollowStage.Visible = false;
            TxtCustPhone_Find.Visible = false;
            PanelTrack.Visible = true;
            TxtStartDate.Visible = false;
            TxtEndDate.Visible = false;
        }

        protected void InitDdlAdd()
        {
            // The follow-up type list is limited to 'normal' types, while the safe-keep list gets
            // only 'safe' types. The two forms therefore choose from separate sets, and
            // BT_Add_Click cannot move a customer into a safe type. All lists here are ordered by
            // name.
            db.BindDDLList(DDLCustomerFollowType_Add, "NULL", "CustomerFollowType", "CustFollTypeID", "FollTypeName", "State='Y'", "FollTypeName");
            db.BindDDLList(DDLDecorateProgress_Add, "NULL", "DecorateProgress", "DecorateProgressID", "DecorateProgressName", "State='Y'", "DecorateProgressName");
            db.BindDDLList(DDLHouseProperty_Add, "NULL", "HouseProperty", "HousePropertyID", "HousePropertyName", "State='Y'", "HousePropertyName");
            db.BindDDLList(DDLFollowStage_Add, "NULL", "FollowStage", "FollowStageID", "FollowStageName", "State='Y'", "FollowStageName");
            db.BindDDLList(DDLHouseModel_Add, "NULL", "HouseModel", "HouseModelID", "HouseModelName", "State='Y'", "HouseModelName");
            db.BindDDLList(DDLTypeID_Add, "NULL", "CustomerType", "CustomerTypeID", "TypeName", "State='Y' and TypeAttribute='normal'", "TypeName");
            db.BindDDLList(DDLFollowMark_Add, "NULL", "CustomerFollowMark", "CustFollMarkID", "FollMarkName", "State='Y'", "FollMarkName");
            db.BindDDLList(DDLCustType_Safekeep, "NULL", "CustomerType", "CustomerTypeID", "TypeName", "State='Y' and TypeAttribute='safe'", "TypeName");
        }

        /// <summary>
        /// This fills the follow-up form from the customer's latest follow row and binds the
        /// customer's full history into GridView2. It rebinds the dropdowns first so that the
        /// SelectedValue assignments below have items to match.
        /// </summary>
        protected void FindCustomerDetailForEdit(Int64 ID)
        {
            InitDdlAdd();
            StringBuilder strSql = new StringBuilder();
            // The customer must belong to the session admin's BS_Admin row and have State='Y'. If
            // nothing matches, the read loop never runs and the labels keep their earlier values.
            // If several rows came back, the last one read would win.
            strSql.AppendFormat(@"SELECT c.CustomerID,c.CustName,c.CustPhone,c.CustQQ,cf.CFDecorateProgress,cf.CFFollowType,cf.CFHouseModel,
                                    cf.CFProperty,cf.CFStage,cf.CFTranType,cf.CFType,c.Amount
                                 FROM Customer c
                                    INNER JOIN BS_Admin ba on ba.ID=c.BelongUserID
                                    INNER JOIN CustomerFollow cf on cf.CustomerID=c.CustomerID and cf.CFTrans=c.CustTrans
                                 WHERE c.CustomerID={0} and ba.UserID='{1}' and c.State='Y' ", ID, ar.SessionAdmin());
            SqlDataReader dr = db.ExcuteReader(strSql.ToString());
            try
            {
                while (dr.Read())
                {
                    LabCustName.Text = dr["CustName"].ToString();
                    LabCustomerID.Text = dr["CustomerID"].ToString();
                    LabCustPhone.Text = dr["CustPhone"].ToString();
                    LabCustQQ.Text = dr["CustQQ"].ToString();
                    // Setting SelectedValue to an ID that is not in the bound list makes the
                    // assignment throw. That happens, for example, when the stored row is no
                    // longer State='Y'. GridView1_RowCommand catches this and shows it in LabMsg.
                    DDLCustomerFollowType_Add.SelectedValue = dr["CFFollowType"].ToString();
                    DDLDecorateProgress_Add.SelectedValue = dr["CFDecorateProgress"].ToString();
                    DDLFollowStage_Add.SelectedValue = dr["CFStage"].ToString();
                    DDLHouseModel_Add.SelectedValue = dr["CFHouseModel"].ToString();
                    DDLHouseProperty_Add.SelectedValue = dr["CFProperty"].ToString();
                    DDLTypeID_Add.SelectedValue = dr["CFType"].ToString();
                    TxtAmount_Add.Text = dr["Amount"].ToString();
                }
            }
            finally
            {
                // The finally block closes the reader even when one of the SelectedValue
                // assignments throws.
                dr.Close();
            }

            strSql.Clear();
            // This query has no CFTrans condition, so every follow row of the customer is listed,
            // newest transaction first. CFTranType codes are mapped to display words, and codes
            // not in the CASE show a fallback word. The second CustomerType join (cty) shows the
            // type recorded in each follow row, while ct shows the customer's current type.
            strSql.AppendFormat(@"  SELECT cf.FromName,ct.TypeName,
                                cp.ProductName,
                                CONVERT(VARCHAR,c.CreateDate,120) as CreateDate,
                                CONVERT(VARCHAR,c.LastFollowDate,120) as LastFollowDate,
                                CASE cfw.CFTranType WHEN 'ADD' THEN '新增' WHEN 'EDIT' THEN '编辑' WHEN 'FOLL' THEN '跟进' WHEN 'SAFE' THEN '封存' WHEN 'ACTI' THEN '激活' WHEN 'DLAY' THEN '延期' WHEN 'TRAN' THEN '接收' ELSE '未知' END AS CFTranType,
                                CONVERT(VARCHAR,cfw.CFDate,120) as CFDate,baf.UserName as UserNameFollow,cfw.CFTrans,
                                ISNULL(cft.FollTypeName,'<无>') as FollTypeName,
                                ISNULL(hm.HouseModelName,'<无>') as HouseModelName,
                                ISNULL(hp.HousePropertyName,'<无>') as HousePropertyName,
                                ISNULL(dp.DecorateProgressName,'<无>') as DecorateProgressName,
                                ISNULL(fs.FollowStageName,'<无>') as FollowStageName,
                                cty.TypeName
                                FROM Customer c
                                INNER JOIN CustomerFrom cf on cf.CustFromID=c.CustFromID AND cf.State='Y'
                                INNER JOIN CustomerType ct on ct.CustomerTypeID=c.CustTypeID AND ct.State='Y'
                                INNER JOIN CustomerProduct cp on cp.CustomerProductID=c.CustProductID AND cp.State='Y'                                
                                INNER JOIN CustomerFollow cfw on cfw.CustomerID=c.CustomerID
                                LEFT JOIN BS_Admin baf on baf.ID=cfw.CreateUserID
                                LEFT JOIN CustomerFollowType cft on cft.CustFollTypeID=cfw.CFFollowType AND cft.State='Y'
                                LEFT JOIN HouseModel hm on hm.HouseModelID=cfw.CFHouseModel and hm.State='Y'
                                LEFT JOIN HouseProperty hp on hp.HousePropertyID=cfw.CFProperty and hp.State='Y'
                                LEFT JOIN DecorateProgress dp on dp.DecorateProgressID=cfw.CFDecorateProgress and dp.State='Y'
                                LEFT JOIN FollowStage fs on fs.FollowStageID=cfw.CFStage and fs.State='Y'
                                LEFT JOIN CustomerType cty on cty.CustomerTypeID=cfw.CFType and cty.State='Y'    
                                WHERE c.CustomerID={0} and c.State='Y' Order By cfw.CFTrans Desc ", ID);

            DataTable dt = db.SqlDataTable(strSql.ToString());
            // GridView2 uses the same page size source as the list grid.
            GridView2.PageSize = ar.GridViewPageSize();
            this.GridView2.DataSource = dt;
            this.GridView2.DataBind();

        }

        protected void BT_Add_Click(object sender, EventArgs e)
        {
            // Validation runs as a chain: not in a safe type, then the amount, then the note
            // length. The first failure clears bSuccess and skips the later checks, and its Msg is
            // shown.
            bool bSuccess = true;
            string Msg = "";
            Int64 ID = Int64.Parse(LabCustomerID.Text.ToString());
            String CFType_Add = DDLTypeID_Add.SelectedValue.ToString();
            String CFFollowType_Add = DDLCustomerFollowType_Add.SelectedValue.ToString();
            String CFHouseModel_Add = DDLHouseModel_Add.SelectedValue.ToString();
            String CFProgress_Add = DDLDecorateProgress_Add.SelectedValue.ToString();
            String CFProperty_Add = DDLHouseProperty_Add.SelectedValue.ToString();
            String CFStage_Add = DDLFollowStage_Add.SelectedValue.ToString();
            String CFOther_Add = cf.InitString(TxtCFOther_Add.Text.ToString());
            String CFMark_Add = DDLFollowMark_Add.SelectedValue.ToString();
            String Amount_Add = cf.InitString(TxtAmount_Add.Text.ToString());

            //-- 判断客户不在封存状态
            if (db.IsExistInTable("select top 1 c.CustomerID from Customer c inner join CustomerType ct on c.CustTypeID=ct.CustomerTypeID where c.CustomerID=" + ID + " and ct.TypeAttribute='safe' "))
            {
                bSuccess = false;
                Msg = "该客户已封存,无法跟进";
            }

            //-- 成交金额
            if (bSuccess)
            {
                // An empty amount becomes 0 so that the UPDATE still gets a numeric literal. Any
                // other text must pass cf.IsDecimal.
                if (Amount_Add == "")
                {
                    Amount_Add = "0";
                }
                else if (!(cf.IsDecimal(Amount_Add)))
                {
                    bSuccess = false;
                    Msg = "成交金额必须为合法数字";
                }
            }

            //-- 信息长度
            if (bSuccess)
            {
                if (CFOther_Add == "")
                {
                    // An empty note gets a default text instead of failing. The 1500 limit is
                    // measured in string Length (UTF-16 code units).
                    CFOther_Add = "联系跟进";
                }
                else if (CFOther_Add.Length > 1500)
                {
                    bSuccess = false;
                    Msg = "其他内容不得大于1500字";
                }
            }

            if (bSuccess)
            {
                try
                {
                    string AdminID = ar.GetIDByUserID("admin");
                    long CustTrans = 0;
                    // This one timestamp string becomes the new LastFollowDate, which also
                    // restarts the deadline computed in ShowData.
                    string n = string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now);
                    //-- 获取下一个跟踪ID
                    StringBuilder strSql = new StringBuilder();
                    // The next transaction number is the customer's CustTrans plus 1. For example,
                    // if CustTrans is 4, the update stores 5 and the new follow row gets CFTrans
                    // 5, so the CFTrans=CustTrans joins then pick this new row. With no customer
                    // row, the loop reads nothing and the value is forced from 0 to 1.
                    strSql.AppendFormat("select CustTrans+1 from Customer where CustomerID={0}", ID);
                    SqlDataReader drs = db.ExcuteReader(strSql.ToString());
                    while (drs.Read())
                    {
                        CustTrans = long.Parse(drs[0].ToString());
                    }
                    drs.Close();
                    if (CustTrans == 0)
                    {
                        CustTrans = 1;
                    }

                    //客户与跟进记录同在一个事务中写入
                    List<string> listSql = new List<string>();
                    strSql.Clear();
                    // DelayDays is reset to 0 and CurrentDays to CycleDays, so the countdown
                    // restarts from now. For example, with CycleDays 7 the new ExpirationDate is 7
                    // days ahead, and the customer stays in ShowData's list until then. The
                    // customer type becomes the one chosen in DDLTypeID_Add.
                    strSql.AppendFormat(@" update Customer set CustTrans={0},CustTypeID={1} ,LastFollowDate='{2}',Amount={3},DelayDays=0,CurrentDays=CycleDays ", CustTrans, CFType_Add, n, Amount_Add);
                    strSql.AppendFormat(@" where CustomerID={0}", ID);
                    listSql.Add(strSql.ToString());

                    strSql.Clear();
                    // The row is marked 'FOLL', which the history query shows with the follow-up
                    // label. CFType records the chosen type, and the note text goes into quotes as
                    // CFOther.
                    strSql.AppendFormat(@"INSERT INTO CustomerFollow
                                         (CustFollID,CustomerID,CFTrans,
                                        CFFollowType,CFHouseModel,CFDecorateProgress,
                                        CFProperty,CFStage,
                                        CFType,CFOther,CFTranType,
                                        CreateUserID,CFFollowMark)
                                     values( 
                                        {0},{1},{2},
                                        {3},{4},{5},
                                        {6},{7},
                                        {8},'{9}','{10}',
                                        {11},{12}) ", at.AutoNewStrID(), ID, CustTrans, CFFollowType_Add, CFHouseModel_Add, CFProgress_Add, CFProperty_Add, CFStage_Add, CFType_Add, CFOther_Add, "FOLL", AdminID, CFMark_Add);
                    listSql.Add(strSql.ToString());
                    // A return value of 0 is treated as failure. The empty exception sends control
                    // to the catch below, so the shown message carries no extra text.
                    if (db.ExecuteSqlTran(listSql) == 0)
                    {
                        throw new Exception("");
                    }

                    LabMsg.Text = "联系跟进资料保存成功[" + LabCustName.Text.ToString() + "]";
                    TxtCFOther_Add.Text = "";

                    // Reloading shows the new history row and resets the form to the values just
                    // saved. Only the note box is cleared explicitly.
                    FindCustomerDetailForEdit(ID);
                }
                catch (System.Exception ex)
                {
                    LabMsg.Text = "联系跟进资料保存失败[" + LabCustName.Text.ToString() + "]" + ex.Message.ToString();
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = Msg;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }

        }

        protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                // The command argument is parsed as the CustomerID. The detail load must come
                // before the message because it fills LabCustName. StyleEdit then shows
                // PanelTrack, after PanelData was hidden above.
                if (e.CommandName.Equals("TrackUI"))
                {
                    Int64 ID = Int64.Parse(e.CommandArgument.ToString());
                    PanelData.Visible = false;
                    FindCustomerDetailForEdit(ID);
                    StyleEdit();
                    LabMsg.Text = "联系跟进客户[" + LabCustName.Text.ToString() + "]";
                }
                else if (e.CommandName.Equals("ViewUI"))
                {
                    // For viewing, the argument goes unparsed into the ViewCustomer query string.
                    // That URL, the "_blank" target and the window feature string are handed to
                    // at.RedirectForView.
                    string ID = e.CommandArgument.ToString();
                    string str = "~/Public/ViewCustomer.aspx?ID=" + ID;
                    at.RedirectForView(Response, str, "_blank", "'toolbar=0,scrollbars=1,status=0,menubar=0,resizable=1,top=0,left=0,height=800,width=1000");
                    LabMsg.Text = "请至打开的新窗口查看";
                }
            }
            catch (System.Exception ex)
            {
                // Any failure here, including a SelectedValue mismatch during the detail load, is
                // reported in LabMsg without the Danger script.
                LabMsg.Text = "操作失败" + ex.Message;
            }
        }

        /// <summary>
        /// This mirrors BT_Add_Click, but it moves the customer into the chosen safe type. The
        /// update writes only CustTrans, CustTypeID and LastFollowDate, leaving Amount, DelayDays
        /// and CurrentDays unchanged. Once saved, the 'safe' type drops the customer from
        /// ShowData's 'normal' join, and BT_Add_Click refuses further follow-ups.
        /// </summary>
        protected void BtSafekeep_Click(object sender, EventArgs e)
        {
            bool bSuccess = true;
            string Msg = "";
            Int64 ID = Int64.Parse(LabCustomerID.Text.ToString());
            String CustType_Safekeep = DDLCustType_Safekeep.SelectedValue.ToString();
            String CFFollowType_Add = DDLCustomerFollowType_Add.SelectedValue.ToString();
            String CFHouseModel_Add = DDLHouseModel_Add.SelectedValue.ToString();
            String CFProgress_Add = DDLDecorateProgress_Add.SelectedValue.ToString();
            String CFProperty_Add = DDLHouseProperty_Add.SelectedValue.ToString();
            String CFStage_Add = DDLFollowStage_Add.SelectedValue.ToString();
            String CFMark_Add = DDLFollowMark_Add.SelectedValue.ToString();
            String reason = TxtCFOther_keep.Text.ToString();
            reason = cf.InitString(reason);
            //-- 封存原因
            if (reason == "")
            {
                bSuccess = false;
                Msg = "请输入封存原因";
            }
            else if (reason.Length > 1500)
            {
                bSuccess = false;
                Msg = "封存原因不得大于1500字";
            }
            //-- 封存类型
            if (bSuccess)
            {
                // A selected value of "0" is treated as no type chosen. The already-safe check
                // runs only after a type is picked.
                if (CustType_Safekeep == "0")
                {
                    bSuccess = false;
                    Msg = "请选择封存的客户类型";
                }
                //-- 判断客户不在封存状态
                else if (db.IsExistInTable("select top 1 c.CustomerID from Customer c inner join CustomerType ct on c.CustTypeID=ct.CustomerTypeID where c.CustomerID=" + ID + " and ct.TypeAttribute='safe' "))
                {
                    bSuccess = false;
                    Msg = "该客户已封存,不需要重复封存";
                }

            }
         
            if (bSuccess)
            {
                try
                {
                    string AdminID = ar.GetIDByUserID("admin");
                    long CustTrans = 0;
                    string n = string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now);
                    List<string> listSql = new List<string>();
                    //-- 获取下一个跟踪ID
                    StringBuilder strSql = new StringBuilder();
                    strSql.AppendFormat("select CustTrans+1 from Customer where CustomerID={0}", ID);
                    SqlDataReader drs = db.ExcuteReader(strSql.ToString());
                    while (drs.Read())
                    {
                        CustTrans = long.Parse(drs[0].ToString());
                    }
                    drs.Close();
                    // As in BT_Add_Click, a missing customer row leaves CustTrans at 0, and the
                    // number becomes 1.
                    if (CustTrans == 0)
                    {
                        CustTrans = 1;
                    }

                    strSql.Clear();
                    strSql.AppendFormat(@" update Customer set CustTrans={0},CustTypeID={1} ,LastFollowDate='{2}' ", CustTrans, CustType_Safekeep, n);
                    strSql.AppendFormat(@" where CustomerID={0}", ID);
                    listSql.Add(strSql.ToString());

                    strSql.Clear();
                    // The follow row reuses the follow-type, model, progress, property, stage and
                    // mark values currently selected in the follow-up form. It stores the safe
                    // type in CFType, marks the row 'SAFE', and prefixes the reason with fixed
                    // text.
                    strSql.AppendFormat(@"INSERT INTO CustomerFollow
                                         (CustFollID,CustomerID,CFTrans,
                                        CFFollowType,CFHouseModel,CFDecorateProgress,
                                        CFProperty,CFStage,
                                        CFType,CFOther,CFTranType,
                                        CreateUserID,CFFollowMark)
                                     values( 
                                        {0},{1},{2},
                                        {3},{4},{5},
                                        {6},{7},
                                        {8},'{9}','{10}',
                                        {11},{12}) ", at.AutoNewStrID(), ID, CustTrans, CFFollowType_Add, CFHouseModel_Add, CFProgress_Add, CFProperty_Add, CFStage_Add, CustType_Safekeep, "封存客户。封存原因："+reason, "SAFE", AdminID, CFMark_Add);
                    listSql.Add(strSql.ToString());

                    // Unlike BT_Add_Click, a result of 0 is reported directly instead of through
                    // an exception. The detail view is not reloaded afterwards.
                    if (db.ExecuteSqlTran(listSql) > 0)
                    {
                        LabMsg.Text = "封存客户资料保存成功[" + LabCustName.Text.ToString() + "]";
                    }
                    else
                    {
                        LabMsg.Text = "封存客户资料失败[" + LabCustName.Text.ToString() + "]";
                        this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                    }
                }
                catch (System.Exception ex)
                {
                    LabMsg.Text = "封存客户资料保存失败[" + LabCustName.Text.ToString() + "]" + ex.Message.ToString();
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = Msg;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }

        }

        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // The cell at index 12 must always hold integer text, because int.Parse throws
            // otherwise. Positive values color the whole data row dark green; header and footer
            // rows are skipped by the RowType check.
            if (e.Row.RowType == DataControlRowType.DataRow && int.Parse(e.Row.Cells[12].Text) > 0)
            {
                e.Row.ForeColor = Color.DarkGreen;
            }
        }
    }
}
