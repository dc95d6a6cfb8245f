/*
 * Shows one active notice whose ID comes from the query string, filling four labels on the first
 * load and then raising the notice's hit count. A blank ID, a missing row or any exception is
 * turned into a single message passed to ShowUI.ShowPagePublic. The hit count shown is the value
 * read before this view's increment.
 */
using Elrorex.App_Code;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Text;
using System.Data;
using System.Web.UI.WebControls;

namespace Elrorex
{
    public partial class ViewNotice : Page
    {
        ClassDatabase db = new ClassDatabase();
        protected void Page_Load(object sender, EventArgs e)
        {
            // Postbacks neither reload the notice nor count another hit.
            if (!Page.IsPostBack)
            {
                ShowData();
            }
        }
        protected void ShowData()
        {
            bool bSuccess = true;
            string msg = "";
            try
            {
                CheckFunction cf = new CheckFunction();
                string ID = HttpContext.Current.Request.QueryString["ID"];
                // Quotes are removed and the value trimmed, so a whitespace-only ID is treated as
                // missing.
                ID = cf.InitString(ID);
                if (cf.IsNullOrEmpty(ID))
                {
                    bSuccess = false;
                    msg = "无效的参数";
                }
                else
                {
                    StringBuilder str = new StringBuilder();
                    str.Append(" select NoTitle,NoContent,NoDate,Hits from BS_Notice where ID=@ID and State='Y' ");
                    DataTable dt = db.SqlDataTable(str.ToString(), new SqlParameter("@ID", ID));
                    if (dt.Rows.Count > 0)
                    {
                        LabTitle.Text = dt.Rows[0][0].ToString();
                        LabContent.Text = dt.Rows[0][1].ToString();
                        // The date is read as text, parsed back and shown in the current culture's
                        // short date format.
                        LabDate.Text = System.Convert.ToDateTime(dt.Rows[0][2].ToString()).ToShortDateString();
                        LabHits.Text = dt.Rows[0][3].ToString();
                        // str still holds the SELECT, so the batch sent to ExcuteCommandSql
                        // contains the SELECT followed by the UPDATE, both using the same @ID
                        // parameter.
                        str.Append(" update BS_Notice set Hits=Hits+1 where ID=@ID ");
                        db.ExcuteCommandSql(str.ToString(), new SqlParameter("@ID", ID));
                    }
                    else
                    {
                        bSuccess = false;
                        msg = "请求的数据不存在";
                    }
                }
            }
            catch (Exception ex)
            {
                bSuccess = false;
                // Any exception, including a bad date conversion or a failed update, ends in this
                // message.
                msg = "Error! " + ex.Message.ToString();
            }

            if (!bSuccess)
            {
                ShowUI ui = new ShowUI();
                ui.ShowPagePublic(msg);
            }
        }

        protected Label LabTitle;
        protected Label LabDate;
        protected Label LabHits;
        protected Label LabContent;

    }
}
