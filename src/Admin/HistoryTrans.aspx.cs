/*
 * Lists customer-transfer records created within a date range and lets the user open one to see
 * its customer items and cancel selected items. On the first request, Page_Load fills a default
 * range and runs the search; ShowData builds the SQL for GridView1 and is rerun on paging and on
 * cancel-edit. The OpenUI row command stores the transfer ID and the GridView1 row index in
 * labels, and FindCustomerDetailForOpen then fills GridView2 and header labels from that GridView1
 * row, so GridView1 must still hold the same rows. BT_UnApply_Click reads those labels back, marks
 * checked active items inactive and sets the transfer cancelled once no item stays active.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;
using Elrorex.App_Code;

namespace Elrorex
{
    public partial class HistoryTrans : System.Web.UI.Page
    {
        /// <summary>
        /// Protected so the page markup can read it; it is set again on every request from
        /// ar.GetIconPath.
        /// </summary>
        protected string PageIcon = "";
        ClassDatabase db = new ClassDatabase();
        CheckFunction cf = new CheckFunction();
        AccessRight ar = new AccessRight();
        AutoTransfer at = new AutoTransfer();
        protected void Page_Load(object sender, EventArgs e)
        {
            // The access check runs on every request, postbacks included, before any control is
            // touched.
            ar.AdminRight();
            this.PageIcon = ar.GetIconPath("admin");
            if (!this.Page.IsPostBack)
            {
                PanelData.Visible = true;
                // The default range runs from ten days before today to today, both formatted as
                // yyyy-MM-dd.
                TxtDateStart.Text= string.Format("{0:yyyy-MM-dd}", DateTime.Now.AddDays(-10));
                TxtDateEnd.Text = string.Format("{0:yyyy-MM-dd}", DateTime.Now);
                // Calls the search handler directly so the first render already shows results and
                // the list panel.
                BtSearch_Click(sender, e);
            }
        }

        protected void BtSearch_Click(object sender, EventArgs e)
        {
            ShowData();
            StyleList();
        }
        /// <summary>
        /// Reads the filters from the controls, validates the dates, builds and runs the list
        /// query, and binds GridView1 with a count message.
        /// </summary>
        protected void ShowData()
        {
            string DateStart=TxtDateStart.Text.ToString();
            string DateEnd = TxtDateEnd.Text.ToString();
            string TransType = DDLTransType.SelectedValue.ToString();
            string searchUser = string.Empty;
            string typeName = string.Empty; 
            // On a bad date the message gets the danger style and the method returns before any
            // query runs.
            if (!cf.IsDate(DateStart) || !cf.IsDate(DateEnd))
            {
                this.LabMsg.Text = "日期格式错误";
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                return;
            }
            // Any value other than CreateUser, ChangeUser included, filters on ChangeUserID;
            // typeName only changes the wording of the count message.
            if(TransType== "CreateUser")
            {
                searchUser = " ct.CreateUserID ";
                typeName = "转交";
            }
            else
            {
                searchUser = " ct.ChangeUserID ";
                typeName = "接收";
            }
            try
            {
                // Widens both dates to whole days; .997 is the last SQL Server datetime value
                // before midnight, because datetime rounds to 1/300 s and .999 would roll into the
                // next day.
                DateStart += " 00:00:00.000";
                DateEnd += " 23:59:59.997";
                UserInfo userInfo = ar.GetUserInfo();
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // Filters on CreateDate and active State='Y' only, and turns CheckState Y and C
                // into text labels, with every other value given a third label.
                sb.AppendFormat(@"select ct.CustomerTransID,ct.CustomerTransName,Convert(Varchar,ct.CreateDate,120) as CreateDate,a.UserName,
                                        case ct.CheckState when 'Y' then '已接收' when 'C' then '已取消' else '未处理' end as CheckState,
                                        CONVERT(varchar, ct.ChangeDate,120) as ChangeDate
                                        from CustomerTrans ct
                                        inner join BS_Admin a on a.ID=ct.CreateUserID 
                                         where ct.CreateDate between '{0}' and '{1}' and ct.State='Y' ", DateStart, DateEnd);
                // Only saler users get the extra condition, which compares the chosen user column
                // with ar.GetIDByUserID("admin").
                if (userInfo.AdminType == "saler")
                {
                    sb.AppendFormat(" and {1}={0}  ", ar.GetIDByUserID("admin"), searchUser);
                }
                sb.Append(" order by ct.CustomerTransID desc ");
                DataTable dt = db.SqlDataTable(sb.ToString());
                if (dt.Rows.Count > 0)
                {
                    // The page size is fetched from ar on every bind, so a change there applies on
                    // the next search or page change.
                    this.GridView1.PageSize = this.ar.GridViewPageSize();
                    this.GridView1.DataSource = dt;
                    this.GridView1.DataBind();
                    this.LabMsg.Text = "当前查询共有"+ typeName + "记录：" + dt.Rows.Count;
                }
                else
                {
                    // With no data source set on this request, the bind clears the rows previously
                    // shown.
                    this.GridView1.DataBind();
                    this.LabMsg.Text = "当前查询无"+ typeName + "记录";
                }
            }
            catch (Exception ex)
            {
                // Any exception from the query is shown as its raw message in LabMsg.
                this.LabMsg.Text = ex.Message;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // Leaving edit mode needs a rebind, because the data source is not kept across
            // postbacks.
            this.GridView1.EditIndex = -1;
            ShowData();
        }
        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // PageIndex is set before ShowData so the rebind renders the requested page.
            GridView1.PageIndex = e.NewPageIndex;
            ShowData();
        }
        protected void BtMenuAdd_Click(object sender, EventArgs e)
        {
            // Only hides the list panel; no data is loaded here.
            PanelData.Visible = false;
        }
        protected void BtMenuList_Click(object sender, EventArgs e)
        {
            ShowData();
            StyleList();
        }
        /// <summary>
        /// StyleList and StyleOpen toggle the two panels so that exactly one of them is visible.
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

        protected void BT_UnApply_Click(object sender, EventArgs e)
        {
            bool CheckBool = true;
            string errorInfo = "";
            // The ID comes from the label set by OpenUI; a non-numeric value throws here, outside
            // the try block below.
            long transID = long.Parse(this.LabCustomerTransID.Text.ToString());
            if (transID == 0)
            {
                CheckBool = false; errorInfo = "参数错误,请返回重试";
            }
            // A transfer already received (CheckState Y) is refused; unhandled or already
            // cancelled ones may still go through.
            if (CheckBool && db.IsExistInTable("SELECT CustomerTransID FROM CustomerTrans WHERE CustomerTransID=" + transID + " AND State='Y' AND CheckState='Y'"))
            {
                CheckBool = false; errorInfo ="状态错误,不允许操作";
            }
            if (CheckBool)
            {
                try
                {
                    // The total counts every GridView2 row, including rows whose checkbox was
                    // hidden in GridView2_RowDataBound.
                    int TotalCount = this.GridView2.Rows.Count;
                    int OperCount = 0;
                    string dateNow = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < TotalCount; i++)
                    {
                        GridViewRow row = this.GridView2.Rows[i];
                        string key = this.GridView2.DataKeys[i].Value.ToString();
                        // Cell 5 holds the item's State; only checked rows still at Y are updated,
                        // each with its own UPDATE statement.
                        if (((CheckBox)row.Cells[0].FindControl("CheckSelect")).Checked && row.Cells[5].Text.ToString().Equals("Y"))
                        {
                            sb.Clear();
                            sb.AppendFormat(@" update ChangeSetItem set State='N',EditDate='"+ dateNow + "' where ID={0} ", key); 
                            db.ExcuteCommandSql(sb.ToString());
                            OperCount++;
                        }
                    }
                    sb.Clear();
                    // Sets the transfer to C only if none of its ChangeSetItem rows is still at
                    // State Y, so a partial cancel leaves CheckState as it was; the items and the
                    // transfer share one timestamp.
                    sb.AppendFormat(@" update CustomerTrans set CheckState='C',ChangeDate='{1}' 
                                        where CustomerTransID={0} 
                                            and NOT EXISTS (
                                                    select csi.ID from ChangeSetItem csi
                                                    WHERE csi.ChangeSetID =CustomerTrans.CustomerTransID and csi.State='Y'
                                                    )", transID,dateNow);
                    db.ExcuteCommandSql(sb.ToString());
                    // For example, 3 rows all checked and active give the full-success message,
                    // while 3 rows with 2 updated give the partial message showing 3 and 2.
                    if (OperCount >= TotalCount)
                    {
                        this.LabMsg.Text = "共计[" + TotalCount + "]个客户取消成功";//取消成功
                    }
                    else
                    {
                        this.LabMsg.Text ="共计[" + TotalCount + "]个客户,["+OperCount+"]个客户取消成功";//部分
                    }
                    //跳转到当前交接客户的panel 参数为当前交接事务ID
                    FindCustomerDetailForOpen(long.Parse(this.LabCustomerTransID.Text.ToString()), int.Parse(this.LabRowIndexID.Text.ToString())); //显示交接客户信息
                }
                catch (Exception ex)
                {
                    this.LabMsg.Text = "客户取消失败" +ex.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                this.LabMsg.Text = errorInfo;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (e.CommandName.Equals("OpenUI"))
                {
                    // The button sits in a template cell, so its parent is the cell and the cell's
                    // parent is the GridViewRow; the index counts within the current page.
                    int RowIndexID = ((GridViewRow)((Control)e.CommandSource).Parent.Parent).RowIndex;
                    // A CommandArgument that is not a number throws and ends in the generic
                    // failure message of the catch below.
                    long ID = long.Parse(e.CommandArgument.ToString());
                    PanelData.Visible = false;
                    PanelOpen.Visible = true;
                    LabCustomerTransID.Text = e.CommandArgument.ToString();
                    // Both values are kept in labels so the cancel postback can reload the same
                    // detail.
                    LabRowIndexID.Text = RowIndexID.ToString();//交接行id
                    FindCustomerDetailForOpen(ID, RowIndexID);
                    StyleOpen();
                    this.LabMsg.Text = "明细资料";
                }
                else if (e.CommandName.Equals("ViewUI"))
                {
                    string cstid = e.CommandArgument.ToString();
                    // The customer ID goes into the query string of the view page, which opens in
                    // a new window with the given window features.
                    string urlCstView = "~/Public/ViewCustomer.aspx?ID=" + cstid;
                    at.RedirectForView(Response, urlCstView, "_blank", @"'toolbar=0,scrollbars=1,status=0,menubar=0,resizable=1,top=0,left=0,height=800,width=1000");
                    this.LabMsg.Text = "请至打开的新窗口查看";
                }
            }
            catch (Exception)
            {
                this.LabMsg.Text = "操作失败";
            }
        }
        /// <summary>
        /// Loads the items of one transfer into GridView2 and fills the header labels from row
        /// RowIndexID of GridView1.
        /// </summary>
        protected void FindCustomerDetailForOpen(long ID, int RowIndexID)
        {
            string TransType = DDLTransType.SelectedValue.ToString();
            string searchUser = string.Empty;
            UserInfo userInfo = ar.GetUserInfo();
            if (TransType == "CreateUser")
            {
                searchUser = " ct.CreateUserID ";
            }
            else
            {
                searchUser = " ct.ChangeUserID ";
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The inner joins drop customers that lack a source, type or product row, while the
            // left joins keep transfers that have no matching admin rows.
            sb.AppendFormat(@"select csi.ID,c.CustomerID,ct.CustomerTransName,ct.CreateDate,a.UserName,ag.UserName as ChangeUserName,c.CustName,cf.FromName,cty.TypeName,cp.ProductName,ct.CheckState,csi.State
                                from ChangeSetItem csi
                                inner join CustomerTrans ct on ct.CustomerTransID=csi.ChangeSetID
                                inner join Customer c on c.CustomerID=csi.ItemID
                                left join BS_Admin a on a.ID=ct.CreateUserID
                                left join BS_Admin ag on ag.ID=ct.ChangeUserID
                                inner join CustomerFrom cf on cf.CustFromID=c.CustFromID
                                inner join CustomerType cty on cty.CustomerTypeID=c.CustTypeID
                                inner join CustomerProduct cp on cp.CustomerProductID=c.CustProductID
                                where ct.CustomerTransID={0} --and c.State='Y' ", ID);
            if(userInfo.AdminType== "saler")
            {
                sb.AppendFormat(" and {1}={0}  ", ar.GetIDByUserID("admin"), searchUser);
            }
            // An empty result throws at dt.Rows[0] further down, and the exception reaches the
            // caller's catch.
            DataTable dt = db.SqlDataTable(sb.ToString());
            this.GridView2.DataSource = dt;
            this.GridView2.DataBind();
            // The header fields are read from GridView1 cells by position (0, 1, 3 and 2) plus a
            // template TextBox, so they depend on the grid's column order.
            this.LabUserName.Text = this.GridView1.Rows[RowIndexID].Cells[0].Text.ToString();
            this.LabCreateDate.Text = this.GridView1.Rows[RowIndexID].Cells[1].Text.ToString();
            this.LabCustomerTransName.Text = ((TextBox)this.GridView1.Rows[RowIndexID].FindControl("TxtCustomerTransName")).Text.ToString().Trim();
            // Cell text shorter than 10 characters, such as an empty cell or "&nbsp;" (6
            // characters), is shown as not yet received.
            this.LabChangeDate.Text = this.GridView1.Rows[RowIndexID].Cells[3].Text.Length < 10 ? "<未接收>" : this.GridView1.Rows[RowIndexID].Cells[3].Text.ToString();
            this.LabChangeUser.Text = dt.Rows[0]["ChangeUserName"].ToString();
            this.LabCheckState.Text = this.GridView1.Rows[RowIndexID].Cells[2].Text.ToString();
            // The cancel panel is shown only when the first row's state is neither Y nor C and the
            // list is filtered by creator.
            if (dt.Rows[0]["CheckState"].ToString() == "Y" || dt.Rows[0]["CheckState"].ToString() == "C" || TransType== "ChangeUser")
            {
                this.PanelApply.Visible = false;
            }
            else
            {
                this.PanelApply.Visible = true;
            }
        }

        /// <summary>
        /// Hides the selection checkbox on items whose State cell is not Y, so BT_UnApply_Click
        /// never sees those rows as checked.
        /// </summary>
        protected void GridView2_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            //删除的数据不允许被操作
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                if (e.Row.Cells[5].Text != "Y")
                {
                    ((CheckBox)e.Row.Cells[0].FindControl("CheckSelect")).Visible = false;
                }
            }
        }
    }
}
