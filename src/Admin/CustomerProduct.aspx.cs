/*
 * Maintains the CustomerProduct table (CustomerProductID, ProductName, State) from one page. A
 * paged GridView1 handles listing, in-place editing and deleting, and a separate add panel is
 * toggled by Button1 and Button2. ShowData is the single place that queries and binds, and the
 * grid handlers adjust EditIndex or PageIndex before calling it. On both edit and add, names are
 * limited to 20 characters after InitString and must be unique, and State must be Y or N. A
 * product cannot be deleted while an active Customer row references it through CustProductID.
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
    public partial class CustomerProduct : System.Web.UI.Page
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

        /// <summary>
        /// Shared by every handler that needs fresh rows. The query has no ORDER BY, so the
        /// database decides the row order and which row sits behind a given grid index.
        /// </summary>
        protected void ShowData()
        {
            try
            {
              StringBuilder myQuery = new StringBuilder();
              myQuery.Append(" select CustomerProductID,ProductName,State from CustomerProduct ");
                        
                DataTable dt = db.SqlDataTable(myQuery.ToString());
                if (dt.Rows.Count > 0)
                {

                    // PageSize is reapplied on each bind that has rows; with 25 rows and a page
                    // size of 10 there are three pages, and PageIndex 2 holds rows 21 to 25.
                    GridView1.PageSize = ar.GridViewPageSize();
                    GridView1.DataSource = dt;
                    GridView1.DataBind();

                    LabMsg.Text = "当前共有资料数：" + dt.Rows.Count;
                }
                else
                {
                    GridView1.DataBind();
                    LabMsg.Text = "当前无资料，请添加";
                }
            }
            catch (Exception ex)
            {
                // A failed query skips the bind and shows the exception text in LabMsg with the
                // Danger style call.
                LabMsg.Text = ex.Message;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
        protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            GridViewRow rw = GridView1.Rows[e.RowIndex];
            string ID = GridView1.DataKeys[e.RowIndex].Value.ToString();

            // Cell 0 of the edit row must hold a TextBox as its first control, and the row must
            // contain a control named DDLState; a change in the grid's column layout breaks these
            // casts.
            TextBox txtName = (TextBox)rw.Cells[0].Controls[0];
            string productName = txtName.Text.ToString().Trim();

            DropDownList DDLstate = (DropDownList)rw.FindControl("DDLState");
            string state = DDLstate.SelectedValue.ToString();

            bool goOn = true;
            string strInfo = "";

            // InitString runs on the trimmed name before the checks, so length and uniqueness are
            // judged on the value that gets stored.
            productName = cf.InitString(productName);

            if (productName == "")
            {
                goOn = false;
                strInfo = "请输入意向产品";
            }
            else if (productName.Length > 20)
            {
                goOn = false;
                strInfo = "意向产品不得大于20字";
            }
            else if (db.IsExistInTable("select top 1 CustomerProductID from CustomerProduct where CustomerProductID<>'" + ID + "' and ProductName='" + productName + "' "))
            {
                // It counts as a duplicate only when another CustomerProductID has this name, so
                // saving a row with its own unchanged name passes.
                goOn = false;
                strInfo = "意向产品[" + productName + "]重复，编辑失败";
            }

            // Checked only after the name passed, so the first failing rule decides the message.
            if (goOn && (state != "Y" && state != "N"))
            {
                goOn = false;
                strInfo = "状态值设定错误";
            }


            if (goOn)
            {
                try
                {
                    string myQuery = " update CustomerProduct set ProductName='" + productName + "',State='" + state + "' " +
                                  " where CustomerProductID='" + ID + "' ";
                    db.ExcuteCommandSql(myQuery);

                    GridView1.EditIndex = -1;

                    ShowData();

                    LabMsg.Text = "编辑意向产品成功[" + productName + "]";
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "编辑意向产品失败[" + productName + "]" + ex.Message.ToString();
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                // On failure the grid is left as it is, with the row still in edit mode for
                // correction.
                LabMsg.Text = strInfo;
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
        /// <summary>
        /// The rebind is what renders the edit controls for the new EditIndex; without it the row
        /// would stay in read mode until the next bind.
        /// </summary>
        protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
        {
            GridView1.EditIndex = e.NewEditIndex;


            ShowData();
        }
        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Normal and Alternate exclude the row in edit mode, so only read-mode rows get
                // the confirm prompt on the delete LinkButton in cell 3.
                if (e.Row.RowState == DataControlRowState.Normal || e.Row.RowState == DataControlRowState.Alternate)
                {
                    ((LinkButton)e.Row.Cells[3].Controls[0]).Attributes.Add("onclick", "javascript:return confirm('你确认要删除意向产品\"" + e.Row.Cells[0].Text + "\"吗?')");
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
                // Counts only active customers: a Customer row whose State is not 'Y' does not
                // stop the product from being deleted.
                string myQuery = " select top 1 CustomerID from Customer where CustProductID='" + ID + "' and State='Y' ";

                if (db.IsExistInTable(myQuery))
                {
                    goOn = false;
                    strInfo = "刪除一个意向产品失败[" + GridView1.Rows[e.RowIndex].Cells[0].Text.ToString() + "],其下有客户资料";
                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }

                if (goOn)
                {
                    myQuery = " delete from CustomerProduct where CustomerProductID='" + ID + "' ";

                    db.ExcuteCommandSql(myQuery);

                    string productName = GridView1.Rows[e.RowIndex].Cells[0].Text.ToString();

                    // EditIndex is cleared before the rebind so that, once rows shift up after the
                    // delete, no other row opens in edit mode.
                    GridView1.EditIndex = -1;

                    ShowData();

                    strInfo = "刪除一个意向产品成功[" + productName + "]";
                }
            }
            catch
            {
                // Exceptions from the usage check or the delete land here; the message names the
                // row but carries no exception text.
                goOn = false;
                strInfo = "刪除一个意向产品失败[" + GridView1.Rows[e.RowIndex].Cells[0].Text.ToString() + "]";
            }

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

        /// <summary>
        /// PageIndex must be set before ShowData, otherwise the rebind still shows the old page.
        /// </summary>
        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            GridView1.PageIndex = e.NewPageIndex;

            ShowData();
        }

        /// <summary>
        /// Only swaps panel visibility; no database work happens until the form is submitted.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            PanelAdd.Visible = true;
            PanelData.Visible = false;
        }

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

            string productName = TxtGradeName.Text.ToString();
            string state=DDLState.Text.ToString();

            // The text box value goes to InitString without the Trim used in RowUpdating.
            productName = cf.InitString(productName);

            if (productName == "")
            {
                goOn = false;
                strInfo = "请输入意向产品";
            }
            else if (productName.Length > 20)
            {
                goOn = false;
                strInfo = "意向产品不得大于20字";
            }
            else if (db.IsExistInTable("select top 1 CustomerProductID from CustomerProduct where ProductName='" + productName + "' "))
            {
                goOn = false;
                strInfo = "意向产品[" + productName + "]已存在，不允许添加";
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
                    myQuery.AppendFormat(" insert into CustomerProduct(CustomerProductID,ProductName,State,CreateUserID) \r\n"
                                    + " values({0},'{1}','{2}','{3}') ",at.AutoNewStrID(),productName, state, ar.GetIDByUserID("admin"));
                    
                    // CreateUserID always comes from GetIDByUserID("admin"), whoever submits the
                    // form.
                    db.ExcuteCommandSql(myQuery.ToString());

                    LabMsg.Text = "添加意向产品成功[" + productName + "]";

                    // Inputs are cleared only after a successful insert; a failure keeps them for
                    // correction, and the grid is refreshed later by Button2_Click.
                    TxtGradeName.Text = "";
                    DDLState.Text = "";
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "添加意向产品失败[" + productName + "]" + ex.Message.ToString();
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
