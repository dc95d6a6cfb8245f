/*
 * Runs an admin-account page with two panels: a GridView listing BS_Admin rows with their admin
 * role, and a form for adding an account. Page_Load calls ar.AdminRight and sets PageIcon on every
 * request, but only the first, non-postback load fills the grid. Each grid event sets EditIndex or
 * PageIndex and then calls ShowData to rebind, because the bound DataTable is not kept between
 * postbacks. Updates and deletes write both BS_Admin and the admin rows of BS_RoleMapUser.
 * Outcomes go to LabMsg, and failures also register a ChangeMsgClass('Danger') startup script.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;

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
    public partial class BS_Admin : System.Web.UI.Page
    {
        private ClassDatabase db = new ClassDatabase();
        private CheckFunction cf = new CheckFunction();
        private AutoTransfer at = new AutoTransfer();
        private AccessRight ar = new AccessRight();
        /// <summary>
        /// Protected, so the page markup, which derives from this class, can read it; reassigned on
        /// every request, postbacks included.
        /// </summary>
        protected string PageIcon = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            // This sits before the IsPostBack test, so it runs on every request, including each
            // grid and button postback.
            ar.AdminRight();
            PageIcon = ar.GetIconPath("admin");

            // On postbacks the grid is rebuilt from view state, and each handler calls ShowData
            // itself after changing the grid's indexes.
            if (!Page.IsPostBack)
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
                StringBuilder sb = new StringBuilder();
                // The left joins keep admins with no admin role: they come back with RoleID 0 and
                // a placeholder RoleName, and RowDataBound selects the role list entry by that
                // RoleID. Role filters sit in the ON clauses, so they drop the role, not the admin
                // row. PassWord shows only its first 8 characters plus '...', and a null AdminType
                // reads as 'saler'.
                sb.Append(
                    @"select A.ID,A.UserID,A.UserName,left(A.PassWord,8)+'...' as PassWord,A.EditDate,A.State, 
                    ISNULL(R.ID,0) as RoleID,ISNULL(R.RoleName,'--无--') as RoleName,isnull(A.AdminType,'saler') as AdminType
                    from BS_Admin A
                    left join BS_RoleMapUser RU on RU.UserID=A.ID and RU.RoleType='admin'
                    left join BS_Role R on R.ID=RU.RoleID and R.RoleType='admin' and R.State='Y'
                    order by A.ID"
                    );

                DataTable dt = db.SqlDataTable(sb.ToString());
                if (dt.Rows.Count > 0)
                {
                    // The column is added after the query and filled row by row with whatever
                    // TransAdminTypeToName returns for that row's AdminType.
                    dt.Columns.Add("AdminTypeName", System.Type.GetType("System.String"));
                    foreach (DataRow dr in dt.Rows)
                    {
                        dr["AdminTypeName"] = at.TransAdminTypeToName(dr["AdminType"].ToString());
                    }
                    // DefaultView has no RowFilter or Sort set here, so ToTable yields a table
                    // with the same rows in the same order.
                    dt = dt.DefaultView.ToTable();

                    GridView1.DataSource = dt;
                    GridView1.DataBind();
                    // The count is of all rows returned, not of the rows on the current grid page.
                    LabMsg.Text = "当前共有资料数：" + dt.Rows.Count;
                }
                else
                {
                    // DataSource is not assigned on this path, so the grid binds to nothing and
                    // shows no rows.
                    GridView1.DataBind();
                    LabMsg.Text = "当前无资料，请添加";
                }
            }
            catch (Exception ex)
            {
                LabMsg.Text = ex.Message;
                // The final true makes ASP.NET wrap the ChangeMsgClass call in script tags.
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            // Column positions must match the markup: cell 0 is the read-only UserID, cell 1 the
            // bound UserName whose edit TextBox is its first control, and the other inputs come
            // from named template controls.
            GridViewRow gvr = GridView1.Rows[e.RowIndex];
            string id = GridView1.DataKeys[e.RowIndex].Value.ToString();
            string userID = gvr.Cells[0].Text.ToString().Trim();
            string userName = ((TextBox)gvr.Cells[1].Controls[0]).Text.ToString().Trim();
            string passWord = ((TextBox)gvr.FindControl("TxtPassWord")).Text.ToString().Trim();
            string state = ((DropDownList)gvr.FindControl("DDLState")).SelectedValue.ToString();
            string roleID = ((DropDownList)gvr.FindControl("DDLRoleName")).SelectedValue.ToString();
            string adminType = ((DropDownList)gvr.FindControl("DDLAdminType_GV")).SelectedValue.ToString();

            #region InputValidate
            bool OK = true;
            string msg = "";
            userName = cf.InitString(userName);

            if (userName == "")
            {
                OK = false; msg = "请输入用户姓名";
            }
            else if (userName.Length > 20)
            {
                OK = false; msg = "用户姓名不得大于20字";
            }

            // An empty password keeps the stored one, since the update below includes PassWord
            // only when this branch produced a hash. The 30-character limit applies to the plain
            // text, before hashing.
            if (OK && passWord != "")
            {
                if (passWord.Length > 30)
                {
                    OK = false; msg = "用户密码不得大于30字";
                }
                else
                {
                    passWord = cf.PasswordHash(passWord);
                }
            }

            // Refuses to switch an account away from 'Y' when no other account has State 'Y'.
            // Example: only ID 5 is active and ID 5 is set to 'N'; the count of others is 0, so
            // the edit is rejected.
            if (OK && state != "Y")
            {
                string sqlTemp = @"select count(*) from BS_Admin where State='Y' and ID<>@ID";
                DataTable dtTemp = db.SqlDataTable(sqlTemp, new SqlParameter("@ID", id));
                if (dtTemp.Rows.Count > 0 && Convert.ToInt32(dtTemp.Rows[0][0].ToString()) < 1)
                {
                    OK = false; msg = "当前仅有一个用户账号，不允许状态设为N";
                }
            }

            #endregion

            if (OK)
            {
                try
                {
                    // EditDate is written as text in yyyy-MM-dd HH:mm:ss form.
                    string curTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
                    // Single quotes in the name are doubled so the name stays inside its SQL
                    // literal.
                    string sqlText = "Update BS_Admin set UserName='" + userName.Replace("'", "''") + "',State='" + state + "',EditDate='" + curTime + "',AdminType='" + adminType + "' ";
                    sqlText += " where ID=" + id + " ";
                    if (passWord.Length > 0)
                    {
                        // This second statement replaces the first only when a new password hash
                        // exists.
                        sqlText = "Update BS_Admin set UserName='" + userName.Replace("'", "''") + "',PassWord='" + passWord + "',State='" + state + "',EditDate='" + curTime + "',AdminType='" + adminType + "' ";
                        sqlText += " where ID=" + id + " ";
                    }

                    db.ExcuteCommandSql(sqlText);

                    //先查询是否需要更新角色
                    sqlText = "select ID from BS_RoleMapUser where UserID='" + id + "' and RoleID=" + roleID + " and RoleType='admin'";
                    // If the user already maps to the chosen role, the role rows stay as they are.
                    // Otherwise every admin mapping of the user is deleted, and a new one is
                    // inserted unless roleID is "0". Example: user 7 has role 3 and picks 5; no
                    // (7,5) row exists, so (7,3) is deleted and (7,5) is inserted with an
                    // AutoNewStrID key.
                    if (!db.IsExistInTable(sqlText))
                    {
                        db.ExcuteCommandSql("delete from BS_RoleMapUser where UserID=" + id + " and RoleType='admin'");
                        if (roleID != "0") 
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.AppendFormat(
                                @"insert into BS_RoleMapUser(ID,UserID,RoleID,RoleType) 
                                    Values({0},{1},{2},'admin')", at.AutoNewStrID(), id, roleID);
                            db.ExcuteCommandSql(sb.ToString());
                        }
                    }
                    // Leave edit mode before rebinding so the row is shown read-only again.
                    GridView1.EditIndex = -1;
                    ShowData();
                    // Set after ShowData so this message replaces the row count ShowData writes.
                    LabMsg.Text = "编辑用户账号成功[" + userID + "]";
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "编辑用户账号失败[" + userID + "]" + ex.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = msg;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
        {
            GridView1.EditIndex = e.NewEditIndex;
            ShowData();
        }

        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Only rows in plain Normal or Alternate state get the confirm prompt, which names
                // the UserID from cell 0. Cell 8's first control must be the delete LinkButton.
                if (e.Row.RowState == DataControlRowState.Normal || e.Row.RowState == DataControlRowState.Alternate)
                {
                    ((LinkButton)e.Row.Cells[8].Controls[0]).Attributes.Add("onclick", "javascript:return confirm('你确认要删除用户账号 \"" + e.Row.Cells[0].Text + "\" 连同权限吗?')");
                }

                // FindControl returns null in rows whose template has no DDLRoleName, so only rows
                // that have the list are filled.
                DropDownList ddlRoleName = (DropDownList)e.Row.FindControl("DDLRoleName");
                if (ddlRoleName != null)   //数据绑定，查数据库返回所有角色表
                {
                    DataRowView dr = e.Row.DataItem as DataRowView;
                    // The list is filled once per bound row, from BS_Role with the same State='Y'
                    // and RoleType='admin' condition ShowData uses in its join.
                    db.BindDDLList(ddlRoleName, "NULL", "BS_Role", "ID", "RoleName", "State='Y' and RoleType='admin'", "ID asc");
                    if (ddlRoleName != null)
                    {
                        //设置角色名称的selectedIndex
                        string roleID = dr["RoleID"].ToString();
                        // A RoleID with no matching item, such as 0 when no item has that value,
                        // leaves the list's default selection in place.
                        ListItem item = ddlRoleName.Items.FindByValue(roleID.ToString());
                        if (item != null)
                        {
                            // Clearing the selection first matters: a DropDownList with two items
                            // marked Selected throws when it renders.
                            ddlRoleName.SelectedIndex = -1;
                            item.Selected = true;
                        }
                    }
                }
            }
        }

        protected void GridView1_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            string id = GridView1.DataKeys[e.RowIndex].Value.ToString();
            string uid = GridView1.Rows[e.RowIndex].Cells[0].Text.ToString();

            // Blocks the delete when the row's UserID text equals the value ar.SessionAdmin
            // returns.
            if (uid == ar.SessionAdmin())
            {
                LabMsg.Text = "用户无法删除自身账号";
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
            else
            {
            // An account that still owns any Customer row with State 'Y' cannot be deleted.
            if (db.IsExistInTable(
                    @"select CustomerID from Customer where BelongUserID=" + id + @" and State='Y' "
                ))
            {
                LabMsg.Text = "用户存在所属客户,无法删除账号";
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
            else
            {
                try
                {
                    //先刪除权限对应
                    string sqlText = "delete from BS_RoleMapUser where UserID=" + id + " and RoleType='admin'";
                    // Role mappings are removed before the account row, so no BS_RoleMapUser row
                    // is left pointing at a deleted ID.
                    db.ExcuteCommandSql(sqlText);
                    //刪除用户帐户
                    sqlText = " delete BS_Admin where ID=" + id + " ";
                    db.ExcuteCommandSql(sqlText);

                    GridView1.EditIndex = -1;
                    ShowData();
                    // Written after ShowData so it replaces the row count message.
                    LabMsg.Text = "刪除一个用户账号成功[" + uid + "]";
                }
                catch
                {
                    LabMsg.Text = "刪除一个用户账号失败[" + GridView1.Rows[e.RowIndex].Cells[0].Text.ToString() + "]";
                    Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
        }
        }

        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // Rebinding is required because the grid's data source is not kept between postbacks.
            GridView1.EditIndex = -1;
            ShowData();
        }

        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // PageIndex must be set before ShowData so the rebind shows the new page.
            GridView1.PageIndex = e.NewPageIndex;
            ShowData();
        }


        protected void Button1_Click(object sender, EventArgs e)
        {
            // Only switches panels; the add form's fields keep whatever they held.
            PanelAdd.Visible = true;
            PanelData.Visible = false;
        }

        protected void Button2_Click(object sender, EventArgs e)
        {
            PanelAdd.Visible = false;
            PanelData.Visible = true;
            // Rebinds so that accounts added through the form appear in the list.
            ShowData();
        }

        protected void BT_Add_Click(object sender, EventArgs e)
        {
            #region InputValidate
            // Checks run in order, and each later block tests OK, so only the first failing
            // check's message is shown. Unlike editing, a password is required here.
            bool OK = true;
            string msg = "";
            string userID = TxtUserID.Text.ToString();
            string userName = TxtUserName.Text.ToString();
            string passWord = TxtPassWord.Text.ToString();
            string state = DDLState.SelectedValue.ToString();
            string adminType = DDLAdminType.SelectedValue.ToString();
            userID = cf.InitString(userID);
            userName = cf.InitString(userName);

            if (userID == "")
            {
                OK = false; msg = "请输入用户账号";
            }
            else if (userID.Length > 20)
            {
                OK = false; msg = "用户账号不得大于20字";
            }
            else if (db.IsExistInTable("select top 1 id from BS_Admin where UserID='" + userID.Replace("'", "''") + "' "))
            {
                OK = false; msg = "用户账号[" + userID + "]已存在，不允許添加";
            }

            if (OK)
            {
                if (userName == "")
                {
                    OK = false; msg = "请输入姓名";
                }
                else if (userName.Length > 20)
                {
                    OK = false; msg = "姓名不得大于20字";
                }
            }

            if (OK)
            {
                if (passWord == "")
                {
                    OK = false; msg = "请输入密码";
                }
                else if (passWord.Length > 30)
                {
                    OK = false; msg = "密码不得大于30字";
                }
                else
                {
                    passWord = cf.PasswordHash(passWord);
                }
            }

            if (OK && state != "Y" && state != "N")
            {
                OK = false; msg = "状态值设定错误";
            }

            #endregion

            if (OK)
            {
                try
                {
                    string curTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);

                    // State is written into the SQL text directly, and the check above limits it
                    // to 'Y' or 'N'; every other value is passed as a parameter.
                    string sqlText = @"insert into BS_Admin(ID,UserID,UserName,PassWord,EditDate,LoginDate,State,CreateUserID,AdminType) " +
                            " values(@ID,@UserID,@UserName,@PassWord,@EditDate,@LoginDate,'"+state+"',@CreateUserID,@AdminType) ";
                    // The command runs on db.SqlConn, which is opened here and closed on both the
                    // success path and the catch path, as there is no finally.
                    db.SqlConnOpen();
                    SqlCommand myCommand = new SqlCommand(sqlText, db.SqlConn);
                    myCommand.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.VarChar, 20));
                    myCommand.Parameters.Add(new SqlParameter("@UserID", System.Data.SqlDbType.VarChar, 20));
                    myCommand.Parameters.Add(new SqlParameter("@UserName", System.Data.SqlDbType.VarChar, 20));
                    myCommand.Parameters.Add(new SqlParameter("@PassWord", System.Data.SqlDbType.VarChar, 50));
                    myCommand.Parameters.Add(new SqlParameter("@EditDate", System.Data.SqlDbType.DateTime));
                    myCommand.Parameters.Add(new SqlParameter("@LoginDate", System.Data.SqlDbType.DateTime));
                    myCommand.Parameters.Add(new SqlParameter("@CreateUserID", System.Data.SqlDbType.VarChar, 20));
                    myCommand.Parameters.Add(new SqlParameter("@AdminType", System.Data.SqlDbType.VarChar, 10));

                    myCommand.Parameters["@ID"].Value = at.AutoNewStrID();
                    myCommand.Parameters["@UserID"].Value = userID;
                    myCommand.Parameters["@UserName"].Value = userName;
                    myCommand.Parameters["@PassWord"].Value = passWord;
                    // curTime is a string, and ADO.NET converts it to the DateTime the parameter
                    // declares.
                    myCommand.Parameters["@EditDate"].Value = curTime;
                    myCommand.Parameters["@LoginDate"].Value = "1900-01-01 00:00:00";
                    // CreateUserID is whatever GetIDByUserID returns for the literal "admin".
                    myCommand.Parameters["@CreateUserID"].Value = ar.GetIDByUserID("admin");
                    myCommand.Parameters["@AdminType"].Value = adminType;
                    myCommand.ExecuteNonQuery();
                    db.SqlConnClose();

                    LabMsg.Text = "添加用户账号成功[" + userID + "]";
                    // The form is cleared but the grid is not rebound here; Button2_Click does
                    // that when returning to the list.
                    TxtUserID.Text = "";
                    TxtUserName.Text = "";
                    TxtPassWord.Text = "";
                    DDLState.Text = "";

                }
                catch (Exception ex)
                {
                    db.SqlConnClose();
                    LabMsg.Text = "添加用户账号失败[" + userID + "]" + ex.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = msg;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

    }
}
