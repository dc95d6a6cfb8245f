/*
 * Lists the current admin's delay-day requests created in a date range and lets the admin cancel
 * the delay for chosen customers of one request. Page_Load fills a default range and runs the
 * search, and ShowData binds the matching DelayDay rows to GridView1. An "OpenUI" row command
 * stores the request ID and row index in labels, then FindCustomerDetailForOpen loads that
 * request's customers into GridView2 and copies header fields from the chosen GridView1 row.
 * BT_UnApply_Click deactivates checked active items, marks the request cancelled once none stay
 * active, and reloads the details from those same labels.
 */
using Elrorex.App_Code;
using System;
using System.Data;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Elrorex
{
    public partial class HistoryDelayDay : System.Web.UI.Page
    {
        /// <summary>
        /// Page instances are created per request, so each request gets its own helper objects.
        /// </summary>
        ClassDatabase db = new ClassDatabase();
        CheckFunction cf = new CheckFunction();
        AccessRight ar = new AccessRight();
        AutoTransfer at = new AutoTransfer();

        protected string PageIcon = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, before any panel or grid work.
            ar.AdminRight();
            PageIcon = ar.GetIconPath("admin");
            if (!Page.IsPostBack)
            {
                PanelData.Visible = true;
                // Both dates use yyyy-MM-dd, the form ShowData later extends with a time part; the
                // default range is ten days back through today.
                TxtDateStart.Text = string.Format("{0:yyyy-MM-dd}",DateTime.Now.AddDays(-10));
                TxtDateEnd.Text = string.Format("{0:yyyy-MM-dd}",DateTime.Now);
                // Calls the click handler directly so the first view already shows data and the
                // list panel.
                BtSearch_Click(sender, e);
            }
        }

        protected void BtSearch_Click(object sender, EventArgs e)
        {
            ShowData();
            StyleList();
        }

        /// <summary>
        /// Invalid dates leave GridView1 as it was and show only the error. The query keeps rows
        /// with State 'Y' created by the ID from GetIDByUserID("admin"), newest first, and the
        /// count message covers all matching rows, not just the visible page.
        /// </summary>
        protected void ShowData()
        {
            string StartForShow = TxtDateStart.Text.ToString();
            string EndForShow = TxtDateEnd.Text.ToString();
            if (cf.IsDate(StartForShow)==false || cf.IsDate(EndForShow)==false)
            {
                LabMsg.Text = "日期格式错误";
                // Registers a startup call to ChangeMsgClass('Danger') so the message is shown in
                // its error style.
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                return;
            }

            try
            {
                // The times are appended so that BETWEEN covers the whole end day. For example,
                // 2024-01-10 runs through 23:59:59.997, the last moment SQL Server datetime holds
                // before the next midnight.
                StartForShow += " 00:00:00.000";
                EndForShow += " 23:59:59.997";

                StringBuilder sb = new StringBuilder();
                // The CASE turns CheckState codes Y, C and R into display text, and any other
                // value, null included, into the unprocessed text. Style 120 formats both dates as
                // yyyy-mm-dd hh:mi:ss.
                sb.AppendFormat(@"select dd.DelayDayID,dd.DelayDayName,Convert(Varchar,dd.CreateDate,120) as CreateDate,a.UserName,dd.DelayDays,
                                            case dd.CheckState when 'Y' then '已签核' when 'C' then '已取消' when 'R' then '已拒绝' else '未处理' end as CheckState,
                                            CONVERT(varchar, dd.ChangeDate,120) as ChangeDate,dd.ChangeRemark
                                        from DelayDay dd
                                        inner join BS_Admin a on a.ID=dd.CreateUserID
                                        where dd.CreateDate between '{0}' and '{1}' and dd.State='Y'
                                            and dd.CreateUserID={2} 
                                        order by dd.DelayDayID desc ", StartForShow.Replace("'", "''"), EndForShow.Replace("'", "''"), ar.GetIDByUserID("admin"));
                DataTable dt = db.SqlDataTable(sb.ToString());
                if (dt.Rows.Count > 0)
                {
                    // The page size is applied only when rows exist; the empty branch binds
                    // without it.
                    GridView1.PageSize = ar.GridViewPageSize();
                    GridView1.DataSource = dt;
                    GridView1.DataBind();

                    LabMsg.Text = "当前查询共有延期申请记录：" + dt.Rows.Count;
                }
                else
                {
                    // Binding with no data source set in this request clears rows left from an
                    // earlier search.
                    GridView1.DataBind();
                    LabMsg.Text = "当前查询无延期申请记录";
                }

            }
            catch (Exception ex)
            {
                LabMsg.Text = ex.Message;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // Setting EditIndex to -1 leaves edit mode before the grid is rebound.
            GridView1.EditIndex = -1;
            ShowData();
        }
        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // PageIndex must be set before ShowData rebinds, or the old page is shown again.
            GridView1.PageIndex = e.NewPageIndex;
            ShowData();
        }

        protected void BtMenuAdd_Click(object sender, EventArgs e)
        {
            // Only hides the list; PanelOpen keeps whatever visibility it had.
            PanelData.Visible = false;
        }

        protected void BtMenuList_Click(object sender, EventArgs e)
        {
            ShowData();
            StyleList();
        }

        protected void StyleList()
        {
            // StyleList and StyleOpen each show one of the two panels and hide the other.
            PanelData.Visible = true;
            PanelOpen.Visible = false;
        }

        protected void StyleOpen()
        {
            PanelData.Visible = false;
            PanelOpen.Visible = true;
        }

        protected void BT_UnApply_Click(object sender, EventArgs e)
        {
            // The request ID comes from the label filled by the "OpenUI" command. An ID of 0, or a
            // request already signed off (State 'Y', CheckState 'Y'), stops the operation with an
            // error message.
            bool IsGo = true;
            string Msgstr = "";

            long ID = long.Parse(LabCustomerTransID.Text.ToString());
            if (ID == 0)
            {
                IsGo = false;
                Msgstr = "参数错误,请返回重试";
            }
            if (IsGo && db.IsExistInTable("SELECT DelayDayID FROM DelayDay WHERE DelayDayID=" + ID + " AND State='Y' AND CheckState='Y'"))
            {
                IsGo = false;
                Msgstr = "状态错误,不允许操作";
            }

            if (IsGo)
            {
                try
                {
                    int RowCount = GridView2.Rows.Count;
                    int ChangeCount = 0;
                    // One timestamp is taken up front, so every item update and the request update
                    // get the same EditDate and ChangeDate.
                    string strDateNow = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);

                    StringBuilder sb = new StringBuilder();
                    for (int RowIndex = 0; RowIndex < RowCount; RowIndex++)
                    {
                        GridViewRow row = GridView2.Rows[RowIndex];
                        // The row's data key is used as the ChangeSetItem ID in the update below.
                        string ChangeSetItemID = GridView2.DataKeys[RowIndex].Value.ToString();

                        // A row is changed only if its checkbox is ticked and cell 5 reads "Y",
                        // the same test that hides the checkbox in GridView2_RowDataBound. Each
                        // match runs its own update.
                        if (((CheckBox)row.Cells[0].FindControl("CheckSelect")).Checked && row.Cells[5].Text.ToString().Equals("Y"))
                        {
                            sb.Clear();
                            sb.AppendFormat(" update ChangeSetItem set State='N',EditDate='" + strDateNow + "' where ID={0} ", ChangeSetItemID.Replace("'", "''"));
                            db.ExcuteCommandSql(sb.ToString());
                            ChangeCount++;
                        }
                    }

                    sb.Clear();
                    // The request turns to 'C' only when no active item is left. For example, with
                    // 3 active items and 2 cancelled, one stays active and the request is
                    // unchanged.
                    sb.AppendFormat(@" update DelayDay set CheckState='C',ChangeDate='{1}' 
                                        where DelayDayID={0} 
                                            and NOT EXISTS (
                                                    select csi.ID from ChangeSetItem csi
                                                    WHERE csi.ChangeSetID =DelayDay.DelayDayID and csi.State='Y'
                                                    )", ID, strDateNow);
                    db.ExcuteCommandSql(sb.ToString());

                    // RowCount counts every bound row, including inactive ones that cannot be
                    // selected. So the "all succeeded" message appears only when every listed row
                    // was active and checked, e.g. 5 rows with 5 changed.
                    if (ChangeCount >= RowCount)
                    {
                        LabMsg.Text = "共计[" + RowCount + "]个客户取消延期成功";
                    }
                    else
                    {
                        LabMsg.Text = "共计[" + RowCount + "]个客户,[" + ChangeCount + "]个客户取消延期成功";
                    }
                    // Reloads GridView2 so cancelled rows lose their checkboxes. GridView1 is not
                    // rebound here, so its rows restored from view state still supply the header
                    // fields for the stored row index.
                    FindCustomerDetailForOpen(long.Parse(LabCustomerTransID.Text.ToString()), int.Parse(LabRowIndexID.Text.ToString()));
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "客户取消延期失败" + ex.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = Msgstr;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (e.CommandName.Equals("OpenUI"))
                {
                    // The command button sits in a table cell whose parent is the GridViewRow, so
                    // two Parent steps reach the row.
                    int RowIndexID = ((GridViewRow)((Control)e.CommandSource).Parent.Parent).RowIndex;
                    long CustomerTransID = long.Parse(e.CommandArgument.ToString());
                    PanelData.Visible = false;
                    PanelOpen.Visible = true;
                    // These labels carry the request ID and row index across postbacks to
                    // BT_UnApply_Click.
                    LabCustomerTransID.Text = e.CommandArgument.ToString();

                    LabRowIndexID.Text = RowIndexID.ToString();
                    FindCustomerDetailForOpen(CustomerTransID, RowIndexID);
                    StyleOpen();
                    LabMsg.Text = "明细资料(可勾选对应客户取消延期申请)";
                }
                else if (e.CommandName.Equals("ViewUI"))
                {

                    string ID = e.CommandArgument.ToString();
                    string strUrl = "~/Public/ViewCustomer.aspx?ID=" + ID;
                    // Opens the customer view for the command argument in a new window through the
                    // AutoTransfer helper.
                    at.RedirectForView(Response, strUrl, "_blank", "'toolbar=0,scrollbars=1,status=0,menubar=0,resizable=1,top=0,left=0,height=800,width=1000");
                    LabMsg.Text = "请至打开的新窗口查看";
                }
            }
            catch (Exception)
            {
                // Any exception in either command shows only this generic failure text.
                LabMsg.Text = "操作失败";
            }
        }

        protected void FindCustomerDetailForOpen(long ID, int RowIndexID)
        {
            StringBuilder sb = new StringBuilder();
            // Rows are limited to the given request, to a creator whose UserID matches the session
            // admin, and to customers with State 'Y'. The LEFT join keeps requests with no
            // ChangeUserID, and ChangeUserName is then null.
            sb.AppendFormat(@"select csi.ID,c.CustomerID,dd.DelayDayName,dd.CreateDate,dd.DelayDays,a.UserName,ag.UserName as ChangeUserName,
                                    c.CustName,cf.FromName,cty.TypeName,cp.ProductName,dd.CheckState,csi.State,dd.ChangeRemark
                                from ChangeSetItem csi
                                inner join DelayDay dd on dd.DelayDayID=csi.ChangeSetID
                                inner join Customer c on c.CustomerID=csi.ItemID
                                inner join BS_Admin a on a.ID=dd.CreateUserID
                                LEFT join BS_Admin ag on ag.ID=dd.ChangeUserID
                                inner join CustomerFrom cf on cf.CustFromID=c.CustFromID
                                inner join CustomerType cty on cty.CustomerTypeID=c.CustTypeID
                                inner join CustomerProduct cp on cp.CustomerProductID=c.CustProductID
                                where dd.DelayDayID={0} and a.UserID='{1}'
                                and c.State='Y' ", ID, ("" + ar.SessionAdmin()).Replace("'", "''"));
            DataTable dt = db.SqlDataTable(sb.ToString());
            GridView2.DataSource = dt;
            GridView2.DataBind();

            // Header fields are read from GridView1 cells 0 to 3 and the TxtCustomerTransName
            // template box by position, so they depend on that grid's column order.
            LabUserName.Text = GridView1.Rows[RowIndexID].Cells[0].Text.ToString();
            LabCreateDate.Text = GridView1.Rows[RowIndexID].Cells[1].Text.ToString();
            LabCustomerTransName.Text = ((TextBox)GridView1.Rows[RowIndexID].FindControl("TxtCustomerTransName")).Text.ToString().Trim();
            // A ChangeDate cell shorter than 10 characters (e.g. a blank rendered as "&nbsp;") is
            // treated as not yet signed off.
            LabChangeDate.Text = GridView1.Rows[RowIndexID].Cells[3].Text.Length<10?"<未签核>":GridView1.Rows[RowIndexID].Cells[3].Text.ToString();
            // If the request has no active customer or belongs to another user, the query returns
            // nothing and the details read from an empty row show blank.
            DataRow dr = dt.Rows.Count > 0 ? dt.Rows[0] : dt.NewRow();
            LabChangeUser.Text = dr["ChangeUserName"].ToString();
            LabCheckState.Text = GridView1.Rows[RowIndexID].Cells[2].Text.ToString();
            LabDelayDays.Text = dr["DelayDays"].ToString();
            LabChangeRemark.Text = dr["ChangeRemark"].ToString();

            // Y, C and R are final states, so the cancel panel is hidden. Any other value,
            // including the blank from an empty row, shows it.
            if (dr["CheckState"].ToString() == "Y" || dr["CheckState"].ToString() == "C" || dr["CheckState"].ToString() == "R")
            {
                PanelApply.Visible = false;
            }
            else
            {
                PanelApply.Visible = true;
            };
        }

        protected void GridView2_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Cell 5 is read as the item's State column; rows not in 'Y' cannot be selected
                // for cancelling.
                if (e.Row.Cells[5].Text != "Y")
                {
                    CheckBox cb = (CheckBox)e.Row.Cells[0].FindControl("CheckSelect");
                    cb.Visible = false;
                }
            }
        }
        
    }
}
