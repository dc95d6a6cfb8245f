/*
 * Lists pending customer transfer requests whose ChangeUserID equals the value from
 * ar.GetIDByUserID("admin"), and lets the viewer accept the customers in one request. ShowData
 * binds the matching CustomerTrans rows to GridView1. The OpenUI row command stores the request ID
 * and grid row index in labels. FindCustomerDetailForOpen then binds the request's customers to
 * GridView2 and copies header text from that GridView1 row. BT_Apply_Click walks GridView2, writes
 * each eligible customer in its own transaction, and then marks the whole request accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Text;
using System.Data.SqlClient;

namespace Elrorex
{
    public partial class ApplyCustomer : System.Web.UI.Page
    {
        /// <summary>
        /// ASP.NET builds a new page instance for every request, so these helper instances are
        /// never shared between requests.
        /// </summary>
        App_Code.ClassDatabase db = new App_Code.ClassDatabase();
        App_Code.CheckFunction cf = new App_Code.CheckFunction();
        App_Code.AccessRight ar = new App_Code.AccessRight();
        App_Code.AutoTransfer at = new App_Code.AutoTransfer();
        /// <summary>
        /// Protected so the markup, which derives from this class, can read it; it is reassigned on
        /// every load, postbacks included.
        /// </summary>
        protected string PageIcon = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, including postbacks, before any panel or grid is touched.
            ar.AdminRight();
            PageIcon = ar.GetIconPath("admin");
            // Only on the first load: seed the range and run the search so the list is filled on
            // arrival; on postbacks the text boxes keep what the user typed.
            if (!this.Page.IsPostBack)
            {
                PanelData.Visible = true;
                // The start is today minus ten days, so the default range spans eleven calendar
                // days, today included.
                TxtDateStart.Text = string.Format("{0:yyyy-MM-dd}", DateTime.Now.AddDays(-10));
                TxtDateEnd.Text = string.Format("{0:yyyy-MM-dd}", DateTime.Now);
                // Calls the click handler directly; it does not use the arguments it is passed.
                BtSearch_Click(sender, e);
            }
        }
        //主查询
        protected void BtSearch_Click(object sender, EventArgs e)
        {
            ShowData();
            // StyleList runs even when ShowData returned early on a bad date, so the list panel is
            // shown with the error message.
            StyleList();
        }
        //查询数据
        protected void ShowData()
        {
            string dateStart = TxtDateStart.Text.ToString();
            string dateEnd = TxtDateEnd.Text.ToString();
            // If either text fails cf.IsDate, GridView1 is left as it was and only the message
            // changes.
            if ((!cf.IsDate(dateStart)) || (!cf.IsDate(dateEnd)))
            {
                LabMsg.Text = "日期格式错误";
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                return;
            }
            try
            {
                dateStart = dateStart + " 00:00:00.000";
                // The end bound is .997 because SQL Server datetime stores milliseconds in steps
                // of about 3 ms; .999 would round up to the next day's 00:00:00.000 and pull in
                // that midnight's rows.
                dateEnd = dateEnd + " 23:59:59.997";
                StringBuilder SqlText = new StringBuilder();
                // Only live (State='Y') and unprocessed (CheckState='N') requests are selected,
                // newest ID first; style 120 formats dates as yyyy-mm-dd hh:mi:ss.
                SqlText.AppendFormat(@"select ct.CustomerTransID,ct.CustomerTransName,Convert(Varchar,ct.CreateDate,120) as CreateDate,a.UserName,
                                        case ct.CheckState when 'Y' then '已接收' when 'C' then '已取消' when 'R' then '已拒绝' else '未处理' end as CheckState,
                                        CONVERT(varchar, ct.ChangeDate,120) as ChangeDate
                                        from CustomerTrans ct
                                        inner join BS_Admin a on a.ID=ct.CreateUserID 
                                         where ct.CreateDate between '{0}' and '{1}' and ct.State='Y' and ct.CheckState='N'
                                         and ct.ChangeUserID={2}
                                        order by ct.CustomerTransID desc ", dateStart, dateEnd, ar.GetIDByUserID("admin"));
                DataTable DT = db.SqlDataTable(SqlText.ToString());
                // DataSource is not kept between requests, so DataBind without a new source in the
                // else branch clears the grid.
                if (DT.Rows.Count > 0)
                {
                    GridView1.PageSize = ar.GridViewPageSize();
                    GridView1.DataSource = DT;
                    GridView1.DataBind();
                    // The count is the total number of matching rows, not the number shown on the
                    // current page.
                    LabMsg.Text = "当前查询共有接收记录：" + DT.Rows.Count;
                }
                else
                {
                    GridView1.DataBind();
                    LabMsg.Text = "当前查询无接收记录";
                }
            }
            catch (Exception Exp)
            {
                LabMsg.Text = Exp.Message;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The index is set before the query so that DataBind renders the requested page.
            GridView1.PageIndex = e.NewPageIndex;
            ShowData();
        }
        /// <summary>
        /// StyleList and StyleOpen each leave exactly one of the two panels visible.
        /// </summary>
        protected void StyleList()
        {
            PanelData.Visible = true;
            PanelOpen.Visible = false;
        }
        protected void StyleOpen()
        {
            PanelData.Visible = false;
            PanelOpen.Visible = true;
        }
        #region 客户信息接收
        protected void BT_Apply_Click(object sender, EventArgs e)
        {
            bool Check = true;
            string CheckMsg = "";
            // The ID comes from the label that the OpenUI command filled; a value of 0 is rejected
            // as a missing parameter.
            long CustomerTransID = long.Parse(LabCustomerTransID.Text.ToString());
            if (CustomerTransID == 0)
            {
                Check = false;
                CheckMsg = "参数错误,请返回重试";
            }
            //判断是否已经接收,防止重复操作
            else if (!db.IsExistInTable("SELECT CustomerTransID FROM CustomerTrans WHERE CustomerTransID=" + CustomerTransID + " AND State='Y' AND CheckState='N'"))
            {
                Check = false;
                CheckMsg = "状态错误,不允许接收";
            }
            // Writing goes ahead only for a nonzero ID whose request is still State='Y' and
            // CheckState='N', so a repeat click after acceptance ends in the status error.
            if (Check)
            {
                try
                {
                    // This ID becomes each customer's new BelongUserID and the CreateUserID of the
                    // new follow-up row.
                    string AdminID = ar.GetIDByUserID("admin");
                    // The label holds cell 0 of the opened GridView1 row; after cf.InitString it
                    // is written into the follow-up text as 来自(...).
                    string AdminName = cf.InitString(LabUserName.Text.ToString());
                    // All GridView2 rows are counted, including rows that are skipped, which is
                    // what lets the final message report partial success.
                    int RowCount = GridView2.Rows.Count;
                    int RowCountAcceptOK = 0;
                    // One timestamp is shared by every statement this click writes.
                    string NowTimeTrans = string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now);
                    StringBuilder SqlText = new StringBuilder();
                    long NewTrans = 0;
                    for (int iLoop = 0; iLoop < RowCount; iLoop++)
                    {
                        string ID = GridView2.DataKeys[iLoop].Value.ToString();
                        string CustomerID = GridView2.Rows[iLoop].Cells[0].Text.ToString();
                        //盘点确定没有问题才做操作
                        if (GridView2.Rows[iLoop].Cells[5].Text.ToString().Equals("Y"))
                        {
                            //启用:再次判读客户交易记录ID和客户交易明细ID状态都为可操作的状态
                            string WhereSql_check = @"select ct.CustomerTransID from CustomerTrans ct
                                    inner join ChangeSetItem csi on csi.ChangeSetID=ct.CustomerTransID
                                    where ct.State='Y' and ct.CheckState='N' and csi.State='Y' and csi.ItemID=" + CustomerID;
                            // The check runs again just before the writes: the request must still
                            // be open and this customer's item must still be State='Y'.
                            if (db.IsExistInTable(WhereSql_check))
                            {
                                SqlText.Clear();
                                // The value read is the customer's next CustTrans. For example, if
                                // CustTrans is 4, NewTrans becomes 5, the customer is updated to
                                // 5, and the follow-up row with CFTrans 4 is copied as CFTrans 5.
                                SqlText.AppendFormat("select CustTrans+1 from Customer where CustomerID={0}", CustomerID);
                                SqlDataReader DReader = db.ExcuteReader(SqlText.ToString());
                                // The finally block closes the reader even if long.Parse throws.
                                try
                                {
                                    while (DReader.Read())
                                    {
                                        NewTrans = long.Parse(DReader[0].ToString());
                                    }
                                }
                                finally
                                {
                                    DReader.Close();
                                }
                                //单条转交：明细、客户与跟进记录同在一个事务中写入
                                List<string> SqlList = new List<string>();
                                SqlText.Clear();
                                // Setting the item to State='N' makes the check above fail for it
                                // from now on.
                                SqlText.AppendFormat(" update ChangeSetItem set State='N',EditDate='" + NowTimeTrans + "' where ID={0} ", ID);
                                SqlList.Add(SqlText.ToString());
                                //修改客户信息
                                SqlText.Clear();
                                // CurrentDays is reset to CycleDays and DelayDays to 0, which
                                // restarts the follow-up cycle under the new owner.
                                SqlText.AppendFormat(" update Customer set BelongUserID={1},CustTrans={2},LastFollowDate='{3}',CurrentDays=CycleDays,DelayDays=0 where CustomerID={0} ", CustomerID, AdminID, NewTrans, NowTimeTrans);
                                SqlList.Add(SqlText.ToString());
                                //跟进记录
                                SqlText.Clear();
                                // INSERT…SELECT copies the customer's previous follow-up (CFTrans
                                // = NewTrans - 1) with a new CustFollID from at.AutoNewStrID(). If
                                // no such row exists, nothing is inserted.
                                SqlText.AppendFormat(@"INSERT INTO CustomerFollow
                                                 (CustFollID,CustomerID,CFTrans,CFFollowType,CFHouseModel,CFDecorateProgress
                                                 ,CFProperty,CFStage,CFType,CFOther,CFTranType,CreateUserID)
                                                 SELECT 
                                                     {0},CustomerID,{1},CFFollowType,CFHouseModel,CFDecorateProgress
                                                     ,CFProperty,CFStage,CFType,'接收客户,来自({5})','TRAN',{2}
                                                  FROM CustomerFollow WHERE CustomerID={3} and CFTrans={4} ", at.AutoNewStrID(), NewTrans, AdminID, CustomerID, NewTrans - 1, AdminName);
                                SqlList.Add(SqlText.ToString());
                                // A result of 0 throws, which jumps to the catch below. Customers
                                // committed earlier stay committed, and the request is not marked
                                // accepted.
                                if (db.ExecuteSqlTran(SqlList) == 0)
                                {
                                    throw new Exception("");
                                }
                                RowCountAcceptOK++;
                            }

                        }
                    }
                    SqlText.Clear();
                    // The request is marked accepted in a separate statement after the loop,
                    // whatever number of customers succeeded.
                    SqlText.AppendFormat(" update CustomerTrans set ChangeUserID={1} ,CheckState='Y',ChangeDate='{2}' where CustomerTransID={0} ", CustomerTransID, AdminID, NowTimeTrans);
                    db.ExcuteCommandSql(SqlText.ToString());
                    // After the message is set, the detail view is reloaded from the labels; with
                    // CheckState now 'Y', it hides PanelApply and shows ChangeDate.
                    if (RowCountAcceptOK >= RowCount)
                        LabMsg.Text = "共计[" + RowCount + "]个客户接收成功";
                    else
                        LabMsg.Text = "共计[" + RowCount + "]个客户,[" + RowCountAcceptOK + "]个客户接收成功";
                    //刷新数据
                    FindCustomerDetailForOpen(long.Parse(LabCustomerTransID.Text.ToString()), int.Parse(LabRowIndexID.Text.ToString()));
                }
                catch (Exception Exp)
                {
                    LabMsg.Text = "客户接收失败" + Exp.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = CheckMsg;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
        #endregion
        #region 查询按钮
        protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (e.CommandName.Equals("OpenUI"))
                {
                    // The command source's parent is the cell and the cell's parent is the
                    // GridViewRow, so the button must sit directly in a cell.
                    int RowIndex = ((GridViewRow)((Control)e.CommandSource).Parent.Parent).RowIndex;
                    long CustomerTransID = long.Parse(e.CommandArgument.ToString());
                    PanelData.Visible = false;
                    PanelOpen.Visible = true;
                    // The ID and row index are kept in labels so that BT_Apply_Click can reload
                    // the same request on a later postback.
                    LabCustomerTransID.Text = e.CommandArgument.ToString();
                    LabRowIndexID.Text = RowIndex.ToString();
                    FindCustomerDetailForOpen(CustomerTransID, RowIndex);
                    StyleOpen();
                    LabMsg.Text = "接收客户资料";
                }
                else if (e.CommandName.Equals("ViewUI"))
                {
                    string CustomerID = e.CommandArgument.ToString();
                    string MyUrl = "~/Public/ViewCustomer.aspx?ID=" + CustomerID;
                    // The customer ID from the command argument goes into the view URL, which is
                    // passed with the target and window features to at.RedirectForView.
                    at.RedirectForView(Response, MyUrl, "_blank", "'toolbar=0,scrollbars=1,status=0,menubar=0,resizable=1,top=0,left=0,height=800,width=1000");
                    LabMsg.Text = "请至打开的新窗口查看";
                }
            }
            catch
            {
                // Any failure here, including a parse or cast error, produces only this generic
                // message.
                LabMsg.Text = "操作失败";
            }
        }
        protected void FindCustomerDetailForOpen(long ID, int RowIndexID)
        {
            StringBuilder SqlText = new StringBuilder();
            // The csi.State filter is inside a SQL comment, so items already processed (State='N')
            // are still listed. Customers whose State is not 'Y', or that lack a source, type or
            // product row, are dropped by the filters and inner joins.
            SqlText.AppendFormat(@"select csi.ID,c.CustomerID,ct.CustomerTransName,ct.CreateDate,a.UserName,c.CustName,cf.FromName,cty.TypeName,
                                    cp.ProductName,ct.CheckState,csi.State,Convert(varchar(25),ct.ChangeDate,120) as ChangeDate
                                from ChangeSetItem csi
                                inner join CustomerTrans ct on ct.CustomerTransID=csi.ChangeSetID
                                inner join Customer c on c.CustomerID=csi.ItemID
                                inner join BS_Admin a on a.ID=ct.CreateUserID
                                inner join CustomerFrom cf on cf.CustFromID=c.CustFromID
                                inner join CustomerType cty on cty.CustomerTypeID=c.CustTypeID
                                inner join CustomerProduct cp on cp.CustomerProductID=c.CustProductID
                                where ct.CustomerTransID={0} and ct.ChangeUserID={1}
                                and ct.State='Y' --and csi.State='Y'
                                and c.State='Y' ", ID, ar.GetIDByUserID("admin"));
            DataTable DT1 = db.SqlDataTable(SqlText.ToString());
            GridView2.DataSource = DT1;
            GridView2.DataBind();
            // Every row carries the same request's CheckState, so row 0 decides the panel: 'Y'
            // shows the accept date, 'C' shows cancelled, and any other value shows PanelApply.
            if (DT1.Rows.Count == 0)
            {
                PanelApply.Visible = false;
                LabChangeDate.Text = "<无客户接收资料>";
            }
            else if (DT1.Rows[0]["CheckState"].ToString() == "Y")
            {
                PanelApply.Visible = false;
                LabChangeDate.Text = DT1.Rows[0]["ChangeDate"].ToString();
            }
            else if (DT1.Rows[0]["CheckState"].ToString() == "C")
            {
                PanelApply.Visible = false;
                LabChangeDate.Text = "<转交申请已取消>";
            }
            else
            {
                PanelApply.Visible = true;
                LabChangeDate.Text = "<未处理>";
            }
            // The header is read from GridView1 at RowIndexID, so GridView1 must still hold the
            // same page of rows that was shown when OpenUI ran.
            LabUserName.Text = GridView1.Rows[RowIndexID].Cells[0].Text.ToString();
            LabCreateDate.Text = GridView1.Rows[RowIndexID].Cells[1].Text.ToString();
            LabCustomerTransName.Text = ((TextBox)GridView1.Rows[RowIndexID].FindControl("TxtCustomerTransName")).Text.ToString().Trim();
        }
        #endregion
    }
}
