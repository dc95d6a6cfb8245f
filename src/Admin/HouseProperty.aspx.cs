/*
 * Runs an admin page that lists, edits, adds and deletes HouseProperty rows (ID, name and Y/N
 * state) through a paged GridView and an add panel, building each SQL statement as text for the db
 * helper. Before deleting, it looks for follow-up records of active customers that use the value,
 * and any match blocks the delete. Edit, delete, cancel and paging call ShowData to rebind, while
 * adding leaves the refresh to Button2_Click. Results go to LabMsg, and failures also register a
 * startup script that calls ChangeMsgClass('Danger').
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;


namespace Elrorex
{
    public partial class HouseProperty : System.Web.UI.Page
    {
        /// <summary>
        /// A new set of helpers is created with each page instance: db runs SQL text, cf supplies
        /// InitString, ar supplies the page size, the icon path and user IDs, and at supplies new
        /// row IDs.
        /// </summary>
        private App_Code.ClassDatabase db = new App_Code.ClassDatabase();
        private App_Code.CheckFunction cf = new App_Code.CheckFunction();
        private App_Code.AccessRight ar = new App_Code.AccessRight();
        private App_Code.AutoTransfer at = new App_Code.AutoTransfer();

        /// <summary>
        /// Page_Load sets this on every request; it is protected so the page markup can read it.
        /// </summary>
        protected string PageIcon = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs first on every request, postbacks included.
            this.ar.AdminRight();
            this.PageIcon = this.ar.GetIconPath("admin");
            // Only the first request binds here; postbacks rely on each handler calling ShowData
            // after it changes something.
            if (!IsPostBack)
            {
                ShowData();
                this.PanelData.Visible = true;
                this.PanelAdd.Visible = false;
            }
        }


        /// <summary>
        /// Reads the whole table with no ordering, and the grid's PageIndex and EditIndex choose
        /// what shows.
        /// </summary>
        protected void ShowData()
        {
            try
            {
                StringBuilder strSql = new StringBuilder("");
                strSql.Append(" select HousePropertyID,HousePropertyName,State from HouseProperty ");
                DataTable dt = db.SqlDataTable(strSql.ToString());
                // PageSize is set only when rows exist; the empty branch binds with no DataSource,
                // so no data rows render.
                if (dt.Rows.Count > 0)
                {
                    this.GridView1.PageSize = ar.GridViewPageSize();
                    this.GridView1.DataSource = dt;
                    this.GridView1.DataBind();
                    this.LabMsg.Text = "当前共有资料数：" + dt.Rows.Count;
                }
                else
                {
                    this.GridView1.DataBind();
                    this.LabMsg.Text = "当前无资料，请添加";
                }
            }
            catch (Exception newerr)
            {
                // On a failed query the grid stays as it was and the raw exception message is
                // shown.
                this.LabMsg.Text = newerr.Message;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        /// <summary>
        /// Reads the name from the first control of cell 0 and the state from DDLState in the row,
        /// then runs an else-if chain in which only the first failing check sets the message.
        /// </summary>
        protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            GridViewRow gr = this.GridView1.Rows[e.RowIndex];
            string kID = GridView1.DataKeys[e.RowIndex].Value.ToString();
            string kname = ((TextBox)gr.Cells[0].Controls[0]).Text.ToString().Trim();
            string bState = ((DropDownList)gr.FindControl("DDLState")).SelectedValue.ToString();

            bool result = true;
            string msgStr = "";

            //服务器端校验
            kname = cf.InitString(kname);
            // The name has already been trimmed and passed through InitString, so input of only
            // spaces fails here.
            if (kname == "")
            {
                result = false;
                msgStr = "请输入房屋性质";
            }
            else if (kname.Length > 20)
            {
                result = false;
                msgStr = "房屋性质不得大于20字";
            }
            else if (db.IsExistInTable("select top 1 HousePropertyID from HouseProperty where HousePropertyID<>'" + kID + "' and HousePropertyName='" + SqlText(kname) + "' "))
            {
                // The duplicate test leaves out the row's own ID, so saving an unchanged name
                // passes.
                result = false;
                msgStr = "房屋性质[" + HttpUtility.HtmlEncode(kname) + "]重复，编辑失败";
            }
            // This check sits outside the chain, so a bad state is reported only after the name
            // checks pass.
            if (result && (bState != "Y" && bState != "N"))
            {
                result = false;
                msgStr = "状态值设定错误";
            }

            if (result)
            {
                try
                {
                    string kstime = String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
                    string strSql = " update HouseProperty set HousePropertyName='" + SqlText(kname) + "',State='" + bState + "' where HousePropertyID='" + kID + "' ";
                    this.db.ExcuteCommandSql(strSql);
                    // EditIndex is reset before rebinding so the row leaves edit mode, and the
                    // success text then replaces ShowData's count message.
                    this.GridView1.EditIndex = -1;
                    ShowData();
                    this.LabMsg.Text = "编辑房屋性质成功[" + HttpUtility.HtmlEncode(kname) + "]";
                }
                catch (Exception ex)
                {
                    this.LabMsg.Text = "编辑房屋性质失败[" + HttpUtility.HtmlEncode(kname) + "]" + HttpUtility.HtmlEncode(ex.Message.ToString());
                    Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                this.LabMsg.Text = msgStr;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
        {
            this.GridView1.EditIndex = e.NewEditIndex;
            ShowData();
        }

        /// <summary>
        /// Adds a confirm prompt to the delete link in cell 3 of rows in read mode; rows in edit
        /// mode carry the Edit flag and are skipped. The cell text is HTML-decoded and then
        /// JavaScript-encoded, so "A&amp;amp;B" shows as A&amp;B in the prompt.
        /// </summary>
        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                if (e.Row.RowState == DataControlRowState.Normal || e.Row.RowState == DataControlRowState.Alternate)
                {
                    ((LinkButton)e.Row.Cells[3].Controls[0]).Attributes.Add("onclick", "javascript:return confirm('你确认要删除房屋性质\"" + HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlDecode(e.Row.Cells[0].Text)) + "\"吗?')");
                }
            }
        }

        /// <summary>
        /// Blocks the delete when any CustomerFollow row has CFProperty equal to this ID and
        /// belongs to a Customer with State 'Y'. References from customers in any other state do
        /// not block it.
        /// </summary>
        protected void GridView1_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            bool bresult = true;
            string mstr = "";
            string kID = GridView1.DataKeys[e.RowIndex].Value.ToString();

            try
            {
                string strWhere = " select cf.CustFollID from CustomerFollow cf\r\n                                inner join Customer c on c.CustomerID=cf.CustomerID\r\n                                where cf.CFProperty=" + kID + " and c.State='Y' ";
                if (db.IsExistInTable(strWhere))
                {
                    // The row stays in place and the message names it; the branch below is
                    // skipped.
                    bresult = false;
                    mstr = "刪除一个房屋性质失败[" + this.GridView1.Rows[e.RowIndex].Cells[0].Text.ToString() + "],其下有客户资料";
                    Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }

                if (bresult)
                {
                    strWhere = " delete from HouseProperty where HousePropertyID='" + kID + "' ";
                    this.db.ExcuteCommandSql(strWhere);
                    // The name is read after the DELETE but before ShowData, because rebinding
                    // replaces the grid rows.
                    string kname = this.GridView1.Rows[e.RowIndex].Cells[0].Text.ToString();
                    this.GridView1.EditIndex = -1;
                    ShowData();
                    mstr = "刪除一个房屋性质成功[" + kname + "]";
                }
            }
            catch
            {
                // Any exception from the lookup, the delete or the rebind ends here, and the
                // message leaves out the exception text.
                bresult = false;
                mstr = "刪除一个房屋性质失败[" + this.GridView1.Rows[e.RowIndex].Cells[0].Text.ToString() + "]";
            }

            if (bresult)
            {
                this.LabMsg.Text = mstr;
                // Only a successful delete uses the 'Info' style.
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Info')", true);
            }
            else
            {
                this.LabMsg.Text = mstr;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
        /// <summary>
        /// Leaves edit mode and rebinds, so the edited values are dropped.
        /// </summary>
        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            this.GridView1.EditIndex = -1;
            ShowData();
        }

        /// <summary>
        /// The new page index takes effect only once the grid is rebound.
        /// </summary>
        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            this.GridView1.PageIndex = e.NewPageIndex;
            ShowData();
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            this.PanelAdd.Visible = true;
            this.PanelData.Visible = false;
        }

        /// <summary>
        /// Rebinding here is what makes rows added through BT_Add appear in the list.
        /// </summary>
        protected void Button2_Click(object sender, EventArgs e)
        {
            this.PanelAdd.Visible = false;
            this.PanelData.Visible = true;
            ShowData();
        }

        /// <summary>
        /// Uses the same check chain as editing, but the duplicate name test covers the whole
        /// table.
        /// </summary>
        protected void BT_Add_Click(object sender, EventArgs e)
        {
            bool result = true;
            string msgStr = "";
            string kname = this.TxtGradeName.Text.ToString();
            string bState = this.DDLState.Text.ToString();

            //服务器端校验
            kname = cf.InitString(kname);
            if (kname == "")
            {
                result = false;
                msgStr = "请输入房屋性质";
            }
            else if (kname.Length > 20)
            {
                result = false;
                msgStr = "房屋性质不得大于20字";
            }
            else if (db.IsExistInTable("select top 1 HousePropertyID from HouseProperty where HousePropertyName='" + SqlText(kname) + "' "))
            {
                result = false;
                msgStr = "房屋性质[" + HttpUtility.HtmlEncode(kname) + "]已存在，不允许添加";
            }
            if (result && (bState != "Y" && bState != "N"))
            {
                result = false;
                msgStr = "状态值设定错误";
            }

            if (result)
            {
                try
                {
                    StringBuilder strSql = new StringBuilder();
                    // The ID from AutoNewStrID is placed unquoted; the name goes through SqlText,
                    // and the state is already limited to Y or N.
                    strSql.AppendFormat(" insert into HouseProperty(HousePropertyID,HousePropertyName,State,CreateUserID) \r\n                                    values({0},'{1}','{2}','{3}') ", at.AutoNewStrID(), SqlText(kname), bState, ar.GetIDByUserID("admin"));
                    this.db.ExcuteCommandSql(strSql.ToString());
                    this.LabMsg.Text = "添加房屋性质成功[" + HttpUtility.HtmlEncode(kname) + "]";
                    // Clears the inputs for the next entry; the grid is not rebound here.
                    this.TxtGradeName.Text = "";
                    this.DDLState.Text = "";
                }
                catch (Exception ex)
                {
                    this.LabMsg.Text = "添加房屋性质失败[" + HttpUtility.HtmlEncode(kname) + "]" + HttpUtility.HtmlEncode(ex.Message.ToString());
                    Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                this.LabMsg.Text = msgStr;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        /// <summary>
        /// Turns null into an empty string and doubles each single quote so the value stays inside
        /// a '...' SQL literal, for example O'Neil becomes O''Neil.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
    }
}
