/*
 * Dashboard for the signed-in admin. On first load, ShowData shows the BS_Admin profile for the
 * session user. It then counts pending CustomerTrans requests and, only for AdminType admin,
 * pending DelayDay requests, each within the last SiteCycleDays days. A positive count becomes an
 * alert-danger link to the page that handles those requests, and zero shows placeholder text. The
 * three queries share one StringBuilder and one reader variable, so each query clears the builder
 * and closes the previous reader before the next one runs.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using Elrorex.App_Code;
using System.Text;

namespace Elrorex
{
    public partial class index : System.Web.UI.Page
    {
        AccessRight ar = new AccessRight();
        ClassDatabase db = new ClassDatabase();
        CheckFunction cf = new CheckFunction();
        AutoTransfer at = new AutoTransfer();
        protected string PageIcon ="";

        protected void Page_Load(object sender, EventArgs e)
        {
            ar.AdminRight();
            PageIcon = ar.GetIconPath("admin");

            if (!this.Page.IsPostBack)
            {
                ShowData();
            }
        }

        protected void ShowData()
        {
            StringBuilder strSql = new StringBuilder();
            try
            {
                // The value is negated so that dateadd(DAY, day, getdate()) reaches back in time.
                // For example, a 30-day cycle gives -30 and counts rows created in the last 30
                // days.
                int day = -ar.SiteCycleDays();
                string uType=String.Empty;

                strSql.Append(" select UserID,UserName,EditDate,LoginDate,AdminType ");
                strSql.Append(" from BS_Admin ");
                strSql.AppendFormat(" where UserID='{0}' ",ar.SessionAdmin());

                SqlDataReader dr = db.ExcuteReader(strSql.ToString());
                while (dr.Read())
                {
                    LabUserID.Text = dr["UserID"].ToString();
                    LabUserName.Text = dr["UserName"].ToString();
                    LabEditDate.Text = cf.IsDate(dr["EditDate"].ToString()) == true ? Convert.ToDateTime(dr["EditDate"].ToString()).ToString("yyyy-MM-dd HH:mm:ss") : "null";
                    // uType keeps the last row's AdminType. It stays empty when no row matches,
                    // which hides the delay panel below.
                    uType = dr["AdminType"].ToString();

                    LabAdminType.Text = at.TransAdminTypeToName(uType);

                }
                dr.Close();


                strSql.Clear();
                // Counts transfers with State Y and CheckState N whose ChangeUserID is the current
                // admin's ID.
                strSql.AppendFormat(@"select count(1)
                                    from CustomerTrans ct
                                    where ct.CreateDate>= dateadd(DAY,{0},getdate()) 
                                    and ct.State='Y' and ct.CheckState='N'
                                    and ct.ChangeUserID={1}", day, ar.GetIDByUserID("admin"));

                dr = db.ExcuteReader(strSql.ToString());
                while (dr.Read())
                {
                    // count(1) returns exactly one row, so this branch runs once and always sets
                    // the label.
                    if(int.Parse(dr[0].ToString())>0)
                    {
                        LabCustomerApply.Text = "<a href='ApplyCustomer.aspx' class='alert-danger'>有未处理 " + dr[0].ToString() + " 笔</a>"; 
                    }
                    else
                    {
                        LabCustomerApply.Text = "无";
                    }
                }

                dr.Close();

                // Only the exact AdminType admin sees the delay count. The DelayDay query is not
                // filtered by user.
                if(uType=="admin")
                {
                    strSql.Clear();
                    strSql.AppendFormat(@"select count(1)
                                from DelayDay
                                where CreateDate >=dateadd(DAY,{0},getdate()) and State='Y' and CheckState='N' ", day);

                    dr = db.ExcuteReader(strSql.ToString());
                    while (dr.Read())
                    {
                        if (int.Parse(dr[0].ToString()) > 0)
                        {
                            LabCustomerDelay.Text = "<a href='BS_ApplyDelay.aspx' class='alert-danger'>有未处理 " + dr[0].ToString() + " 笔</a>";
                        }
                        else
                        {
                            LabCustomerDelay.Text = "无";
                        }
                    }
                    dr.Close();

                    PalDelay.Visible = true;
                }
                else
                {
                    PalDelay.Visible = false;
                }


            }
            catch (Exception ex)
            {
                LabMsg.Text = ex.Message;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
    }
}
