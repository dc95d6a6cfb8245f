/*
 * Manages the CustomerType table, which carries a TypeAttribute besides TypeName and State,
 * through an editable, paged GridView1 and an add panel. ShowData queries again and rebinds after
 * each grid action, and adds a display column that turns 'normal' and 'safe' into labels. Edit and
 * add check the name (non-empty after InitString, at most 20 characters, unique) and require State
 * Y or N. Both write the attribute exactly as chosen in its drop-down list. Deleting is refused
 * while an active Customer row uses the type through CustTypeID.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using System.Security.Cryptography;

namespace Elrorex
{
    public partial class CustomerType : System.Web.UI.Page
    {
        private App_Code.ClassDatabase db = new App_Code.ClassDatabase();
        private App_Code.CheckFunction cf = new App_Code.CheckFunction();
        private App_Code.AccessRight ar = new App_Code.AccessRight();
        private App_Code.AutoTransfer at = new App_Code.AutoTransfer();
        protected string PageIcon = "";
        
        protected void Page_Load(object sender, EventArgs e)
        {
            ar.AdminRight();
            PageIcon = ar.GetIconPath("admin");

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
              StringBuilder myQuery = new StringBuilder();
              // TypeAttributeName is computed only for display. 'normal' and 'safe' get their own
              // labels, and any other value, NULL included, falls to the CASE's else label; the
              // raw TypeAttribute is selected as well.
              myQuery.Append(" select CustomerTypeID,TypeName,State,TypeAttribute,\r\n"
                            +"            (case TypeAttribute when 'normal' then '普通' when 'safe' then '封存' else '未知属性' end) as TypeAttributeName from CustomerType ");
                        
                DataTable dt = db.SqlDataTable(myQuery.ToString());
                if (dt.Rows.Count > 0)
                {

                    GridView1.PageSize = ar.GridViewPageSize();
                    GridView1.DataSource = dt;
                    GridView1.DataBind();

                    // The count message here gets an extra note appended; other handlers replace
                    // it by setting LabMsg after ShowData.
                    LabMsg.Text = "当前共有资料数：" + dt.Rows.Count+ " (属性为封存的客户仅管理员可修改类别)";
                }
                else
                {
                    // Without a DataSource this bind empties the grid.
                    GridView1.DataBind();
                    LabMsg.Text = "当前无资料，请添加";
                }
            }
            catch (Exception ex)
            {
                LabMsg.Text = ex.Message;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
        protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            GridViewRow rw = GridView1.Rows[e.RowIndex];
            string ID = GridView1.DataKeys[e.RowIndex].Value.ToString();

            // Edit-row controls are found by position for the name (cell 0, first control) and by
            // ID for DDLState and DDLTypeAttribute, so column order and template IDs must stay in
            // step with this code.
            TextBox txtName = (TextBox)rw.Cells[0].Controls[0];
            string typeName = txtName.Text.ToString().Trim();

            DropDownList DDLstate = (DropDownList)rw.FindControl("DDLState");
            string state = DDLstate.SelectedValue.ToString();

            DropDownList DDLtypeAttribute = (DropDownList)rw.FindControl("DDLTypeAttribute");
            // Unlike state, the attribute is not compared to a fixed set here; whatever value the
            // list posts goes into the update.
            string typeAttribute = DDLtypeAttribute.SelectedValue.ToString();

            bool goOn = true;
            string strInfo = "";

            typeName = cf.InitString(typeName);

            // The checks run as an else-if chain, so only the first failing name rule is reported,
            // and an empty name never reaches the database.
            if (typeName == "")
            {
                goOn = false;
                strInfo = "请输入客户类型";
            }
            else if (typeName.Length > 20)
            {
                goOn = false;
                strInfo = "客户类型不得大于20字";
            }
            else if (db.IsExistInTable("select top 1 CustomerTypeID from CustomerType where CustomerTypeID<>'" + ID + "' and TypeName='" + typeName + "' "))
            {
                // Matches only rows with a different CustomerTypeID, so keeping a type's current
                // name is not a duplicate.
                goOn = false;
                strInfo = "客户类型[" + typeName + "]重复，编辑失败";
            }

            if (goOn && (state != "Y" && state != "N"))
            {
                goOn = false;
                strInfo = "状态值设定错误";
            }


            if (goOn)
            {
                try
                {
                    string myQuery = " update CustomerType set TypeName='" + typeName + "',State='" + state + "',TypeAttribute='"+typeAttribute+"' " +
                                  " where CustomerTypeID='" + ID + "' ";
                    db.ExcuteCommandSql(myQuery);

                    // Edit mode is closed before ShowData, and the success text is set after it
                    // because ShowData writes its own count message.
                    GridView1.EditIndex = -1;

                    ShowData();

                    LabMsg.Text = "编辑客户类型成功[" + typeName + "]";
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "编辑客户类型失败[" + typeName + "]" + ex.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = strInfo;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
        protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
        {
            // ShowData must follow so the row at the new EditIndex is rendered again with its edit
            // controls.
            GridView1.EditIndex = e.NewEditIndex;


            ShowData();
        }
        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // The delete LinkButton is the first control of cell 4. Rows in edit mode carry
                // the Edit flag, fail this test and get no prompt.
                if (e.Row.RowState == DataControlRowState.Normal || e.Row.RowState == DataControlRowState.Alternate)
                {
                    ((LinkButton)e.Row.Cells[4].Controls[0]).Attributes.Add("onclick", "javascript:return confirm('你确认要删除客户类型\"" + e.Row.Cells[0].Text + "\"吗?')");
                }
            }
        }
        protected void GridView1_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            bool goOn = true;
            string strInfo = "";

            string ID = GridView1.DataKeys[e.RowIndex].Value.ToString();

            try
            {
                // A type stays in use, and cannot be deleted, while any Customer row with State
                // 'Y' points at it through CustTypeID.
                string myQuery = " select top 1 CustomerID from Customer where CustTypeID='" + ID + "' and State='Y' ";

                if (db.IsExistInTable(myQuery))
                {
                    goOn = false;
                    strInfo = "刪除一个客户类型失败[" + GridView1.Rows[e.RowIndex].Cells[0].Text.ToString() + "],其下有客户资料";
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }

                if (goOn)
                {
                    myQuery = " delete from CustomerType where CustomerTypeID='" + ID + "' ";

                    db.ExcuteCommandSql(myQuery);

                    // Taken from the grid before ShowData rebinds it; after the rebind, the row at
                    // e.RowIndex is no longer the deleted one.
                    string typeName = GridView1.Rows[e.RowIndex].Cells[0].Text.ToString();

                    GridView1.EditIndex = -1;

                    ShowData();

                    strInfo = "刪除一个客户类型成功[" + typeName + "]";
                }
            }
            catch
            {
                // Any exception from the check or the delete is reported without its message, with
                // the Danger style.
                goOn = false;
                strInfo = "刪除一个客户类型失败[" + GridView1.Rows[e.RowIndex].Cells[0].Text.ToString() + "]";
            }

            // strInfo already holds the right text for each outcome; goOn only chooses the client
            // style.
            if (goOn)
            {
                LabMsg.Text = strInfo;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Info')", true);
            }
            else
            {
                LabMsg.Text = strInfo;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            GridView1.EditIndex = -1;

            ShowData();
        }

        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // Set the page before ShowData so the rebind shows the requested page.
            GridView1.PageIndex = e.NewPageIndex;

            ShowData();
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            PanelAdd.Visible = true;
            PanelData.Visible = false;
        }

        /// <summary>
        /// Rebinding on the way back makes newly added types appear in the list.
        /// </summary>
        protected void Button2_Click(object sender, EventArgs e)
        {
            PanelAdd.Visible = false;
            PanelData.Visible = true;

            ShowData();
        }

        protected void BT_Add_Click(object sender, EventArgs e)
        {
            bool goOn = true;
            string strInfo = "";

            string typeName = TxtGradeName.Text.ToString();
            // Here both lists are read through SelectedValue, and only state is checked against Y
            // and N.
            string state=DDLState.SelectedValue.ToString();
            string typeAttribute = DDLAttribute.SelectedValue.ToString();

            typeName = cf.InitString(typeName);

            if (typeName == "")
            {
                goOn = false;
                strInfo = "请输入客户类型";
            }
            else if (typeName.Length > 20)
            {
                goOn = false;
                strInfo = "客户类型不得大于20字";
            }
            else if (db.IsExistInTable("select top 1 CustomerTypeID from CustomerType where TypeName='" + typeName + "' "))
            {
                goOn = false;
                strInfo = "客户类型[" + typeName + "]已存在，不允许添加";
            }

            if(goOn && (state!="Y" && state!="N"))
            {
                goOn = false;
                strInfo = "状态值设定错误";
            }

            if (goOn)
            {
                try
                {

                    StringBuilder myQuery = new StringBuilder();
                    // The AutoNewStrID value is placed in the SQL unquoted, unlike the other
                    // values, and CreateUserID comes from GetIDByUserID with the fixed argument
                    // "admin".
                    myQuery.AppendFormat(" insert into CustomerType(CustomerTypeID,TypeName,State,CreateUserID,TypeAttribute) \r\n"
                                    + " values({0},'{1}','{2}','{3}','{4}') ",at.AutoNewStrID(),typeName, state, ar.GetIDByUserID("admin"),typeAttribute);
                    
                    db.ExcuteCommandSql(myQuery.ToString());

                    LabMsg.Text = "添加客户类型成功[" + typeName + "]";

                    // Only TxtGradeName and DDLState are cleared after a successful insert;
                    // DDLAttribute keeps its selection for the next entry.
                    TxtGradeName.Text = "";
                    DDLState.Text = "";
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "添加客户类型失败[" + typeName + "]" + ex.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = strInfo;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

    }
}
