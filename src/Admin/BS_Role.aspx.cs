/*
 * Runs an admin page for the permission roles in BS_Role. It offers a list grid with inline
 * editing and paging, an add panel, an edit panel that also assigns menu entries, and bulk delete.
 * The menu buttons switch between three panels (PanelData, PanelAdd, PanelEdit), and the visible
 * one survives postbacks through view state. Grid actions and deletes call ShowData to query again
 * and rebind GridView1, because a grid's data source is not kept between requests. Role-to-menu
 * links in BS_RoleMapMenu are rebuilt as a whole on edit, and BS_RoleMapUser is only read, to
 * block deleting a role that is in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Text;


using System.Management;
using Elrorex.App_Code;

namespace Elrorex
{
    public partial class BS_Role : System.Web.UI.Page
    {
        ClassDatabase db = new ClassDatabase();
        CheckFunction cf = new CheckFunction();
        AccessRight ar = new AccessRight();
        AutoTransfer at = new AutoTransfer();
        /// <summary>
        /// Set on every request in Page_Load; protected so the page markup can read it.
        /// </summary>
        protected string PageIcon = "";

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. a'b
        /// becomes a''b; null becomes an empty string so callers can concatenate without a null
        /// check.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs before anything else on every request, postbacks included, so each handler
            // below runs only after this call returns.
            ar.AdminRight();
            PageIcon = ar.GetIconPath("admin");
            // Panel visibility is set only on the first load; on postbacks the panels keep
            // whatever state the last handler left in view state.
            if (!this.Page.IsPostBack)
            {
                ShowData();
                PanelData.Visible = true;
                PanelAdd.Visible = false;
                PanelEdit.Visible = false;
            }
        }

        /// <summary>
        /// Loads every role, adds a ShortComment column for display, binds GridView1 and reports
        /// the row count in LabMsg; errors are shown in LabMsg instead of being thrown.
        /// </summary>
        protected void ShowData()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                // RoleType is turned into a display label in SQL (admin, teacher, otherwise 'N'),
                // and the rows are sorted by that column and then by ID.
                sb.Append(@" select ID,RoleName,State,Comment,
                        case RoleType when 'admin' then '管理员' when 'teacher' then '教师' else 'N' end as RoleType 
                        from BS_Role order by RoleType,ID asc");

                DataTable dt = db.SqlDataTable(sb.ToString());
                if (dt.Rows.Count > 0)
                {
                    // Computed column: comments longer than 10 characters are cut to their first
                    // 10 plus an ellipsis, so a 15-character comment shows as 10 characters
                    // followed by "…"; a NULL comment becomes an empty string through
                    // DBNull.ToString().
                    dt.Columns.Add("ShortComment", System.Type.GetType("System.String"));
                    foreach (DataRow row in dt.Rows)
                    {
                        if (row[3].ToString().Length > 10)
                        {
                            row["ShortComment"] = row[3].ToString().Substring(0, 10) + "…";
                        }
                        else
                        {
                            row["ShortComment"] = row[3].ToString();
                        }
                    }

                    // No sort or filter is set on the view, so this only copies the table with its
                    // rows in the same order.
                    dt = dt.DefaultView.ToTable();

                    // The page size is applied again on every bind, so the grid follows the
                    // current AccessRight setting.
                    GridView1.PageSize = ar.GridViewPageSize();
                    GridView1.DataSource = dt;
                    GridView1.DataBind();
                    LabMsg.Text = "当前共有资料数：" + dt.Rows.Count;
                }
                else
                {
                    // DataSource is not set on this path, so the bind shows an empty grid on a
                    // postback.
                    GridView1.DataBind();
                    LabMsg.Text = "当前无资料";
                    // Every error path registers the same startup script, which switches LabMsg to
                    // its 'Danger' style on the client.
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            catch (Exception ex)
            {
                LabMsg.Text = ex.Message;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        protected void BtSearch_Click(object sender, EventArgs e)
        {
            ShowData();
        }

        /// <summary>
        /// Saves an inline edit from GridView1. The checks run in order (name, then state, then
        /// comment), each only while no earlier one has failed, so only the first failure message
        /// is shown.
        /// </summary>
        protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            GridViewRow row = GridView1.Rows[e.RowIndex];
            // The role ID comes from the grid's DataKeys, not from a visible cell, so the user
            // cannot edit it.
            string ID = GridView1.DataKeys[e.RowIndex].Value.ToString();
            string RoleName = ((TextBox)row.FindControl("TxtRoleName")).Text.ToString().Trim();
            string State = ((DropDownList)row.FindControl("DDLState")).SelectedValue.ToString();
            string Comment = ((TextBox)row.FindControl("TxtComment")).Text.ToString();

            Boolean MyFlag = true;
            string Msg = "";

            RoleName = cf.InitString(RoleName);
            if(RoleName=="")
            {
                MyFlag = false;
                Msg = "请输入权限组";
            }
            else if (RoleName.Length > 20)
            {
                MyFlag = false;
                Msg = "权限组不得大于20字";
            }
            else if (db.IsExistInTable(@"select top 1 id from BS_Role where ID<>'" + SqlText(ID) + "' and RoleName='" + SqlText(RoleName) + "' "))
            {
                MyFlag = false;
                Msg = "权限组[" + RoleName + "]重复，编辑失败";
            }


            if (MyFlag==true)
            {
                // Only 'Y' and 'N' are accepted, whatever the dropdown posted.
                if (State != "Y" && State != "N")
                {
                    MyFlag = false;
                    Msg = "状态值设定错误";
                }
            }

            if(MyFlag==true)
            {
                if(Comment == "")
                {
                    // An empty comment is stored as a single space, not as an empty string.
                    Comment = " ";
                }
                else if (Comment.Length > 200)
                {
                    MyFlag = false;
                    Msg = "备注不得大于200字";
                }
            }

            if (MyFlag == true)
            {
                try
                {
                    string CmdCode = @" update BS_Role set RoleName='" + SqlText(RoleName) + "',State='" + SqlText(State) + "',Comment='" + SqlText(Comment) + "' ";
                    CmdCode = CmdCode + " where ID='" + SqlText(ID) + "' ";

                    db.ExcuteCommandSql(CmdCode);
                    // Leaving edit mode before ShowData makes the rebound grid render read-only
                    // rows.
                    GridView1.EditIndex = -1;
                    ShowData();

                    // Set after ShowData so that it replaces the row-count message ShowData wrote.
                    LabMsg.Text = "编辑权限组成功[" + RoleName + "]";
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "编辑权限组失败[" + RoleName + "]" + ex.Message.ToString();
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }

            }
            else
            {
                LabMsg.Text = Msg;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
        {
            // The edit index alone does not redraw the row; ShowData must rebind so the edit
            // template appears.
            GridView1.EditIndex = e.NewEditIndex;
            ShowData();
        }

        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
        }

        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            GridView1.EditIndex = -1;
            ShowData();
        }

        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // As with editing, the grid has no data source on a postback, so the new page is shown
            // only after ShowData rebinds.
            GridView1.PageIndex = e.NewPageIndex;
            ShowData();
        }





        /// <summary>
        /// The Style* methods only toggle menu buttons: add mode hides edit and delete, list mode
        /// shows all three, and edit mode hides delete.
        /// </summary>
        protected void StyleAdd()
        {
            BtMenuEdit.Visible = false;
            BtDel.Visible = false;
        }

        protected void StyleList()
        {
            BtMenuAdd.Visible = true;
            BtMenuEdit.Visible = true;
            BtDel.Visible = true;
        }

        protected void StyleEdit()
        {
            BtMenuAdd.Visible = true;
            BtMenuEdit.Visible = true;
            BtDel.Visible = false;
        }

        protected void BtMenuAdd_Click(object sender, EventArgs e)
        {
            PanelAdd.Visible = true;
            PanelData.Visible = false;
            PanelEdit.Visible = false;

            StyleAdd();
        }//新增

        /// <summary>
        /// Goes back to the list and queries again, so roles added or edited in the other panels
        /// appear.
        /// </summary>
        protected void BtMenuList_Click(object sender, EventArgs e)
        {
            PanelAdd.Visible = false;
            PanelData.Visible = true;
            PanelEdit.Visible = false;

            ShowData();
            StyleList();
        }

        /// <summary>
        /// Creates a role from the add panel. It uses the same name, state and comment rules as the
        /// edits and always stores RoleType 'admin'.
        /// </summary>
        protected void BT_Add_Click(object sender, EventArgs e)
        {
            bool MyFlag = true;
            string Msg = "";

            string RoleName = TxtRoleName_Add.Text.ToString().Trim();
            string State = DDLState_Add.SelectedValue.ToString();
            string Comment = TxtComment_Add.Text.ToString().Trim();

            RoleName = cf.InitString(RoleName);
            Comment = cf.InitString(Comment);

            if (MyFlag == true)
            {
                if (RoleName == "")
                {
                    MyFlag = false;
                    Msg = "请输入权限组名称";
                }
                else if (RoleName.Length > 20)
                {
                    MyFlag = false;
                    Msg = "权限组不得大于20字";
                }
                else if (db.IsExistInTable(@"select top 1 id from Bs_Role where RoleName='" + SqlText(RoleName) + "' "))
                {
                    MyFlag = false;
                    Msg = "权限组[" + RoleName + "]已存在，不允許添加";
                }

            }

            if (MyFlag == true)
            {
                if (State != "Y" && State != "N")
                {
                    MyFlag = false;
                    Msg = "状态值设定错误";
                }
            }

            if(MyFlag==true)
            {
                if(Comment=="")
                {
                    Comment = " ";
                }
                else if (Comment.Length > 200)
                {
                    MyFlag = false;
                    Msg = "备注不得大于200字";
                }
            }

            if (MyFlag == true)
            {
                try
                {
                    StringBuilder sb1 = new StringBuilder();
                    sb1.Append(@" insert into Bs_Role(ID,RoleName,Comment,State,RoleType) ");
                    // The new primary key comes from at.AutoNewStrID(); it is formatted into the
                    // SQL without quote doubling.
                    sb1.AppendFormat(" values('{0}',", at.AutoNewStrID());
                    sb1.AppendFormat(" '{0}',", SqlText(RoleName));
                    sb1.AppendFormat(" '{0}',", SqlText(Comment));
                    sb1.AppendFormat(" '{0}',", SqlText(State));
                    sb1.Append(" 'admin')");

                    db.ExcuteCommandSql(sb1.ToString());

                    LabMsg.Text = "添加权限组成功[" + RoleName + "]";
                    // The inputs are cleared only on success, so after a failure the user can
                    // correct the values and try again.
                    DDLState_Add.Text = "";
                    TxtComment_Add.Text = "";
                    TxtRoleName_Add.Text = "";
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "添加权限组失败[" + RoleName + "]" + ex.Message.ToString();
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = Msg;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        /// <summary>
        /// Switches to the edit panel for exactly one role checked on the current grid page, and
        /// builds the menu tree for assigning menus to it.
        /// </summary>
        protected void BtMenuEdit_Click(object sender, EventArgs e)
        {
            int k = 0;
            int m=0;
            for (int i = 0; i < GridView1.Rows.Count; i++)
            {
                CheckBox cb = (CheckBox)GridView1.Rows[i].Cells[0].FindControl("CheckSelect");

                if (cb.Checked)
                {
                    // m keeps the index of the last checked row; it is used only when k shows that
                    // exactly one row is checked.
                    m = i;
                    k++;
                }
            }

            if (k == 0)
            {
                LabMsg.Text = "请勾选需要修改的数据";
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
            else if (k == 1)
            {
                string ID = GridView1.DataKeys[m].Value.ToString();
                TxtID_Edit.Text = ID;

                PanelData.Visible = false;
                PanelAdd.Visible = false;
                PanelEdit.Visible = true;

                // Row 0 is read without a count check, so the code expects the ID from DataKeys to
                // still exist. Column indexes 1 to 4 are RoleName, Comment, State and RoleType,
                // with a NULL RoleType read as 'N'.
                DataTable dt = db.SqlDataTable(@"select ID,RoleName,Comment,State,
                        ISNULL(RoleType,'N') as RoleType 
                        from BS_Role where ID='" + SqlText(ID) + "' ");
                TxtRoleName_Edit.Text = dt.Rows[0][1].ToString();
                TxtComment_Edit.Text = dt.Rows[0][2].ToString();
                DDLState_Edit.SelectedValue = dt.Rows[0][3].ToString();


                StyleEdit();

                StringBuilder sbx = new StringBuilder();
                // The role's RoleType picks the menus whose PageType matches ({0}), and the role
                // ID ({1}) limits the join. HaveSonLevel is '1' exactly when a BS_RoleMapMenu row
                // links that menu to this role.
                sbx.AppendFormat(@"
                select M.ID,M.LevelID,M.ParentID,M.PageName,M.OrderSeqID,M.PageIco,case ISNULL(R.ID,'0') when '0' then '0' else '1' end as HaveSonLevel
                from BS_Menu M left join BS_RoleMapMenu R on M.ID=R.MenuID and R.RoleID='{1}'
                where M.PageType='{0}' order by M.LevelID,M.OrderSeqID ", SqlText(dt.Rows[0][4].ToString()), SqlText(ID));


                dt = db.SqlDataTable(sbx.ToString());
                // dt2 is a flattened three-level tree built depth first: each level-1 menu, then
                // each of its level-2 children, then their level-3 children, in query order
                // (LevelID, OrderSeqID). A menu with any other level or an unmatched ParentID is
                // not listed.
                DataTable dt2 = new DataTable();
                dt2.Columns.Add("ID", System.Type.GetType("System.String"));
                dt2.Columns.Add("IsChecked", System.Type.GetType("System.String"));
                dt2.Columns.Add("PageIco", System.Type.GetType("System.String"));
                dt2.Columns.Add("PageName", System.Type.GetType("System.String"));
                foreach (DataRow row1 in dt.Rows)
                {
                    if (row1["LevelID"].ToString() == "1")
                    {
                        DataRow row2 = dt2.NewRow();
                        row2["ID"] = row1["ID"].ToString();

                        // An empty PageIco falls back to a default icon class; otherwise the
                        // stored class name is wrapped in an <i> tag.
                        if (string.IsNullOrEmpty(row1["PageIco"].ToString()))
                        {
                            row2["PageIco"] = string.Format(@"<i class=""icon-double-angle-right""></i>");
                        }
                        else
                        {
                            row2["PageIco"] = string.Format(@"<i class=""{0}""></i>", row1["PageIco"].ToString());
                        }
                        // IsChecked is stored as the text "true" or "false", taken from whether
                        // the role already has this menu.
                        row2["IsChecked"] = row1["HaveSonLevel"].ToString() == "1" ? "true" : "false";
                        row2["PageName"] = string.Format(@"<h5 class=""text-primary""><b>{0}</b></h5>", row1["PageName"].ToString());
                        dt2.Rows.Add(row2);

                        foreach (DataRow row3 in dt.Rows)
                        {
                            // Each level-2 match scans the whole table again for its children, so
                            // the work grows with the cube of the menu count.
                            if (row3["LevelID"].ToString() == "2" & row3["ParentID"].ToString() == row1["ID"].ToString())
                            {
                                DataRow row4 = dt2.NewRow();
                                row4["ID"] = row3["ID"].ToString();

                                if (string.IsNullOrEmpty(row3["PageIco"].ToString()))
                                {
                                    row4["PageIco"] = string.Format(@"<i class=""icon-double-angle-right""></i>");
                                }
                                else
                                {
                                    row4["PageIco"] = string.Format(@"<i class=""{0}""></i>", row3["PageIco"].ToString());
                                }
                                row4["IsChecked"] = row3["HaveSonLevel"].ToString() == "1" ? "true" : "false";
                                // Deeper levels are marked only by leading &nbsp; indentation and
                                // a tree marker in the name HTML.
                                row4["PageName"] = string.Format(@"&nbsp; <i class=""tree""></i><span class=""text-success"">-{0}</span>", row3["PageName"].ToString());
                                dt2.Rows.Add(row4);

                                foreach (DataRow row5 in dt.Rows)
                                {
                                    if (row5["LevelID"].ToString() == "3" & row5["ParentID"].ToString() == row3["ID"].ToString())
                                    {
                                        DataRow row6 = dt2.NewRow();
                                        row6["ID"] = row5["ID"].ToString();

                                        if (string.IsNullOrEmpty(row5["PageIco"].ToString()))
                                        {
                                            row6["PageIco"] = string.Format(@"<i class=""icon-double-angle-right""></i>", row5["LevelID"].ToString());
                                        }
                                        else
                                        {
                                            row6["PageIco"] = string.Format(@"<i class=""{0}""></i>", row5["PageIco"].ToString(), row5["LevelID"].ToString());
                                        }
                                        row6["IsChecked"] = row5["HaveSonLevel"].ToString() == "1" ? "true" : "false";
                                        // The level-3 name is joined as a string, not through
                                        // string.Format, and has no colour class, unlike levels 1
                                        // and 2.
                                        row6["PageName"] = "&nbsp; &nbsp; &nbsp; <i class=\"tree\">-</i> " + row5["PageName"].ToString();
                                        dt2.Rows.Add(row6);
                                    }
                                }//foreach 5
                            }
                        }//foreach 3
                    }
                }//foreach 1

                GridView2.DataSource = dt2;
                GridView2.DataBind();
            }
            else
            {
                LabMsg.Text = "修改时只允许选择一笔资料";
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }//转为修改权限组

        /// <summary>
        /// Saves the edit panel. It validates as RowUpdating does but checks duplicates with SQL
        /// parameters, then replaces the role's menu links with the menus checked in GridView2.
        /// </summary>
        protected void BT_Edit_Click(object sender, EventArgs e)
        {
            // The ID comes from TxtID_Edit, which BtMenuEdit_Click filled; the edit panel is
            // reached only through that handler.
            string MyID = TxtID_Edit.Text.ToString();
            string RoleName = TxtRoleName_Edit.Text.Trim();
            string Comment = TxtComment_Edit.Text.Trim();
            string State = DDLState_Edit.SelectedValue.ToString();


            Boolean MyFlag = true;
            string Msg = "";


            RoleName = cf.InitString(RoleName);
            Comment = cf.InitString(Comment);

            if (MyFlag == true)
            {
                if (RoleName == "")
                {
                    MyFlag = false;
                    Msg = "请输入权限组";
                }
                else if (RoleName.Length > 20)
                {
                    MyFlag = false;
                    Msg = "权限组不得大于20字";
                }
                else if (db.IsExistInTable("select top 1 id from BS_Role where ID<>@ID and RoleName=@RoleName ",
                    new SqlParameter("@ID", MyID), new SqlParameter("@RoleName", RoleName)))
                {
                    MyFlag = false;
                    Msg = "权限组[" + RoleName + "]重复，编辑失败";
                }
            }//RoleName

            if (MyFlag == true)
            {
                if (State != "Y" && State != "N")
                {
                    MyFlag = false;
                    Msg = "状态值设定错误";
                }
            }

            if(MyFlag==true)
            {
                if(Comment=="")
                {
                    Comment = " ";
                }
                else if (Comment.Length > 200)
                {
                    MyFlag = false;
                    Msg = "备注不得大于200字";
                }
            }


            if (MyFlag == true)
            {
                int k = 0;
                List<string> MyMenuIDs = new List<string>();
                for (int i = 0; i < GridView2.Rows.Count; i++)
                {
                    CheckBox cb = (CheckBox)GridView2.Rows[i].Cells[0].FindControl("CheckSelect");
                    // GridView2 DataKeys hold the menu IDs that BtMenuEdit_Click put in dt2's ID
                    // column.
                    string MapID = GridView2.DataKeys[i].Value.ToString();
                    if (cb.Checked)
                    {
                        k++;
                        MyMenuIDs.Add(MapID);
                    }
                }


                try
                {
                    string CmdCode = @" update BS_Role set RoleName='" + SqlText(RoleName) + "',Comment='" + SqlText(Comment) + "',State='" + SqlText(State) + "' where ID='" + SqlText(MyID) + "' ";
                    db.ExcuteCommandSql(CmdCode);
                    
                    //先清除再添加功能菜单
                    CmdCode = @"Delete from BS_RoleMapMenu where RoleID='" + SqlText(MyID) + "'";
                    db.ExcuteCommandSql(CmdCode);

                    StringBuilder sbx = new StringBuilder();
                    foreach (string eachstr in MyMenuIDs)
                    {
                        // Empty keys are skipped; each insert gets its own generated ID and runs
                        // as a single command.
                        if (eachstr != "")
                        {
                            sbx.Append(@"Insert Into BS_RoleMapMenu(ID,RoleID,MenuID)");
                            sbx.AppendFormat(@" Values('{0}','{1}','{2}') ", at.AutoNewStrID(), SqlText(MyID), SqlText(eachstr));
                            db.ExcuteCommandSql(sbx.ToString());
                            // The builder is cleared after each command so the next insert does
                            // not send the previous statement again.
                            sbx.Clear();
                        }
                    }

                    LabMsg.Text = "编辑权限组成功[" + RoleName + "]";
                }
                catch (Exception ex)
                {
                    MyFlag = false;
                    Msg = "编辑权限组失败[" + RoleName + "]" + ex.Message.ToString();
                }

                // Only a failure changes LabMsg here; on success the message set inside the try
                // block stays.
                if (MyFlag == false)
                {
                    LabMsg.Text = Msg;
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = Msg;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        /// <summary>
        /// Deletes every checked role on the current grid page, but only if none of them is linked
        /// to a user in BS_RoleMapUser.
        /// </summary>
        protected void BtMenuDel_Click(object sender, EventArgs e)
        {
            bool MyFlag = true;
            string MyMsg = "";

            int j = 0;
            List<string> MyIDs = new List<string>();

            string CmdCode = "";

            for (int i = 0; i < GridView1.Rows.Count; i++)
            {
                GridViewRow row1 = GridView1.Rows[i];
                CheckBox cb = (CheckBox)GridView1.Rows[i].Cells[0].FindControl("CheckSelect");
                string MyID = GridView1.DataKeys[i].Value.ToString();
                // Built for every row but used only in the in-use message, combining cell 1's text
                // with the role-name label.
                string MyType = row1.Cells[1].Text.ToString() + "-" + ((Label)row1.Cells[2].FindControl("LabRoleName")).Text.ToString();
                if (cb.Checked)
                {
                    CmdCode = "select top 1 RoleType from BS_RoleMapUser where RoleID='" + SqlText(MyID) + "' ";
                    // The first checked role found in use stops the loop with break. Nothing has
                    // been deleted at that point, so one in-use role cancels the whole batch.
                    if (db.IsExistInTable(CmdCode))
                    {
                        //该权限组已被应用到系统用戶，不允许删除
                        MyFlag = false;
                        MyMsg = "删除权限组失败[" + MyType + "],已应用到用户";
                        break;
                    }
                    else
                    {
                        j++;
                        MyIDs.Add(MyID);
                    }
                }
            }//foreach

            if (MyFlag == true)
            {
                if (j == 0)
                {
                    MyFlag = false;
                    MyMsg = "请勾选需要删除的数据";
                }
                else
                {
                    try
                    {
                        // For each role, its menu links are deleted before the role row, so no
                        // BS_RoleMapMenu row is left pointing at a removed role.
                        foreach (string each in MyIDs)
                        {
                            if (each != "")
                            {
                                //先授权清除操作
                                CmdCode = @"Delete from BS_RoleMapMenu where RoleID='" + SqlText(each) + "' ";
                                db.ExcuteCommandSql(CmdCode);

                                //再删除标的数据
                                CmdCode = @"Delete from BS_Role where ID='" + SqlText(each) + "' ";
                                db.ExcuteCommandSql(CmdCode);
                            }
                        }

                        // Rebinds after deleting so the removed roles leave the grid, then the
                        // success message with count j replaces ShowData's count message.
                        ShowData();

                        MyMsg = "删除[" + j + "]笔数据成功";
                    }
                    catch (Exception ex)
                    {
                        MyFlag = false;
                        MyMsg = "删除数据失败[" + j + "]" + ex.Message.ToString();
                    }
                }
            }

            if (MyFlag == true)
            {
                LabMsg.Text = MyMsg;
                // Success uses the 'Info' style; every failure path below uses 'Danger'.
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Info')", true);
            }
            else
            {
                LabMsg.Text = MyMsg;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
            this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "$(this).dialog('close')", true);
        }
    }

}
