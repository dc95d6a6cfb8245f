/*
 * An admin page for managing the rows of the BS_Notice table: it lists them, adds new ones, edits
 * them in the grid or in a form, and deletes them. Page_Load checks admin rights on every request.
 * On the first request it binds the grid through ShowData and shows only the data panel. Grid
 * events (edit, cancel, page, update, delete) change GridView1 state and then call ShowData to
 * rebind. The add and edit forms validate the title, state and ShowType before writing, and any
 * failure writes a message to LabMsg and registers ChangeMsgClass('Danger').
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Elrorex.App_Code;

namespace Elrorex
{
    public partial class BS_Notice : System.Web.UI.Page
    {
        /// <summary>
        /// Shared helper whose SqlConn is opened and closed around each command, both by the three
        /// helper methods and by the add and edit handlers.
        /// </summary>
        ClassDatabase db = new ClassDatabase();
        CheckFunction cf = new CheckFunction();
        AccessRight ar = new AccessRight();
        AutoTransfer at = new AutoTransfer();

        /// <summary>
        /// Filled on every request, postbacks included, from ar.GetIconPath("admin"). It is
        /// protected so the page markup can read it.
        /// </summary>
        protected string PageIcon = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            //权限判断
            ar.AdminRight();
            //页面图标
            PageIcon = ar.GetIconPath("admin");

            // On postbacks the grid rows, edit index and panel visibility come back from view
            // state, so the event handlers can read checkboxes and row controls before they
            // rebind.
            if (!Page.IsPostBack)
            {
                ShowData();
                PanelData.Visible = true;
                PanelAdd.Visible = false;
                PanelEdit.Visible = false;
            }
        }

        //参数化判断资料是否存在
        protected bool IsExistNotice(string SqlStr, params SqlParameter[] Params)
        {
            // ExecuteScalar returns null when the query yields no rows, so the callers' "select
            // top 1 id" lookups give false for no match. The finally closes the connection even
            // when the command throws, and the exception still reaches the caller.
            db.SqlConnOpen();
            try
            {
                SqlCommand com = new SqlCommand(SqlStr, db.SqlConn);
                com.Parameters.AddRange(Params);
                return com.ExecuteScalar() != null;
            }
            finally
            {
                db.SqlConnClose();
            }
        }

        //参数化执行语句
        protected void ExecuteNotice(string SqlStr, params SqlParameter[] Params)
        {
            // The affected-row count is discarded, so an UPDATE or DELETE whose ID matches nothing
            // finishes without error.
            db.SqlConnOpen();
            try
            {
                SqlCommand com = new SqlCommand(SqlStr, db.SqlConn);
                com.Parameters.AddRange(Params);
                com.ExecuteNonQuery();
            }
            finally
            {
                db.SqlConnClose();
            }
        }

        //参数化查询资料
        protected DataTable NoticeTable(string SqlStr, params SqlParameter[] Params)
        {
            // Returns a new DataTable, which is empty rather than null when nothing matches. The
            // adapter runs on the connection already opened here, and the finally closes it.
            db.SqlConnOpen();
            try
            {
                SqlCommand com = new SqlCommand(SqlStr, db.SqlConn);
                com.Parameters.AddRange(Params);
                SqlDataAdapter da = new SqlDataAdapter(com);
                DataTable Dt = new DataTable();
                da.Fill(Dt);
                return Dt;
            }
            finally
            {
                db.SqlConnClose();
            }
        }

        //显示数据
        protected void ShowData()
        {
            try
            {
                StringBuilder SbSql = new StringBuilder();
                // Loads every notice, newest ID first. CONVERT style 120 turns NoDate into text
                // shaped year-month-day hours:minutes:seconds. The GridView pages this full table
                // in memory using its PageIndex.
                SbSql.Append(" select ID,NoTitle,UserID,CONVERT(VARCHAR(30),NoDate,120) as NoDate,State,ShowType from BS_Notice order by ID desc ");

                DataTable Dt = db.SqlDataTable(SbSql.ToString());
                if (Dt.Rows.Count > 0)
                {
                    // PageSize is refreshed only when there are rows to show.
                    GridView1.PageSize = ar.GridViewPageSize();//设置分页
                    GridView1.DataSource = Dt;
                    GridView1.DataBind();
                    LabMsg.Text = "当前共有资料数：" + Dt.Rows.Count;
                }
                else
                {
                    // No new source is assigned here, so rebinding clears the rows left from the
                    // previous render, for example after the last notice is deleted.
                    GridView1.DataBind();
                    LabMsg.Text = "当前无资料，请添加";
                }
            }
            catch (Exception ex)
            {
                // Any database or binding failure shows the exception text in LabMsg and switches
                // the message to the red style on the client.
                LabMsg.Text = ex.Message;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            // The ID comes from DataKeys, so the grid's DataKeyNames must name the ID column. The
            // index lines up with Rows because both cover only the current page.
            GridViewRow row = GridView1.Rows[e.RowIndex];

            string PID = GridView1.DataKeys[e.RowIndex].Value.ToString();
            string NoTitle = ((TextBox)row.FindControl("TxtNoTitle")).Text.ToString().Trim();
            string State= ((DropDownList)row.FindControl("DDLState")).SelectedValue.ToString();
            // ShowType is read from the rendered text of cell index 4 rather than from a control.
            // It feeds only the duplicate check, and the UPDATE below leaves ShowType unchanged.
            string ShowName = row.Cells[4].Text.ToString();

            //确认数据
            bool boolcheck = true;
            string strcheck = "";
            // The empty and length checks below test the output of InitString, not the raw text.
            NoTitle = cf.InitString(NoTitle);
            // The checks form one chain that stops at the first failure, so the database lookup
            // runs only for a non-empty title of at most 50 characters.
            if (NoTitle == "")//标题检测
            {
                boolcheck = false;
                strcheck = "请输入标题";
            }
            else if (NoTitle.Length > 50)
            {
                boolcheck = false;
                strcheck = "标题不得大于50字";
            }
            else if (IsExistNotice("select top 1 id from BS_Notice where ID<>@ID and NoTitle=@NoTitle and State='Y' and ShowType=@ShowType ",
                new SqlParameter("@ID", SqlDbType.VarChar) { Value = PID },
                new SqlParameter("@NoTitle", SqlDbType.VarChar) { Value = NoTitle },
                new SqlParameter("@ShowType", SqlDbType.VarChar) { Value = ShowName }))
            {
                // ID<>@ID excludes the row being edited, so keeping its own title passes. Only
                // active (State='Y') notices with the same ShowType count as duplicates.
                boolcheck = false;
                strcheck = "标题[" + NoTitle + "]重复，编辑失败";
            }

            if (boolcheck == true)
            {
                // Runs only when the title passed. Any value other than exactly "Y" or "N" is
                // rejected.
                if (State != "Y" && State != "N")
                {
                    boolcheck = false;
                    strcheck = "状态值设定错误";
                }
            }

            //更新数据库
            if (boolcheck == true)
            {
                try
                {
                    string EditSqlstr = " update BS_Notice set NoTitle=@NoTitle,State=@State where ID=@ID ";
                    //编辑  
                    ExecuteNotice(EditSqlstr,
                        new SqlParameter("@NoTitle", SqlDbType.VarChar) { Value = NoTitle },
                        new SqlParameter("@State", SqlDbType.VarChar) { Value = State },
                        new SqlParameter("@ID", SqlDbType.VarChar) { Value = PID });

                    // Edit mode is cleared before ShowData, so the rebind renders every row
                    // read-only. LabMsg is set after ShowData because ShowData overwrites it with
                    // the row count.
                    GridView1.EditIndex = -1;
                    ShowData();
                    LabMsg.Text = "编辑公告成功[" + NoTitle + "]";
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "编辑公告失败[" + NoTitle + "]" + ex.Message.ToString();
                    //红色提示框
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = strcheck;
                //红色提示框
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }//编辑

        protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
        {
            // Setting EditIndex alone does not re-render the row with its edit template;
            // ShowData's rebind does.
            GridView1.EditIndex = e.NewEditIndex;
            ShowData();
        }

        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // The equality tests match only rows whose state is exactly Normal or Alternate, so a
            // row in edit mode (such as Alternate|Edit) gets no confirm handler. Cell 7's first
            // control must be the delete LinkButton, and cell 1 must hold HyperLink1, whose text
            // is the title shown in the prompt. When confirm returns false, the postback is
            // cancelled.
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                if (e.Row.RowState == DataControlRowState.Normal || e.Row.RowState == DataControlRowState.Alternate)
                {
                    //删除时弹出确认框
                    ((LinkButton)e.Row.Cells[7].Controls[0]).Attributes.Add("onclick", "javascript:return confirm('你确认要删除公告\"" + ((HyperLink)e.Row.Cells[1].FindControl("HyperLink1")).Text.ToString() + "\"吗?')");
                }
            }
        }

        //删除一个时
        protected void GridView1_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            // The key is read before the delete. The title is read from the row at 221, before
            // ShowData rebinds and replaces the rows.
            string PID = GridView1.DataKeys[e.RowIndex].Value.ToString();
            try
            {
                string SqlStr = " delete from BS_Notice where ID=@ID ";
                ExecuteNotice(SqlStr, new SqlParameter("@ID", SqlDbType.VarChar) { Value = PID });

                string NoTitle = ((HyperLink)GridView1.Rows[e.RowIndex].Cells[1].FindControl("HyperLink1")).Text.ToString();
                GridView1.EditIndex = -1;
                ShowData();
                // Set after ShowData, which would otherwise overwrite it with the row count.
                LabMsg.Text = "刪除一个公告成功[" + NoTitle + "]";
            }
            catch
            {
                // The title is read from the still-bound row. Unlike the other handlers, this
                // message leaves out the exception text.
                LabMsg.Text = "刪除一个公告失败[" + ((HyperLink)GridView1.Rows[e.RowIndex].Cells[1].FindControl("HyperLink1")).Text.ToString() + "]";
                //红色提示框
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }//删除一个

        //点取消
        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // Leaves edit mode without saving. The rebind restores the read-only values from the
            // database.
            GridView1.EditIndex = -1;
            ShowData();
        }

        //改变分页
        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The rebind loads the whole table again, and the grid shows the slice for the new
            // PageIndex.
            GridView1.PageIndex = e.NewPageIndex;//设置新页码
            ShowData();
        }

        //添加菜单
        protected void BtMenuAdd_Click(object sender, EventArgs e)
        {
            // Shows only the add form, and StyleAdd hides the edit and delete buttons while it is
            // open.
            PanelAdd.Visible = true;
            PanelData.Visible = false;
            PanelEdit.Visible = false;
            StyleAdd();
        }

        protected void StyleAdd()
        {
            // BtMenuAdd and BtMenuList keep their current visibility.
            BtMenuEdit.Visible = false;
            BtDel.Visible = false;
        }

        //资料管理菜单
        protected void BtMenuList_Click(object sender, EventArgs e)
        {
            PanelAdd.Visible = false;
            PanelData.Visible = true;
            PanelEdit.Visible = false;
            ShowData();
            StyleList();
        }

        protected void StyleList()
        {
            // Restores every button that StyleAdd or StyleEdit may have hidden.
            BtMenuAdd.Visible = true;
            BtMenuEdit.Visible = true;
            BtDel.Visible = true;
        }

        protected void StyleEdit()
        {
            BtMenuAdd.Visible = true;
            BtMenuEdit.Visible = true;
            // BtDel is hidden while the edit form is open; the add and edit menu buttons stay
            // visible.
            BtDel.Visible = false;
        }

        protected void BT_Add_Click(object sender, EventArgs e)
        {
            //确认数据
            bool boolcheck = true;
            string strcheck = "";
            // Reads from HTML input controls through Value. The body from TxtEditor is stored as
            // entered.
            string NoTitle = TxtNoTitle.Value.ToString();
            string State = DDLState.SelectedValue.ToString();
            string Editor = TxtEditor.Value.ToString();
            string ShowName = DDLShowType.SelectedValue.ToString();

            NoTitle = cf.InitString(NoTitle);
            if (NoTitle == "")//标题检测
            {
                boolcheck = false;
                strcheck = "请输入标题";
            }
            else if (NoTitle.Length > 50)
            {
                boolcheck = false;
                strcheck = "标题不得大于50字";
            }
            else if (IsExistNotice("select top 1 id from BS_Notice where NoTitle=@NoTitle and State='Y' and ShowType=@ShowType ",
                new SqlParameter("@NoTitle", SqlDbType.VarChar) { Value = NoTitle },
                new SqlParameter("@ShowType", SqlDbType.VarChar) { Value = ShowName }))
            {
                boolcheck = false;
                strcheck = "标题[" + NoTitle + "]已存在，不允許添加";
            }

            if (boolcheck == true)
            {
                if (State != "Y" && State != "N")
                {
                    boolcheck = false;
                    strcheck = "状态值设定错误";
                }
            }

            if (boolcheck == true)
            {
                // Runs after the state check. The target audience must be exactly "teacher",
                // "student" or "all".
                if (ShowName != "teacher" && ShowName != "student" && ShowName != "all")
                {
                    boolcheck = false;
                    strcheck = "请选择显示公告的对象";
                }
            }


            //更新数据库
            if (boolcheck == true)
            {
                try
                {
                    // Server local time, as text in the same year-month-day hours:minutes:seconds
                    // shape that ShowData's CONVERT style 120 produces.
                    string NoDate = String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);

                    // Hits is a literal 0, so every new notice starts with no views.
                    string SqlStr = "insert into BS_Notice(ID,NoTitle,State,UserID,NoDate,NoContent,Hits,ShowType) " +
                                    " values(@ID,@NoTitle,@State,@UserID,@NoDate,@NoContent,0,@ShowType) ";
                    db.SqlConnOpen();
                    SqlCommand com = new SqlCommand(SqlStr, db.SqlConn);
                    // Each VarChar parameter gets an explicit Size that caps how much of its value
                    // is sent. The checks above keep NoTitle within its 50.
                    com.Parameters.Add(new SqlParameter("@ID", SqlDbType.VarChar, 20));
                    com.Parameters.Add(new SqlParameter("@NoTitle", SqlDbType.VarChar, 50));
                    com.Parameters.Add(new SqlParameter("@State", SqlDbType.VarChar, 1));
                    com.Parameters.Add(new SqlParameter("@UserID", SqlDbType.VarChar, 20));
                    com.Parameters.Add(new SqlParameter("@NoDate", SqlDbType.VarChar, 30));
                    com.Parameters.Add(new SqlParameter("@NoContent", SqlDbType.VarChar, 500000));
                    com.Parameters.Add(new SqlParameter("@ShowType", SqlDbType.VarChar, 10));

                    // The row ID comes from at.AutoNewStrID, and UserID comes from the logged-in
                    // admin returned by ar.SessionAdmin.
                    com.Parameters["@ID"].Value = at.AutoNewStrID();
                    com.Parameters["@NoTitle"].Value = NoTitle;
                    com.Parameters["@State"].Value = State;
                    com.Parameters["@UserID"].Value = ar.SessionAdmin();
                    com.Parameters["@NoDate"].Value = NoDate;
                    com.Parameters["@NoContent"].Value = Editor;
                    com.Parameters["@ShowType"].Value = ShowName;

                    com.ExecuteNonQuery();

                    // If ExecuteNonQuery throws, the catch closes the connection.
                    db.SqlConnClose();

                    LabMsg.Text= "添加公告成功[" + NoTitle + "]";

                    // Clears the form for the next entry. The add panel stays open, and the grid
                    // is rebound only when the list menu is clicked.
                    TxtNoTitle.Value = "";
                    DDLState.Text = "";
                    TxtEditor.Value = "";
                }
                catch (Exception ex)
                {
                    db.SqlConnClose();
                    LabMsg.Text = "添加公告失败[" + NoTitle + "]" + ex.Message.ToString();
                    //红色提示框
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = strcheck;
                //红色提示框
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }

        }

        //菜单删除
        protected void BtMenuDel_Click(object sender, EventArgs e)
        {
            int DelCount = 0;//删除数据计数 
            List<string> DelCode = new List<string>();//待删除数据
            string SqlStr = "";//Sql语句
            // GridView1.Rows holds only the rows of the current page, so selections on other pages
            // are never collected. DataKeys[i] matches Rows[i].
            for (int i = 0; i <= GridView1.Rows.Count - 1; i++)
            {
                CheckBox cb = (CheckBox)GridView1.Rows[i].Cells[0].FindControl("CheckSelect");
                string Pid = GridView1.DataKeys[i].Value.ToString();

                if (cb.Checked)
                {
                    DelCount++;//记下选中个数
                    DelCode.Add(Pid);//保存选中ID
                }
            }

            //执行操作
            if (DelCount == 0)
            {
                LabMsg.Text = "请勾选需要删除的数据";
                //红色提示框
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
            else
            {
                try
                {
                    // Each ID is deleted through ExecuteNotice with its own open and close. An
                    // exception stops the loop, and the deletions already done remain.
                    foreach (string Pid in DelCode)
                    {
                        // An empty key is skipped but has already been counted in DelCount, so the
                        // success message counts it.
                        if (Pid != "")
                        {
                            SqlStr = " Delete from BS_Notice where ID=@ID ";
                            ExecuteNotice(SqlStr, new SqlParameter("@ID", SqlDbType.VarChar) { Value = Pid });
                        }
                    }
                    // Rebinds before writing the message, because ShowData overwrites LabMsg.
                    ShowData();
                    LabMsg.Text = "删除[" + DelCount + "]笔数据成功";
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "删除数据失败[" + DelCount + "]" + ex.Message.ToString();
                    //红色提示框
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }

            // Registered on every path, after the success or failure message.
            Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "$(this).dialog('close')", true);
        }//菜单删除结束

        //菜单编辑
        protected void BtMenuEdit_Click(object sender, EventArgs e)
        {
            //判断
            int SelectCount = 0;
            int SelectRow = 0;//行数统计
            // SelectRow ends at the last checked row and is used only when exactly one box is
            // checked. For example, with rows 0 and 3 checked, SelectCount is 2 and the edit is
            // refused.
            for (int i = 0; i <= GridView1.Rows.Count - 1; i++)
            {
                CheckBox cb = (CheckBox)GridView1.Rows[i].Cells[0].FindControl("CheckSelect");
                if (cb.Checked)
                {
                    SelectRow = i;//记下当前行数
                    SelectCount++;//记下选中个数
                }
            }
            //跳转操作
            if (SelectCount == 0)
            {
                LabMsg.Text = "请勾选需要修改的数据";
                //红色提示框
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
            else
            {
                if (SelectCount == 1)
                {
                    string EditPID = GridView1.DataKeys[SelectRow].Value.ToString();

                    // Keeps the ID in TxtID_Edit so BT_Edit_Click knows which row to update on the
                    // next postback.
                    TxtID_Edit.Text = EditPID.ToString();

                    PanelData.Visible = false;
                    PanelAdd.Visible = false;
                    PanelEdit.Visible = true;

                    //填入编辑的内容
                    DataTable Dt = NoticeTable("select NoTitle,State,NoContent,ShowType from BS_Notice where ID=@ID",
                        new SqlParameter("@ID", SqlDbType.VarChar) { Value = EditPID });
                    // Columns are read by position in the SELECT order: 0 NoTitle, 1 State, 2
                    // NoContent, 3 ShowType.
                    TxtNoTitle_Edit.Text = Dt.Rows[0][0].ToString();
                    TxtEditorEdit.Value = Dt.Rows[0][2].ToString();
                    // The stored State and ShowType must match item values in the drop-down lists,
                    // otherwise the SelectedValue assignment throws.
                    DDLState_Edit.SelectedValue = Dt.Rows[0][1].ToString();
                    DDLShowType_Edit.SelectedValue = Dt.Rows[0][3].ToString();

                    StyleEdit();
                }
                else
                {
                    LabMsg.Text = "修改时只允许选择一笔资料";
                    //红色提示框
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
        }

        //编辑菜单
        protected void BT_Edit_Click(object sender, EventArgs e)
        {
            // The ID was put in TxtID_Edit by BtMenuEdit_Click. Unlike the in-grid edit, this form
            // lets ShowType change and validates it.
            string PID = TxtID_Edit.Text.ToString();

            //确认数据
            bool boolcheck = true;
            string strcheck = "";
            string NoTitle = TxtNoTitle_Edit.Text.ToString().Trim();
            string State = DDLState_Edit.SelectedValue.ToString();
            string Editor = TxtEditorEdit.Value.ToString();
            string ShowName = DDLShowType_Edit.SelectedValue.ToString();

            NoTitle = cf.InitString(NoTitle);
            if (NoTitle == "")//标题检测
            {
                boolcheck = false;
                strcheck = "请输入标题";
            }
            else if (NoTitle.Length > 50)
            {
                boolcheck = false;
                strcheck = "标题不得大于50字";
            }
            else if (IsExistNotice("select top 1 id from BS_Notice where ID<>@ID and NoTitle=@NoTitle and State='Y' and ShowType=@ShowType ",
                new SqlParameter("@ID", SqlDbType.VarChar) { Value = PID },
                new SqlParameter("@NoTitle", SqlDbType.VarChar) { Value = NoTitle },
                new SqlParameter("@ShowType", SqlDbType.VarChar) { Value = ShowName }))
            {
                boolcheck = false;
                strcheck = "标题[" + NoTitle + "]重复，编辑失败";
            }

            if (boolcheck == true)
            {
                if (State != "Y" && State != "N")
                {
                    boolcheck = false;
                    strcheck = "状态值设定错误";
                }
            }

            if (boolcheck == true)
            {
                if (ShowName != "teacher" && ShowName != "student" && ShowName != "all")
                {
                    boolcheck = false;
                    strcheck = "请选择显示公告的对象";
                }
            }

            if (boolcheck == true)
            {
                // An empty body is stored as a single space instead.
                if (Editor == "")
                {
                    Editor = " ";
                }
            }


            //更新数据库
            if (boolcheck == true)
            {
                try
                {
                    string NoDate = String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);

                    // Every editable column is rewritten, including UserID (the current admin) and
                    // NoDate (now), so the row records who last saved it and when.
                    string SqlStr = "Update BS_Notice set NoTitle=@NoTitle,UserID=@UserID,State=@State,NoDate=@NoDate,NoContent=@NoContent,ShowType=@ShowType " +
                                    " where ID=@ID ";
                    db.SqlConnOpen();
                    SqlCommand com = new SqlCommand(SqlStr, db.SqlConn);
                    com.Parameters.Add(new SqlParameter("@NoTitle", SqlDbType.VarChar, 50));
                    com.Parameters.Add(new SqlParameter("@State", SqlDbType.VarChar, 1));
                    com.Parameters.Add(new SqlParameter("@UserID", SqlDbType.VarChar, 20));
                    com.Parameters.Add(new SqlParameter("@NoDate", SqlDbType.VarChar, 30));
                    com.Parameters.Add(new SqlParameter("@NoContent", SqlDbType.VarChar, 500000));
                    com.Parameters.Add(new SqlParameter("@ShowType", SqlDbType.VarChar, 10));
                    // No Size is given for @ID, so it is taken from the value.
                    com.Parameters.Add(new SqlParameter("@ID", SqlDbType.VarChar));

                    com.Parameters["@NoTitle"].Value = NoTitle;
                    com.Parameters["@State"].Value = State;
                    com.Parameters["@UserID"].Value = ar.SessionAdmin();
                    com.Parameters["@NoDate"].Value = NoDate;
                    com.Parameters["@NoContent"].Value = Editor;
                    com.Parameters["@ShowType"].Value = ShowName;
                    com.Parameters["@ID"].Value = PID;

                    com.ExecuteNonQuery();

                    db.SqlConnClose();

                    LabMsg.Text = "编辑公告成功[" + NoTitle + "]";

                    // Clears the edit form after saving. The edit panel stays open, and the grid
                    // is not rebound here.
                    TxtNoTitle_Edit.Text = "";
                    DDLState_Edit.Text = "";
                    TxtEditorEdit.Value = "";
                }
                catch (Exception ex)
                {
                    db.SqlConnClose();
                    LabMsg.Text = "编辑公告失败[" + NoTitle + "]" + ex.Message.ToString();
                    //红色提示框
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = strcheck;
                //红色提示框
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
    }

}
