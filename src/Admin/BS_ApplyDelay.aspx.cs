/*
 * Lists delay-day requests created within a date range and lets an admin approve or reject one.
 * ShowData binds DelayDay rows to GridView1. OpenUI stores the request ID and row index in labels,
 * and FindCustomerDetailForOpen fills GridView2 with the request's customers along with header
 * labels and the remark box. BT_Apply_Click queues, for each eligible customer, an item close, a
 * Customer update that adds the delay, and a copied follow-up row; it then adds the approval and
 * runs everything in one ExecuteSqlTran call. BT_UnApply_Click queues only item closes and a
 * rejection. In both cases the request's state changes only when none of its items remains
 * State='Y'.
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
    public partial class BS_ApplyDelay : System.Web.UI.Page
    {
        /// <summary>
        /// A new page instance, and so a new set of these helpers, is created for every request.
        /// </summary>
        App_Code.ClassDatabase db = new App_Code.ClassDatabase();
        App_Code.CheckFunction cf = new App_Code.CheckFunction();
        App_Code.AccessRight ar = new App_Code.AccessRight();
        App_Code.AutoTransfer at = new App_Code.AutoTransfer();
        protected string PageIcon = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, before anything else.
            ar.AdminRight();
            PageIcon = ar.GetIconPath("admin");
            // Only on the first load is the range seeded to the last ten days through today and
            // the search run; on postbacks the typed dates are kept.
            if (!this.Page.IsPostBack)
            {
                PanelData.Visible = true;
                TxtDateStart.Text = string.Format("{0:yyyy-MM-dd}", DateTime.Now.AddDays(-10));
                TxtDateEnd.Text = string.Format("{0:yyyy-MM-dd}", DateTime.Now);
                BtSearch_Click(sender, e);
            }
        }
        //主查询
        protected void BtSearch_Click(object sender, EventArgs e)
        {
            // StyleList runs even when ShowData stopped on a bad date, so the list panel stays in
            // front.
            ShowData();
            StyleList();
        }
        //查询数据
        protected void ShowData()
        {
            string dateStart = TxtDateStart.Text.ToString();
            string dateEnd = TxtDateEnd.Text.ToString();
            // When a date fails cf.IsDate, GridView1 keeps its previous rows and only the message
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
                // .997 is the last value SQL Server datetime can hold within the day; .999 would
                // round up to the next midnight.
                dateEnd = dateEnd + " 23:59:59.997";
                StringBuilder SqlText = new StringBuilder();
                // Unlike the transfer page, requests in every CheckState are listed, with no
                // filter on the approver; the CASE turns the state code into the text shown.
                SqlText.AppendFormat(@"select dd.DelayDayID,dd.DelayDayName,Convert(Varchar,dd.CreateDate,120) as CreateDate,a.UserName,
                                            case dd.CheckState when 'Y' then '已签核' when 'C' then '已取消' when 'R' then '已拒绝' else '未处理' end as CheckState,
                                            CONVERT(varchar, dd.ChangeDate,120) as ChangeDate,dd.DelayDays,dd.ChangeRemark
                                        from DelayDay dd
                                        inner join BS_Admin a on a.ID=dd.CreateUserID
                                        where dd.CreateDate between '{0}' and '{1}' and dd.State='Y' 
                                            order by dd.DelayDayID desc ", dateStart, dateEnd);
                DataTable DT = db.SqlDataTable(SqlText.ToString());
                // PageSize is set only when there are rows; binding with no DataSource in the else
                // branch empties the grid.
                if (DT.Rows.Count > 0)
                {
                    GridView1.PageSize = ar.GridViewPageSize();
                    GridView1.DataSource = DT;
                    GridView1.DataBind();
                    LabMsg.Text = "当前查询共有延期申请记录：" + DT.Rows.Count;
                }
                else
                {
                    GridView1.DataBind();
                    LabMsg.Text = "当前查询无延期申请记录";
                }
            }
            catch (Exception Exp)
            {
                LabMsg.Text = Exp.Message;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // Setting -1 leaves edit mode; the grid has to be queried again because its DataSource
            // is not kept between requests.
            GridView1.EditIndex = -1;
            ShowData();
        }
        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The new index is set before ShowData so the rebind shows the chosen page.
            GridView1.PageIndex = e.NewPageIndex;
            ShowData();
        }
        protected void BtMenuAdd_Click(object sender, EventArgs e)
        {
            // Only the list panel is hidden; PanelOpen keeps whatever visibility it had.
            PanelData.Visible = false;
        }
        protected void BtMenuList_Click(object sender, EventArgs e)
        {
            ShowData();
            StyleList();
        }
        protected void StyleList()
        {
            // StyleList and StyleOpen each leave exactly one of PanelData and PanelOpen visible.
            PanelData.Visible = true;
            PanelOpen.Visible = false;
        }
        protected void StyleOpen()
        {
            PanelData.Visible = false;
            PanelOpen.Visible = true;
        }
        protected void BT_Apply_Click(object sender, EventArgs e)
        {
            bool Check = true;
            string CheckMsg = "";
            // The label named for transfers holds the DelayDayID that OpenUI stored.
            long DelayDayID = long.Parse(LabCustomerTransID.Text.ToString());
            // The days come from the label that FindCustomerDetailForOpen filled from the
            // request's first detail row.
            string DelayDays = LabDelayDays.Text.ToString();
            string ChangeRemark = TxtChangeRemark.Text.ToString();
            ChangeRemark = cf.InitString(ChangeRemark);
            // Approval does not require a remark; an empty one, after cf.InitString, becomes 同意.
            if (ChangeRemark == "")
            {
                ChangeRemark = "同意";
            }
            if (DelayDayID == 0)
            {
                Check = false;
                CheckMsg = "参数错误,请返回重试";
            }
            if (Check)
            {
                // Days that fail cf.IsNumeric stop the approval before any query runs.
                if (!cf.IsNumeric(DelayDays))
                {
                    Check = false;
                    CheckMsg = "延期天数错误,不允许操作";
                }
            }
            //判断是否已经接收,防止重复操作
            if (Check)
            {
                // Only a request that is already approved is stopped here. Other states pass, and
                // the per-customer check below still requires CheckState='N'.
                if (db.IsExistInTable("SELECT DelayDayID FROM DelayDay WHERE DelayDayID=" + DelayDayID + " AND State='Y' AND CheckState='Y'"))
                {
                    Check = false;
                    CheckMsg = "状态错误,不允许操作";
                }
            }
            if (Check)
            {
                try
                {
                    int RowCount = GridView2.Rows.Count;
                    int RowCountAcceptOK = 0;
                    string NowTimeTrans = string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now);
                    StringBuilder SqlText = new StringBuilder();
                    string AdminID = ar.GetIDByUserID("admin");
                    // One list collects every statement for all customers plus the final approval,
                    // so they commit or fail as a single transaction.
                    List<string> SqlList = new List<string>();
                    for (int iLoop = 0; iLoop < RowCount; iLoop++)
                    {
                        GridViewRow dgRow = GridView2.Rows[iLoop];
                        string ID = GridView2.DataKeys[iLoop].Value.ToString();
                        string CustomerID = dgRow.Cells[0].Text.ToString();
                        // The value is reset for every row, so a row whose read returns nothing
                        // gets 0, not the previous customer's number.
                        long NewTrans = 0;
                        //盘点确定没有问题才做操作
                        if (dgRow.Cells[5].Text.ToString().Equals("Y"))
                        {
                            //启用:再次判读客户交易记录ID和客户交易明细ID状态都为可操作的状态
                            string WhereSql_check = @"select dd.DelayDayID from DelayDay dd
                                            inner join ChangeSetItem csi on csi.ChangeSetID=dd.DelayDayID
                                            where dd.State='Y' and dd.CheckState='N' and csi.State='Y'  and csi.ItemID=" + CustomerID;
                            // The check runs again before queuing: the request must still be
                            // CheckState='N' and this customer's item must still be State='Y'.
                            if (db.IsExistInTable(WhereSql_check))
                            {
                                SqlText.Clear();
                                // The read gives the next CustTrans; for example, 4 yields
                                // NewTrans 5, and the follow-up row with CFTrans 4 is the one
                                // copied.
                                SqlText.AppendFormat("select CustTrans+1 from Customer where CustomerID={0}", CustomerID);
                                SqlDataReader DReader = db.ExcuteReader(SqlText.ToString());
                                while (DReader.Read())
                                {
                                    NewTrans = long.Parse(DReader[0].ToString());
                                }
                                DReader.Close();
                                //单条转交
                                SqlText.Clear();
                                // Closing the item is what later lets the NOT EXISTS test on the
                                // request pass.
                                SqlText.AppendFormat(" update ChangeSetItem set State='N',EditDate='{1}' where ID={0} ", ID, NowTimeTrans);
                                SqlList.Add(SqlText.ToString());
                                //修改客户信息
                                SqlText.Clear();
                                // DelayDays is set to the granted days and CurrentDays grows by
                                // them; with CurrentDays 30 and 7 days, it becomes 37. If
                                // Convert.ToInt32 throws, the catch runs before anything is
                                // written, because the transaction has not started yet.
                                SqlText.AppendFormat(" update Customer set DelayDays={2},CurrentDays=CurrentDays+{2},EditDate='{1}',CustTrans={3} where CustomerID={0} ", CustomerID, NowTimeTrans, Convert.ToInt32(DelayDays), NewTrans);
                                SqlList.Add(SqlText.ToString());
                                //跟进记录
                                SqlText.Clear();
                                // The previous follow-up (CFTrans = NewTrans - 1) is copied as
                                // type DLAY with the granted days in its text; if no such row
                                // exists, nothing is inserted.
                                SqlText.AppendFormat(@"INSERT INTO CustomerFollow
                                                 (CustFollID,CustomerID,CFTrans,CFFollowType,CFHouseModel,CFDecorateProgress
                                                 ,CFProperty,CFStage,CFType,CFOther,CFTranType,CreateUserID)
                                                 SELECT 
                                                     {0},CustomerID,{1},CFFollowType,CFHouseModel,CFDecorateProgress
                                                     ,CFProperty,CFStage,CFType,'延期申请签核通过({2}天)','DLAY',{3}
                                                  FROM CustomerFollow WHERE CustomerID={4} and CFTrans={5} ", at.AutoNewStrID(), NewTrans, DelayDays, AdminID, CustomerID, NewTrans - 1);
                                SqlList.Add(SqlText.ToString());
                                // This counts queued customers, not committed ones; the real
                                // outcome is known only from Result.
                                RowCountAcceptOK++;
                            }

                        }
                    }
                    SqlText.Clear();
                    // The approval runs last in the same transaction, so it sees the item closes
                    // above. If any item of the request is still State='Y', for example a skipped
                    // row, it updates nothing and the request stays open.
                    SqlText.AppendFormat(@" update DelayDay set CheckState='Y',ChangeDate='{1}' ,ChangeUserID={2},ChangeRemark='{3}'
                                        where DelayDayID={0} 
                                            and NOT EXISTS (
                                                    select csi.ID from ChangeSetItem csi
                                                    WHERE csi.ChangeSetID =DelayDay.DelayDayID and csi.State='Y'
                                                    )", DelayDayID, NowTimeTrans, ar.GetIDByUserID("admin"), ChangeRemark);
                    SqlList.Add(SqlText.ToString());
                    // Any positive result counts as success; zero or less shows the failure
                    // message.
                    int Result = db.ExecuteSqlTran(SqlList);
                    if (Result > 0)
                    {
                        // On success, the counts are reported and the detail view is reloaded from
                        // the stored labels.
                        if (RowCountAcceptOK >= RowCount)
                            LabMsg.Text = "共计[" + RowCount + "]个客户延期成功";
                        else
                            LabMsg.Text = "共计[" + RowCount + "]个客户,[" + RowCountAcceptOK + "]个客户延期成功";
                        //刷新数据
                        FindCustomerDetailForOpen(long.Parse(LabCustomerTransID.Text.ToString()), int.Parse(LabRowIndexID.Text.ToString()));
                    }
                    else
                    {
                        LabMsg.Text = "客户延期失败";
                        Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                    }
                }
                catch (Exception Exp)
                {
                    // Any exception from building or running the statements ends here, with its
                    // message appended.
                    LabMsg.Text = "客户延期失败" + Exp.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = CheckMsg;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
        /// <summary>
        /// Rejection closes the listed items and marks the request 'R'; it does not touch Customer
        /// or CustomerFollow.
        /// </summary>
        protected void BT_UnApply_Click(object sender, EventArgs e)
        {
            bool Check = true;
            string CheckMsg = "";
            long DelayDayID = long.Parse(LabCustomerTransID.Text.ToString());
            string ChangeRemark = TxtChangeRemark.Text.ToString();
            ChangeRemark=cf.InitString(ChangeRemark);
            // A rejection must have a remark of 1 to 200 characters, measured after cf.InitString.
            if (ChangeRemark == "")
            {
                Check = false;
                CheckMsg = "拒绝必须输入签核备注";
            }
            else if (ChangeRemark.Length > 200)
            {
                Check = false;
                CheckMsg = "签核备注不得大于200字";
            }
            if (Check)
            {
                if (DelayDayID == 0)
                {
                    Check = false;
                    CheckMsg = "参数错误,请返回重试";
                }
                // As with approval, only a request already approved is blocked.
                if (Check)
                {
                    //判断是否已经接收,防止重复操作
                    if (db.IsExistInTable("SELECT DelayDayID FROM DelayDay WHERE DelayDayID=" + DelayDayID + " AND State='Y' AND CheckState='Y'"))
                    {
                        Check = false;
                        CheckMsg = "状态错误,不允许操作";
                    }
                }
            }
            if (Check)
            {
                try
                {
                    string AdminID = ar.GetIDByUserID("admin");
                    int RowCount = GridView2.Rows.Count;
                    int RowCountAcceptOK = 0;
                    string NowTimeTrans = string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now);
                    StringBuilder SqlText = new StringBuilder();
                    List<string> SqlList = new List<string>();
                    // Unlike approval, there is no per-customer check query here; each row with
                    // cell 5 "Y" simply has its item closed.
                    for (int iLoop = 0; iLoop < RowCount; iLoop++)
                    {
                        GridViewRow dgRow = GridView2.Rows[iLoop];
                        string ID = GridView2.DataKeys[iLoop].Value.ToString();
                        string CustomerID = dgRow.Cells[0].Text.ToString();
                        //盘点确定没有问题才做操作
                        if (dgRow.Cells[5].Text.ToString().Equals("Y"))
                        {
                            //单条转交
                            SqlText.Clear();
                            SqlText.AppendFormat(" update ChangeSetItem set State='N',EditDate='" + NowTimeTrans + "' where ID={0} ", ID);
                            SqlList.Add(SqlText.ToString());
                            RowCountAcceptOK++;
                        }
                    }
                    SqlText.Clear();
                    // ChangeUserID is left as it is. The same NOT EXISTS test means the rejection
                    // applies only once no item is still State='Y'.
                    SqlText.AppendFormat(@" update DelayDay set CheckState='R',ChangeDate='{1}' ,ChangeRemark='{2}'
                                        where DelayDayID={0} 
                                            and NOT EXISTS (
                                                    select csi.ID from ChangeSetItem csi
                                                    WHERE csi.ChangeSetID =DelayDay.DelayDayID and csi.State='Y'
                                                    )", DelayDayID, NowTimeTrans, ChangeRemark);
                    SqlList.Add(SqlText.ToString());
                    int Result = db.ExecuteSqlTran(SqlList);
                    // Any positive result counts as success; otherwise the failure message is
                    // shown.
                    if (Result > 0)
                    {
                        if (RowCountAcceptOK >= RowCount)
                            LabMsg.Text = "共计[" + RowCount + "]个客户拒绝延期成功";
                        else
                            LabMsg.Text = "共计[" + RowCount + "]个客户,[" + RowCountAcceptOK + "]个客户拒绝延期成功";
                        //刷新数据
                        FindCustomerDetailForOpen(long.Parse(LabCustomerTransID.Text.ToString()), int.Parse(LabRowIndexID.Text.ToString()));
                    }
                    else
                    {
                        LabMsg.Text = "客户拒绝延期失败";
                        Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                    }
                }
                catch (Exception Exp)
                {
                    LabMsg.Text = "客户拒绝延期失败" + Exp.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = CheckMsg;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
        #region 查询按钮
        protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (e.CommandName.Equals("OpenUI"))
                {
                    // The button's parent is the cell and the cell's parent is the GridViewRow, so
                    // the button must sit directly in a cell.
                    int RowIndex = ((GridViewRow)((Control)e.CommandSource).Parent.Parent).RowIndex;
                    long DelayDayID = long.Parse(e.CommandArgument.ToString());
                    PanelData.Visible = false;
                    PanelOpen.Visible = true;
                    // The ID and row index are stored in labels so that the approve and reject
                    // handlers can reload the same request after a postback.
                    LabCustomerTransID.Text = e.CommandArgument.ToString();
                    LabRowIndexID.Text = RowIndex.ToString();
                    FindCustomerDetailForOpen(DelayDayID, RowIndex);
                    StyleOpen();
                    LabMsg.Text = "明细资料";
                }
                else if (e.CommandName.Equals("ViewUI"))
                {
                    string CustomerID = e.CommandArgument.ToString();
                    string MyUrl = "~/Public/ViewCustomer.aspx?ID=" + CustomerID;
                    // The command argument is used as the customer ID in the URL, which is passed
                    // with the target and window features to at.RedirectForView.
                    at.RedirectForView(Response, MyUrl, "_blank", "'toolbar=0,scrollbars=1,status=0,menubar=0,resizable=1,top=0,left=0,height=800,width=1000");
                    LabMsg.Text = "请至打开的新窗口查看";
                }
            }
            catch
            {
                // Any exception, including one from FindCustomerDetailForOpen, produces only this
                // generic message.
                LabMsg.Text = "操作失败";
            }
        }
        protected void FindCustomerDetailForOpen(long ID, int RowIndexID)
        {
            StringBuilder SqlText = new StringBuilder();
            // The LEFT join keeps requests that have no approver yet, with ChangeUserName null.
            // The customer-state filter is inside a SQL comment, so closed customers are listed
            // and marked 已关闭 through CustState.
            SqlText.AppendFormat(@"select csi.ID,c.CustomerID,dd.DelayDayName,dd.CreateDate,a.UserName,ag.UserName as ChangeUserName,c.CustName,
                                    cf.FromName,cty.TypeName,cp.ProductName,dd.CheckState,csi.State,dd.DelayDays,
                                    Case c.State When 'Y' then '正常' Else '已关闭' End as CustState,dd.ChangeRemark
                                from ChangeSetItem csi
                                inner join DelayDay dd on dd.DelayDayID=csi.ChangeSetID
                                inner join Customer c on c.CustomerID=csi.ItemID
                                inner join BS_Admin a on a.ID=dd.CreateUserID
                                LEFT join BS_Admin ag on ag.ID=dd.ChangeUserID
                                inner join CustomerFrom cf on cf.CustFromID=c.CustFromID
                                inner join CustomerType cty on cty.CustomerTypeID=c.CustTypeID
                                inner join CustomerProduct cp on cp.CustomerProductID=c.CustProductID
                                where dd.DelayDayID={0} 
                                --and c.State='Y' 
                                ", ID);
            DataTable DT1 = db.SqlDataTable(SqlText.ToString());
            GridView2.DataSource = DT1;
            GridView2.DataBind();

            // The header is read from GridView1 at RowIndexID, so GridView1 must still hold the
            // page of rows that was shown when OpenUI ran.
            LabUserName.Text = GridView1.Rows[RowIndexID].Cells[0].Text.ToString();
            LabCreateDate.Text = GridView1.Rows[RowIndexID].Cells[1].Text.ToString();
            LabCustomerTransName.Text = ((TextBox)GridView1.Rows[RowIndexID].FindControl("TxtCustomerTransName")).Text.ToString().Trim();
            // An empty GridView cell renders as "&nbsp;" (6 characters), while a style-120 date
            // has 19, so any text shorter than 10 characters is shown as 未签核.
            LabChangeDate.Text = (GridView1.Rows[RowIndexID].Cells[3].Text.Length < 10) ? "<未签核>" : GridView1.Rows[RowIndexID].Cells[3].Text.ToString();
            // If the request has no listed items, Rows[0] throws; from OpenUI this becomes 操作失败,
            // and after approve or reject it reaches that handler's catch.
            LabChangeUser.Text = DT1.Rows[0]["ChangeUserName"].ToString();
            LabCheckState.Text = GridView1.Rows[RowIndexID].Cells[2].Text.ToString();
            LabDelayDays.Text = DT1.Rows[0]["DelayDays"].ToString();
            // The stored remark is put back into the box, so an approval without edits reuses it
            // instead of defaulting to 同意.
            TxtChangeRemark.Text = DT1.Rows[0]["ChangeRemark"].ToString();
            // Approved, cancelled and rejected requests hide the approve/reject panel; any other
            // state shows it.
            if (DT1.Rows[0]["CheckState"].ToString() == "Y" || DT1.Rows[0]["CheckState"].ToString() == "C" || DT1.Rows[0]["CheckState"].ToString() == "R")
            {
                PanelApply.Visible = false;
            }
            else
            {
                PanelApply.Visible = true;
            }

        }
        #endregion
    }
}
