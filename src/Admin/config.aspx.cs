/*
 * Lists the BS_Config rows in a GridView and lets an admin edit one row's ConfigValue at a time.
 * Page_Load calls ar.AdminRight on every request but binds the grid only on the first load. The
 * edit, cancel and paging handlers set the grid's indexes and then call ShowData to rebind.
 * RowUpdating chooses validation rules by the row's ConfigCode, rejects codes it has no case for,
 * checks that no other row shares the code, and then updates only ConfigValue.
 */
using System;
using System.Linq;
using System.Data;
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
    public partial class BS_Config : System.Web.UI.Page
    {
        private ClassDatabase db = new ClassDatabase();
        private CheckFunction cf = new CheckFunction();
        private AccessRight ar = new AccessRight();
        /// <summary>
        /// Protected so the page markup can read it; reassigned on every request.
        /// </summary>
        protected string PageIcon = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            ar.AdminRight();
            PageIcon = ar.GetIconPath("admin");

            if (!Page.IsPostBack)
            {
                ShowData();
            }
        }

        protected void ShowData()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                // Rows come back ordered by ConfigCode, so a row's grid position depends on that
                // sort.
                sb.Append(
                    @" select ID,ConfigCode,ConfigName,ConfigValue,Comment from BS_Config order by ConfigCode "
                    );

                DataTable dt = db.SqlDataTable(sb.ToString());
                if (dt.Rows.Count > 0)
                {
                    GridView1.DataSource = dt;
                    GridView1.DataBind();
                    LabMsg.Text = "当前共有设定项目：" + dt.Rows.Count;
                }
                else
                {
                    // With no DataSource assigned, the grid binds to nothing and shows no rows.
                    GridView1.DataBind();
                    LabMsg.Text = "当前无可设定项目";
                }

            }
            catch (Exception ex)
            {
                LabMsg.Text = ex.Message;
                Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }

        }

        protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            GridViewRow gvr = GridView1.Rows[e.RowIndex];
            // The data key is parsed to int outside any try, so a non-numeric key throws here
            // rather than reaching LabMsg.
            int id = Convert.ToInt32(GridView1.DataKeys[e.RowIndex].Value.ToString());
            // Code and name are read from the cell text of the edit row, so only ConfigValue comes
            // from an input control; cells 1 and 2 must stay read-only in edit mode.
            string ConfigCode = GridView1.Rows[e.RowIndex].Cells[1].Text.ToString();
            string ConfigName = GridView1.Rows[e.RowIndex].Cells[2].Text.ToString();
            string ConfigValue = ((TextBox)gvr.FindControl("TxtConfigValueEdit")).Text.ToString();

            #region InputValidate
            bool OK = true;
            string msg = "";
            ConfigValue = cf.InitString(ConfigValue);

            if (ConfigValue == "")
            {
                OK = false; msg = "请输入项目设定值";
            }
            else
            {
                string cv = ConfigValue;
                // Each case leaves the switch at its first failure through its own break. C011
                // allows up to 10 characters that must be numeric and from 5 to 50, so "3" fails
                // while "50" passes. C012 only limits length to 20. C013 allows up to 4 characters
                // from 1 to 1000, so "1001" passes the length check but fails the range.
                switch (ConfigCode)
                {
                    case "C011": 
                        if (cv.Length > 10)
                        {
                            OK = false; msg = "[" + ConfigName + "]的设定值不得大于10字";
                            break;
                        }
                        else
                        {
                            // Numeric checks come after the length check and before
                            // Convert.ToInt32, which is reached only when IsNumeric accepts the
                            // value.
                            if (!cf.IsNumeric(cv))
                            {
                                OK = false; msg = "[" + ConfigName + "]必须为数字";
                                break;
                            }
                            else if (Convert.ToInt32(cv) > 50 || Convert.ToInt32(cv) < 5)
                            {
                                OK = false; msg = "[" + ConfigName + "]的设定值必须在5~50之间";
                                break;
                            }
                        }
                        break;
                    case "C012": 
                        if (cv.Length > 20)
                        {
                            OK = false; msg = "[" + ConfigName + "]的设定值不得大于20字";
                            break;
                        }
                        break;
                    case "C013": 
                        if (cv.Length > 4)
                        {
                            OK = false; msg = "[" + ConfigName + "]的设定值不得大于4字";
                            break;
                        }
                        else 
                        {
                            if (!cf.IsNumeric(cv))
                            {
                                OK = false; msg = "[" + ConfigName + "]必须为数字";
                                break;
                            }
                            else if (Convert.ToInt32(cv) > 1000 || Convert.ToInt32(cv) < 1)
                            {
                                OK = false; msg = "[" + ConfigName + "]的设定值必须在1~1000之间";
                                break;
                            }
                        }
                        break;
                    // Any code without a case here is rejected, so each new configurable code
                    // needs its own case.
                    default: 
                        OK = false; msg = "[" + ConfigName + "]的设定异常"; 
                        break;
                }
            }

            if (OK)
            {
                // ConfigCode is never changed by this edit, so this check catches a code that
                // already appears on another row.
                if (db.IsExistInTable("select top 1 id from BS_Config where ID<>" + id + " and ConfigCode='" + ConfigCode + "' "))
                {
                    OK = false; msg = "系统设定项目[" + ConfigCode + "]重复，编辑失败";
                }
            }
            #endregion

            if (OK)
            {
                try
                {
                    string curTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
                    // Only ConfigValue changes, with single quotes doubled to keep it inside the
                    // SQL literal.
                    string sqlText = " update BS_Config set ConfigValue='" + ConfigValue.Replace("'", "''") + "' where ID=" + id + " ";
                    db.ExcuteCommandSql(sqlText);

                    GridView1.EditIndex = -1;
                    ShowData();
                    // Written after ShowData so it replaces the row count message.
                    LabMsg.Text = "编辑设置成功[" + ConfigName + "]";
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "编辑设置失败[" + ConfigName + "]" + ex.Message.ToString();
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
            // The grid shows the edit template for this row only after ShowData rebinds.
            GridView1.EditIndex = e.NewEditIndex;
            ShowData();
        }

        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
        }

        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // Resetting EditIndex to -1 drops the pending edit before the rebind.
            GridView1.EditIndex = -1;
            ShowData();
        }

        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The new page index must be set before ShowData so the rebind shows that page.
            GridView1.PageIndex = e.NewPageIndex;
            ShowData();
        }

    }
}
