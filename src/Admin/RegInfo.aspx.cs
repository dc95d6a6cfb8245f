/*
 * Shows one row of BS_Register read-only and runs no postback logic. On first load, Page_Load
 * calls ShowData. ShowData selects the row whose MAC equals the first '|'-separated part of
 * GetMAC's result and copies each column into a label. Any exception puts its message in LabMsg
 * and registers the client call ChangeMsgClass('Danger').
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
    public partial class RegInfo : System.Web.UI.Page
    {
        AccessRight ar = new AccessRight();
        ClassDatabase db = new ClassDatabase();
        CheckFunction cf = new CheckFunction();
        ServerFunction sf = new ServerFunction();
        protected string PageIcon = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            // AdminRight and GetIconPath run on every request, postbacks included. The labels are
            // filled only on the first request and rely on view state after that.
            ar.AdminRight();
            PageIcon = ar.GetIconPath("admin");

            if (!this.Page.IsPostBack)
            {
                ShowData();
                LabVersion.Text = " - Version:" + ar.Version;
            }
        }

        protected void ShowData()
        {
            StringBuilder strSql = new StringBuilder();
            try
            {
                strSql.Append("select IPName,MACCode,AddTime,MAC,CustName,DomainName,EndTime,HIDCode as HID,Contacts,QQ,TelePhone,Email ");
                strSql.Append("from BS_Register ");
                // Only the text before the first '|' is matched. For example, "A|B" gives "A", and
                // a value with no '|' is used whole.
                strSql.AppendFormat("where MAC='{0}'",sf.GetMAC().Split('|')[0].ToString());

                SqlDataReader dr = db.ExcuteReader(strSql.ToString());
                // If several rows match, each one overwrites the labels, so the last row read is
                // what shows. With no match, the labels keep their markup text.
                while (dr.Read())
                {
                    LabIPName.Text = dr["IPName"].ToString();
                    LabMACCode.Text = dr["MACCode"].ToString();
                    // Values that IsDate rejects show as the literal text null. Accepted ones are
                    // rewritten in 24-hour yyyy-MM-dd HH:mm:ss form.
                    LabAddTime.Text = cf.IsDate(dr["AddTime"].ToString()) == true ? Convert.ToDateTime(dr["AddTime"].ToString()).ToString("yyyy-MM-dd HH:mm:ss") : "null";
                    LabMAC.Text = dr["MAC"].ToString();
                    LabCustName.Text = dr["CustName"].ToString();
                    LabDomainName.Text = dr["DomainName"].ToString();
                    LabEndTime.Text =  cf.IsDate(dr["EndTime"].ToString()) == true ? Convert.ToDateTime(dr["EndTime"].ToString()).ToString("yyyy-MM-dd HH:mm:ss") : "null";
                    LabHID.Text = dr["HID"].ToString();
                    LabContacts.Text = dr["Contacts"].ToString();
                    LabQQ.Text = dr["QQ"].ToString();
                    LabTelePhone.Text = dr["TelePhone"].ToString();
                    LabEmail.Text = dr["Email"].ToString();
                }
                dr.Close();


            }
            catch (Exception ex)
            {
                LabMsg.Text = ex.Message;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
    }
}
