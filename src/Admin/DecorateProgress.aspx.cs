/*
 * Runs an admin page that lists, edits, adds and deletes DecorateProgress rows through a paged
 * GridView and an add panel, building each SQL statement as text and running it through the db
 * helper. Edit, add and delete each check their input in a fixed chain and then write to the
 * table. They then call SetEndStage so that the EndStage flag sits on the row with the highest
 * FlowOrderID. Edit and delete then call ShowData to rebind the grid. Messages go to LabMsg, and
 * failures also register a startup script that calls ChangeMsgClass('Danger').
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
    public partial class DecorateProgress : System.Web.UI.Page
    {
        /// <summary>
        /// A new set of helpers is created with each page instance: db runs SQL text, cf supplies
        /// InitString and IsNumeric, ar supplies the page size, the icon path and user IDs, and at
        /// supplies new row IDs.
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
            // Runs first on every request, postbacks included, before any data is loaded.
            this.ar.AdminRight();
            this.PageIcon = this.ar.GetIconPath("admin");
            // Only the first request binds the grid here; on postbacks the grid comes back from
            // view state and each handler calls ShowData itself after changing it.
            if (!IsPostBack)
            {
                ShowData();
                this.PanelData.Visible = true;
                this.PanelAdd.Visible = false;
            }
        }


        /// <summary>
        /// Reads every row with no WHERE or ORDER BY and binds it to the grid, so the grid's own
        /// PageIndex and EditIndex decide which rows appear and how they show.
        /// </summary>
        protected void ShowData()
        {
            try
            {
                StringBuilder strSql = new StringBuilder("");
                strSql.Append(" select DecorateProgressID,DecorateProgressName,State,FlowOrderID,EndStage from DecorateProgress ");
                DataTable dt = db.SqlDataTable(strSql.ToString());
                // PageSize is set only when rows exist; the empty branch binds with no DataSource
                // assigned, so the grid renders no data rows.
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
                // A failed query leaves the grid as it was and shows the raw exception message.
                this.LabMsg.Text = newerr.Message;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        /// <summary>
        /// Reads the edited row and runs the checks as an else-if chain, so only the first failing
        /// check sets msgStr. The name comes from the first control of cell 0, and the state and
        /// order come from controls found by ID in the row.
        /// </summary>
        protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            GridViewRow gr = this.GridView1.Rows[e.RowIndex];
            string kID = GridView1.DataKeys[e.RowIndex].Value.ToString();
            string kname = ((TextBox)gr.Cells[0].Controls[0]).Text.ToString().Trim();
            string bState = ((DropDownList)gr.FindControl("DDLState")).SelectedValue.ToString();
            // Unlike the add path, the order text is not trimmed or passed through InitString
            // before it is checked.
            string ForderID = ((TextBox)gr.FindControl("FlowOrderID")).Text.ToString();

            bool result = true;
            string msgStr = "";

            //服务器端校验
            kname = cf.InitString(kname);
            // kname has already been trimmed and passed through InitString, so input of only
            // spaces arrives here as an empty string.
            if (kname == "")
            {
                result = false;
                msgStr = "请输入装修进度";
            }
            else if (kname.Length > 20)
            {
                result = false;
                msgStr = "装修进度不得大于20字";
            }
            else if (ForderID.Length > 4)
            {
                // The length test runs before IsNumeric, so "12345" gets the too-large message
                // rather than the not-a-number one.
                result = false;
                msgStr = "排序ID太大";
            }
            else if (!cf.IsNumeric(ForderID))
            {
                result = false;
                msgStr = "排序ID必须为数字";
            }
            else if (db.IsExistInTable("select top 1 DecorateProgressID from DecorateProgress where DecorateProgressID<>'" + kID + "' and DecorateProgressName='" + SqlText(kname) + "' "))
            {
                // The duplicate test leaves out the row's own ID, so saving a row with its current
                // name passes.
                result = false;
                msgStr = "装修进度[" + HttpUtility.HtmlEncode(kname) + "]重复，编辑失败";
            }
            else if (db.IsExistInTable("select top 1 DecorateProgressID from DecorateProgress where DecorateProgressID<>'" + kID + "' and FlowOrderID='" + ForderID + "' "))
            {
                // The order value is compared as quoted text here but is written unquoted in the
                // UPDATE below.
                result = false;
                msgStr = "排序ID[" + HttpUtility.HtmlEncode(ForderID) + "]重复，编辑失败";
            }
            // This check sits outside the chain, so a bad state is reported only when every
            // earlier check passed.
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
                    // FlowOrderID is placed in the SQL as a bare number, which depends on the
                    // IsNumeric check above.
                    string strSql = " update DecorateProgress set DecorateProgressName='" + SqlText(kname) + "',State='" + bState + "',FlowOrderID=" + ForderID + " where DecorateProgressID='" + kID + "' ";
                    this.db.ExcuteCommandSql(strSql);
                    // This runs after the UPDATE, so a changed order moves the EndStage flag to
                    // whichever row now holds the maximum.
                    this.SetEndStage();
                    // EditIndex is reset before rebinding so the row comes back in read mode. The
                    // count message that ShowData writes is then replaced by the success text.
                    this.GridView1.EditIndex = -1;
                    ShowData();
                    this.LabMsg.Text = "编辑装修进度成功[" + HttpUtility.HtmlEncode(kname) + "]";
                }
                catch (Exception ex)
                {
                    this.LabMsg.Text = "编辑装修进度失败[" + HttpUtility.HtmlEncode(kname) + "]" + HttpUtility.HtmlEncode(ex.Message.ToString());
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
        /// Attaches a confirm prompt to the delete link in cell 5 of each row shown in read mode.
        /// Rows in edit mode carry the Edit flag in RowState, so neither equality matches and they
        /// are skipped. The cell text is HTML-decoded and then JavaScript-encoded: "A&amp;amp;B"
        /// becomes "A&amp;B" inside the quoted confirm string.
        /// </summary>
        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                if (e.Row.RowState == DataControlRowState.Normal || e.Row.RowState == DataControlRowState.Alternate)
                {
                    ((LinkButton)e.Row.Cells[5].Controls[0]).Attributes.Add("onclick", "javascript:return confirm('你确认要删除装修进度\"" + HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlDecode(e.Row.Cells[0].Text)) + "\"吗?')");
                }
            }
        }

        /// <summary>
        /// Refuses the delete when any CustomerFollow row points at this ID through
        /// CFDecorateProgress and its Customer has State 'Y'; customers in any other state do not
        /// block it. Otherwise it deletes the row, moves the EndStage flag and rebinds.
        /// </summary>
        protected void GridView1_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            bool bresult = true;
            string mstr = "";
            string kID = GridView1.DataKeys[e.RowIndex].Value.ToString();

            try
            {
                string strWhere = " select cf.CustFollID from CustomerFollow cf\r\n                                inner join Customer c on c.CustomerID=cf.CustomerID\r\n                                where cf.CFDecorateProgress=" + kID + " and c.State='Y' ";
                if (db.IsExistInTable(strWhere))
                {
                    bresult = false;
                    mstr = "刪除一个装修进度失败[" + this.GridView1.Rows[e.RowIndex].Cells[0].Text.ToString() + "],其下有客户资料";
                    Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }

                if (bresult)
                {
                    strWhere = " delete from DecorateProgress where DecorateProgressID='" + kID + "' ";
                    this.db.ExcuteCommandSql(strWhere);
                    // The name is read after the DELETE but before ShowData, because rebinding
                    // replaces the grid rows.
                    string kname = this.GridView1.Rows[e.RowIndex].Cells[0].Text.ToString();
                    this.GridView1.EditIndex = -1;
                    // If the deleted row held the highest order, the flag moves on; for example,
                    // with orders 1, 3 and 7, deleting 7 gives EndStage 'Y' to the row with order
                    // 3.
                    this.SetEndStage();
                    ShowData();
                    mstr = "刪除一个装修进度成功[" + kname + "]";
                }
            }
            catch
            {
                // Any exception from the lookup, the delete or the rebind ends here, and the
                // message leaves out the exception text.
                bresult = false;
                mstr = "刪除一个装修进度失败[" + this.GridView1.Rows[e.RowIndex].Cells[0].Text.ToString() + "]";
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

        /// <summary>
        /// Swaps to the add form without rebinding the grid.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            this.PanelAdd.Visible = true;
            this.PanelData.Visible = false;
        }

        /// <summary>
        /// Rebinds when returning to the list, which is where rows added through BT_Add first
        /// appear.
        /// </summary>
        protected void Button2_Click(object sender, EventArgs e)
        {
            this.PanelAdd.Visible = false;
            this.PanelData.Visible = true;
            ShowData();
        }

        /// <summary>
        /// Uses the same check chain as editing, but both the name and the order pass through
        /// InitString, and the duplicate checks cover the whole table because there is no own row
        /// to leave out.
        /// </summary>
        protected void BT_Add_Click(object sender, EventArgs e)
        {
            bool result = true;
            string msgStr = "";
            string kname = this.TxtGradeName.Text.ToString();
            string ForderID = this.TxtFlowOrderID.Text.ToString();
            string bState = this.DDLState.Text.ToString();

            //服务器端校验
            kname = cf.InitString(kname);
            ForderID = cf.InitString(ForderID);
            if (kname == "")
            {
                result = false;
                msgStr = "请输入装修进度";
            }
            else if (kname.Length > 20)
            {
                result = false;
                msgStr = "装修进度不得大于20字";
            }
            else if (ForderID.Length > 4)
            {
                result = false;
                msgStr = "排序ID太大";
            }
            else if (!cf.IsNumeric(ForderID))
            {
                result = false;
                msgStr = "排序ID必须为数字";
            }
            else if (db.IsExistInTable("select top 1 DecorateProgressID from DecorateProgress where DecorateProgressName='" + SqlText(kname) + "' "))
            {
                result = false;
                msgStr = "装修进度[" + HttpUtility.HtmlEncode(kname) + "]已存在，不允许添加";
            }
            else if (db.IsExistInTable("select top 1 DecorateProgressID from DecorateProgress where FlowOrderID='" + ForderID + "' "))
            {
                result = false;
                msgStr = "排序ID[" + HttpUtility.HtmlEncode(ForderID) + "]已存在，不允许添加";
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
                    // The new ID from AutoNewStrID and the order are placed unquoted. EndStage
                    // starts as 'N', and SetEndStage on the next line moves it: if the highest
                    // existing order is 5 and this row's is 9, the new row gets 'Y'.
                    strSql.AppendFormat(" insert into DecorateProgress(DecorateProgressID,DecorateProgressName,State,CreateUserID,FlowOrderID,EndStage) \r\n                                    values({0},'{1}','{2}','{3}',{4},'N') ", at.AutoNewStrID(), SqlText(kname), bState, ar.GetIDByUserID("admin"), ForderID);
                    this.db.ExcuteCommandSql(strSql.ToString());
                    this.SetEndStage();
                    // The grid is not rebound here; Button2_Click does that.
                    this.LabMsg.Text = "添加装修进度成功[" + HttpUtility.HtmlEncode(kname) + "]";
                    this.TxtGradeName.Text = "";
                    // Clears the name and state for the next entry, while the order text stays in
                    // its box.
                    this.DDLState.Text = "";
                }
                catch (Exception ex)
                {
                    this.LabMsg.Text = "添加装修进度失败[" + HttpUtility.HtmlEncode(kname) + "]" + HttpUtility.HtmlEncode(ex.Message.ToString());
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
        /// Runs two statements in this order: first every flag that is not already 'N' is reset,
        /// then 'Y' goes to the rows whose FlowOrderID equals the table maximum. Rows that tie on
        /// the maximum would all get 'Y', though the add and edit checks turn away duplicate
        /// orders. On an empty table the maximum is null, so no row is set.
        /// </summary>
        protected void SetEndStage()
        {
            string strSql = " update DecorateProgress set EndStage='N' where EndStage<>'N' ";
            this.db.ExcuteCommandSql(strSql);
            strSql = " update DecorateProgress set EndStage='Y' where FlowOrderID=(select max(FlowOrderID) from DecorateProgress) ";
            this.db.ExcuteCommandSql(strSql);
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
