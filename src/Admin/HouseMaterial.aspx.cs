/*
 * Lets an administrator list, add, edit and delete decoration materials in table HouseMaterial,
 * each with a name and a Y/N state. It follows the same flow as the other pages here: Page_Load
 * checks admin rights each time and binds only on first load, and grid events set EditIndex or
 * PageIndex and then call ShowData. The add and edit paths pass their values as SqlParameter
 * objects rather than putting them into the SQL text. Delete removes the row directly, without
 * first checking for records that refer to it.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Elrorex.App_Code;

namespace Elrorex
{
    public class HouseMaterial : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Label LabMsg;
        protected System.Web.UI.WebControls.Button Button2;
        protected System.Web.UI.WebControls.Button Button1;
        protected System.Web.UI.WebControls.Panel PanelAdd;
        protected System.Web.UI.WebControls.TextBox TxtGradeName;
        protected System.Web.UI.WebControls.DropDownList DDLState;
        protected System.Web.UI.WebControls.Button BT_Add;
        protected System.Web.UI.WebControls.Panel PanelData;
        protected System.Web.UI.WebControls.GridView GridView1;

        ClassDatabase db = new ClassDatabase();
        CheckFunction cf = new CheckFunction();
        AccessRight ar = new AccessRight();
        AutoTransfer at = new AutoTransfer();
        protected string PageIcon = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            //检测管理员权限
            ar.AdminRight();
            PageIcon = ar.GetIconPath("admin");
            // Binding only when the request is not a postback keeps view state; the handlers
            // rebind whenever the grid's state changes.
            if (!Page.IsPostBack)
            {
                ShowData();
                PanelData.Visible = true;
                PanelAdd.Visible = false;
            }
        }

        /// <summary>
        /// Loads every material into GridView1 and reports the count in LabMsg. On an empty table
        /// it binds with no DataSource set, so the grid renders empty. Any exception is written to
        /// LabMsg in the danger style.
        /// </summary>
        protected void ShowData()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(" select HouseMaterialID,HouseMaterialName,State from HouseMaterial ");
                DataTable myDataTable = db.SqlDataTable(sb.ToString());
                if (myDataTable.Rows.Count > 0)
                {
                    GridView1.PageSize = ar.GridViewPageSize();
                    GridView1.DataSource = myDataTable;
                    GridView1.DataBind();
                    LabMsg.Text = "当前共有资料数：" + myDataTable.Rows.Count;
                }
                else
                {
                    GridView1.DataBind();
                    LabMsg.Text = "当前无资料，请添加";
                }
            }
            catch (Exception eMsg)
            {
                LabMsg.Text = eMsg.Message;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        /// <summary>
        /// Saves an inline edit of a material: key from DataKeys, name from the edit TextBox in
        /// Cells[0], and state from the DDLState list in the row.
        /// </summary>
        protected void GridView1_RowUpdating(object sender, System.Web.UI.WebControls.GridViewUpdateEventArgs e)
        {
            System.Web.UI.WebControls.GridViewRow gr = GridView1.Rows[e.RowIndex];
            string intID = GridView1.DataKeys[e.RowIndex].Value.ToString();
            string MaterialName = ((System.Web.UI.WebControls.TextBox)(gr.Cells[0].Controls[0])).Text.ToString().Trim();
            string myState = ((System.Web.UI.WebControls.DropDownList)gr.FindControl("DDLState")).SelectedValue.ToString();
            //检查资料正确性
            bool bSuccess = true;
            string strMsg = "";
            MaterialName = cf.InitString(MaterialName);
            // Checks stop at the first failure: empty name after cf.InitString, name over 20
            // characters, then a parameterized query for another row with the same name. @ID
            // excludes the row being edited, so saving it unchanged is not a duplicate.
            if (MaterialName == "")
            { bSuccess = false; strMsg = "请输入装修建材"; }
            else if (MaterialName.Length > 20)
            { bSuccess = false; strMsg = "装修建材不得大于20字"; }
            else if (db.IsExistInTable("select top 1 HouseMaterialID from HouseMaterial where HouseMaterialID<>@ID and HouseMaterialName=@Name ",
                new SqlParameter("@ID", intID), new SqlParameter("@Name", MaterialName)))
            { bSuccess = false; strMsg = "装修建材[" + MaterialName + "]重复，编辑失败"; }
            // The state must be exactly "Y" or "N", and it is checked only after the name checks
            // pass.
            if (bSuccess && myState != "Y" && myState != "N")
            { bSuccess = false; strMsg = "状态值设定错误"; }
            //写进数据库
            if (bSuccess)
            {
                try
                {
                    //编辑资料
                    string str = " update HouseMaterial set HouseMaterialName=@Name,State=@State where HouseMaterialID=@ID ";
                    db.ExcuteCommandSql(str, new SqlParameter("@Name", MaterialName), new SqlParameter("@State", myState), new SqlParameter("@ID", intID));
                    // Leaving edit mode and then rebinding shows the row read-only again; the
                    // success message comes after ShowData so it replaces the count.
                    GridView1.EditIndex = -1;
                    ShowData();
                    LabMsg.Text = "编辑装修建材成功[" + MaterialName + "]";
                }
                catch (Exception eMsg)
                {
                    LabMsg.Text = "编辑装修建材失败[" + MaterialName + "]" + eMsg.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = strMsg;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        protected void GridView1_RowEditing(object sender, System.Web.UI.WebControls.GridViewEditEventArgs e)
        {
            GridView1.EditIndex = e.NewEditIndex;
            ShowData();
        }

        /// <summary>
        /// Each displayed data row's delete link in Cells[3] gets a confirm prompt naming the
        /// material from Cells[0]; Cancel stops the postback. Rows being edited match neither
        /// Normal nor Alternate and are skipped.
        /// </summary>
        protected void GridView1_RowDataBound(object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
        {
            if (e.Row.RowType == System.Web.UI.WebControls.DataControlRowType.DataRow)
            {
                if (e.Row.RowState == System.Web.UI.WebControls.DataControlRowState.Normal || e.Row.RowState == System.Web.UI.WebControls.DataControlRowState.Alternate)
                {
                    ((System.Web.UI.WebControls.LinkButton)(e.Row.Cells[3].Controls[0])).Attributes.Add("onclick", "javascript:return confirm('你确认要删除装修建材\"" + e.Row.Cells[0].Text + "\"吗?')");
                }
            }
        }

        /// <summary>
        /// Deletes the material by its key and rebinds. Unlike the follow-type and stage pages, it
        /// checks no dependent records. Success shows the Info style; an exception shows the Danger
        /// style with the row's name.
        /// </summary>
        protected void GridView1_RowDeleting(object sender, System.Web.UI.WebControls.GridViewDeleteEventArgs e)
        {
            bool bSuccess = true; ;
            string strMsg = "";
            string intID = GridView1.DataKeys[e.RowIndex].Value.ToString();
            try
            {
                if (bSuccess)
                {
                    //删除主资料
                    string sql = " delete from HouseMaterial where HouseMaterialID='" + intID + "' ";
                    db.ExcuteCommandSql(sql);
                    // The name is captured before ShowData rebinds the grid, while the row at this
                    // index is still the one deleted.
                    string MaterialName = GridView1.Rows[e.RowIndex].Cells[0].Text.ToString();
                    GridView1.EditIndex = -1;
                    ShowData();
                    strMsg = "刪除一个装修建材成功[" + MaterialName + "]";
                }
            }
            catch
            { bSuccess = false; strMsg = "刪除一个装修建材失败[" + GridView1.Rows[e.RowIndex].Cells[0].Text.ToString() + "]"; }
            //返回删除信息
            if (bSuccess)
            {
                LabMsg.Text = strMsg;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Info')", true);
            }
            else
            {
                LabMsg.Text = strMsg;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        /// <summary>
        /// Drops the pending edit by setting EditIndex to -1 and rebinding.
        /// </summary>
        protected void GridView1_RowCancelingEdit(object sender, System.Web.UI.WebControls.GridViewCancelEditEventArgs e)
        {
            GridView1.EditIndex = -1;
            ShowData();
        }
        /// <summary>
        /// The grid holds no data between requests, so the page change needs a rebind to take
        /// effect.
        /// </summary>
        protected void GridView1_PageIndexChanging(object sender, System.Web.UI.WebControls.GridViewPageEventArgs e)
        {
            GridView1.PageIndex = e.NewPageIndex;
            ShowData();
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            PanelAdd.Visible = true;
            PanelData.Visible = false;
        }

        /// <summary>
        /// Going back to the list rebinds the grid, which is when newly added materials first show.
        /// </summary>
        protected void Button2_Click(object sender, EventArgs e)
        {
            PanelAdd.Visible = false;
            PanelData.Visible = true;
            ShowData();
        }

        /// <summary>
        /// Adds a material with the same checks as RowUpdating, except that the duplicate query
        /// compares against every row. The insert binds the ID from at.AutoNewStrID and
        /// CreateUserID from ar.GetIDByUserID("admin") as parameters. On success the inputs are
        /// cleared but the grid is not rebound.
        /// </summary>
        protected void BT_Add_Click(object sender, System.EventArgs e)
        {
            //检查资料正确性
            bool bSuccess = true;
            string strMsg = "";
            string MaterialName = TxtGradeName.Text.ToString();
            string myState = DDLState.Text.ToString();
            MaterialName = cf.InitString(MaterialName);
            if (MaterialName == "")
            { bSuccess = false; strMsg = "请输入装修建材"; }
            else if (MaterialName.Length > 20)
            { bSuccess = false; strMsg = "装修建材不得大于20字"; }
            else if (db.IsExistInTable("select top 1 HouseMaterialID from HouseMaterial where HouseMaterialName=@Name ", new SqlParameter("@Name", MaterialName)))
            { bSuccess = false; strMsg = "装修建材[" + MaterialName + "]已存在，不允许添加"; }
            if (bSuccess && myState != "Y" && myState != "N")
            { bSuccess = false; strMsg = "状态值设定错误"; }
            //写进数据库
            if (bSuccess)
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(@" insert into HouseMaterial(HouseMaterialID,HouseMaterialName,State,CreateUserID) 
                                    values(@ID,@Name,@State,@CreateUserID) ");
                    db.ExcuteCommandSql(sb.ToString(), new SqlParameter("@ID", at.AutoNewStrID()), new SqlParameter("@Name", MaterialName),
                                    new SqlParameter("@State", myState), new SqlParameter("@CreateUserID", ar.GetIDByUserID("admin")));
                    LabMsg.Text = "添加装修建材成功[" + MaterialName + "]";
                    TxtGradeName.Text = "";
                    DDLState.Text = "";
                }
                catch (Exception eMsg)
                {
                    LabMsg.Text = "添加装修建材失败[" + MaterialName + "]" + eMsg.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = strMsg;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
    }
}
