/*
 * Maintains the follow-up mark list in the CustomerFollowMark table. Rows are shown in a paged
 * grid, edited inline (name and Y/N state) and deleted there, and new marks are added from a
 * separate panel. Page_Load calls ar.AdminRight on every request but binds data only on first
 * load. After that, each grid event that changes EditIndex or PageIndex calls ShowData again,
 * because rows are re-fetched from the database rather than kept between requests. Edit and add
 * validate in the same order: name required after cf.InitString, at most 20 characters, unique by
 * name, then state Y or N.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Elrorex.App_Code;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace Elrorex
{
    public partial class CustomerFollowMark : System.Web.UI.Page
    {
        /// <summary>
        /// Helper objects are created with each page instance, so nothing in them carries over
        /// between requests.
        /// </summary>
        ClassDatabase db = new ClassDatabase();
        CheckFunction cf = new CheckFunction();
        AccessRight ar = new AccessRight();
        AutoTransfer at = new AutoTransfer();
        protected string PageIcon = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            ar.AdminRight();
            PageIcon = ar.GetIconPath("admin");
            // Binding only on first load matters: rebinding on a postback would rebuild the rows
            // before RowUpdating reads the edited TextBox and DropDownList.
            if (!this.Page.IsPostBack)
            {
                ShowData();
                PanelData.Visible = true;
                PanelAdd.Visible = false;
            }
        }

        protected void ShowData()
        {
            try
            {
                StringBuilder strb = new StringBuilder();
                strb.Append(" select CustFollMarkID,FollMarkName,State from CustomerFollowMark ");

                // Reads the whole table with no filter; the GridView pages over the full result in
                // memory.
                DataTable dt = db.SqlDataTable(strb.ToString());
                if (dt.Rows.Count > 0)
                {
                    // PageSize is taken from ar.GridViewPageSize and is set only when there is at
                    // least one row.
                    GridView1.PageSize = ar.GridViewPageSize();
                    GridView1.DataSource = dt;
                    GridView1.DataBind();
                    LabMsg.Text = "当前共有资料数：" + dt.Rows.Count;
                }
                else
                {
                    // The grid is still bound when there are no rows, so it renders empty instead
                    // of keeping stale rows.
                    GridView1.DataBind();
                    LabMsg.Text = "当前无资料，请添加";
                }
            }
            catch (Exception ex)
            {
                LabMsg.Text = ex.Message;
                // Runs the client-side ChangeMsgClass('Danger') after the page loads to restyle
                // LabMsg as an error.
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            //取得grid的数据行
            GridViewRow dr = GridView1.Rows[e.RowIndex];
            // The row's DataKey is the record id used in both SQL statements below.
            string FollMarkID = GridView1.DataKeys[e.RowIndex].Value.ToString();
            //取得跟进备注和状态
            string FollMarkName = ((TextBox)dr.Cells[0].Controls[0]).Text.ToString().Trim();
            // State comes from the DDLState template control inside the edited row, not from the
            // add panel's DDLState.
            string State = ((DropDownList)dr.FindControl("DDLState")).SelectedValue.ToString();
            bool bSuccess = true;
            string MsgString = "";
            //输入是否有效
            FollMarkName = cf.InitString(FollMarkName);
            // The checks are an if/else chain, so only the first failing name rule sets MsgString.
            if (FollMarkName == "")
            {
                bSuccess = false;
                MsgString = "请输入跟进备注";
            }
            else if (FollMarkName.Length > 20)
            {
                bSuccess = false;
                MsgString = "跟进备注不得大于20字";
            }
            else if (db.IsExistInTable("select top 1 CustFollMarkID from CustomerFollowMark where CustFollMarkID<>'" + FollMarkID + "' and FollMarkName='" + FollMarkName + "' "))
            {
                // The duplicate query excludes this record's own id, so saving a row with its name
                // unchanged passes.
                bSuccess = false;
                MsgString = "跟进备注[" + FollMarkName + "]重复，编辑失败";
            }
            //检查状态
            if (bSuccess && (State != "Y") && (State != "N"))
            {
                // The state check runs only after every name check has passed, so a name error is
                // reported first.
                bSuccess = false;
                MsgString = "状态值设定错误";
            }
            //通过更新
            if (bSuccess)
            {
                try
                {
                    string OpDate = String.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now);
                    string strsql = " update CustomerFollowMark set FollMarkName='" + FollMarkName + "',State='" + State + "' where CustFollMarkID='" + FollMarkID + "' ";
                    db.ExcuteCommandSql(strsql);
                    // EditIndex is reset before ShowData so the rebound row renders read-only
                    // again.
                    GridView1.EditIndex = -1;
                    ShowData();
                    // This is set after ShowData and replaces the row-count message that ShowData
                    // just wrote.
                    LabMsg.Text = "编辑跟进备注成功[" + FollMarkName + "]";
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "编辑跟进备注失败[" + FollMarkName + "]" + ex.Message.ToString();
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = MsgString;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
        {
            // Setting the index and rebinding is what makes the chosen row render its edit
            // controls.
            GridView1.EditIndex = e.NewEditIndex;
            ShowData();
        }

        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // RowState is compared for equality, so a row in edit mode (for example
                // Alternate|Edit) fails both tests and gets no confirm; only display rows do.
                if (e.Row.RowState == DataControlRowState.Normal || e.Row.RowState == DataControlRowState.Alternate)
                {
                    ((LinkButton)e.Row.Cells[3].Controls[0]).Attributes.Add("onclick", "javascript:return confirm('你确认要删除跟进备注\"" + e.Row.Cells[0].Text + "\"吗?')");
                }
            }
        }

        protected void GridView1_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            bool bSuccess = true;
            string MsgString = "";
            // This key is spliced into both the usage check and the delete.
            string FollMarkID = GridView1.DataKeys[e.RowIndex].Value.ToString();
            try
            {
                //先检查是否可以删除,判断客户资料是否在此备注下
                string strsql = @" select cf.CustFollID from CustomerFollow cf
                                inner join Customer c on c.CustomerID=cf.CustomerID
                                where cf.CFFollowMark=" + FollMarkID + " and c.State='Y' ";
                // The delete is blocked only when a CustomerFollow row uses this mark and belongs
                // to a customer whose State is 'Y'; references from other customers do not block
                // it.
                if (db.IsExistInTable(strsql))
                {
                    bSuccess = false;
                    // Cells[0].Text is the name as shown in the display row.
                    MsgString = "刪除一个跟进备注失败[" + GridView1.Rows[e.RowIndex].Cells[0].Text.ToString() + "],其下有客户资料";
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }

                if (bSuccess)
                {
                    strsql = " delete from CustomerFollowMark where CustFollMarkID='" + FollMarkID + "' ";
                    db.ExcuteCommandSql(strsql);
                    // The name is read after the delete but before ShowData rebinds the grid, so
                    // it still comes from the pre-delete row at this index.
                    string FollMarkName = GridView1.Rows[e.RowIndex].Cells[0].Text.ToString();
                    GridView1.EditIndex = -1;
                    ShowData();
                    MsgString = "刪除一个跟进备注成功[" + FollMarkName + "]";
                }
            }
            catch
            {
                bSuccess = false;
                MsgString = "刪除一个跟进备注失败[" + GridView1.Rows[e.RowIndex].Cells[0].Text.ToString() + "]";
            }
            // A successful delete uses the Info style; every other outcome uses Danger.
            if (bSuccess)
            {
                LabMsg.Text = MsgString;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Info')", true);
            }
            else
            {
                LabMsg.Text = MsgString;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // Leaves edit mode without saving and rebinds to restore the display row.
            GridView1.EditIndex = -1;
            ShowData();
        }

        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The new page index must be followed by a rebind because the grid's data is not kept
            // between requests.
            GridView1.PageIndex = e.NewPageIndex;
            ShowData();
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            // Shows the add panel and hides the grid; nothing is bound here.
            PanelAdd.Visible = true;
            PanelData.Visible = false;
        }

        protected void Button2_Click(object sender, EventArgs e)
        {
            PanelAdd.Visible = false;
            PanelData.Visible = true;
            // Returning to the list rebinds, so any marks added in the panel appear.
            ShowData();
        }

        protected void BT_Add_Click(object sender, EventArgs e)
        {
            bool bSuccess = true;
            string MsgString = "";

            // These inputs live in the add panel, separate from the grid's template controls.
            string FollMarkName = TxtGradeName.Text.ToString();
            string State = DDLState.Text.ToString();

            FollMarkName = cf.InitString(FollMarkName);
            if (FollMarkName == "")
            {
                bSuccess = false;
                MsgString = "请输入跟进备注";
            }
            else if (FollMarkName.Length > 20)
            {
                bSuccess = false;
                MsgString = "跟进备注不得大于20字";
            }
            else if (db.IsExistInTable("select top 1 CustFollMarkID from CustomerFollowMark where FollMarkName='" + FollMarkName + "' "))
            {
                // Unlike the edit check, this compares the name against every existing row.
                bSuccess = false;
                MsgString = "跟进备注[" + FollMarkName + "]已存在，不允许添加";
            }
            //检查状态
            if (bSuccess && (State != "Y") && (State != "N"))
            {
                bSuccess = false;
                MsgString = "状态值设定错误";
            }

            if (bSuccess)
            {
                try
                {
                    StringBuilder sbInsert = new StringBuilder();
                    sbInsert.AppendFormat(@" insert into CustomerFollowMark(CustFollMarkID,FollMarkName,State,CreateUserID) 
                                    values({0},'{1}','{2}','{3}') "
                        , at.AutoNewStrID(), FollMarkName, State, ar.GetIDByUserID("admin"));

                    db.ExcuteCommandSql(sbInsert.ToString());
                    LabMsg.Text = "添加跟进备注成功[" + FollMarkName + "]";
                    // The inputs are cleared after a successful insert; the hidden grid is
                    // refreshed only when Button2 returns to the list.
                    TxtGradeName.Text = "";
                    DDLState.Text = "";
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "添加跟进备注失败[" + FollMarkName + "]" + ex.Message.ToString();
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = MsgString;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
    }
}
