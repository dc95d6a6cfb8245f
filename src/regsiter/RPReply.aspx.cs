/*
 * Lets an administrator reset a forgotten password by answering the stored security question.
 * Every load fills the user ID box from the UserID query string and shows that account's question.
 * btnSubmit compares the hashed answer with BS_Admin; on a match it remembers the user ID in
 * ViewState and swaps the question panel for the new-password panel. btnUpdate writes the new
 * password hash only when that remembered user ID still matches, then redirects to
 * RPComplete.aspx.
 */
#region using
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ELROREX.ServerEvents;
using System.Text;
using System.Management;
using Elrorex.App_Code;
#endregion
namespace ELROREX.regsiter
{
    public partial class RPReply : System.Web.UI.Page
    {
        protected RHead RHead;
        protected System.Web.UI.HtmlControls.HtmlForm from1;
        protected System.Web.UI.WebControls.Panel PanelQuestion;
        protected System.Web.UI.WebControls.TextBox TxtUserID;
        protected System.Web.UI.WebControls.Label litOldQuestion;
        protected System.Web.UI.WebControls.TextBox txtOldAnswer;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvt_pass;
        protected System.Web.UI.WebControls.Button btnSubmit;
        protected System.Web.UI.WebControls.Panel PanelUpdatePass;
        protected System.Web.UI.WebControls.TextBox txtt_pass;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected System.Web.UI.WebControls.TextBox txtt_pass2;
        protected System.Web.UI.WebControls.CompareValidator cbpass;
        protected System.Web.UI.WebControls.Button btnUpdate;
        protected RFooter RFooter;
        Elrorex.App_Code.ClassDatabase db = new Elrorex.App_Code.ClassDatabase();
        Elrorex.App_Code.AutoTransfer at = new Elrorex.App_Code.AutoTransfer();
        Elrorex.App_Code.CheckFunction cf = new Elrorex.App_Code.CheckFunction();
        Elrorex.App_Code.AccessRight ar = new Elrorex.App_Code.AccessRight();
        Elrorex.ServerFunction sf = new Elrorex.ServerFunction();
        protected string LocalSiteName = "";
        #region PageLoad

        /// <summary>
        /// Runs on postbacks too, after posted values are loaded, so TxtUserID is overwritten from
        /// the query string each time and both click handlers work with that user ID.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckDefault();
        }

        //重设密码身份回答验证
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            bool ReturnValue = true;

            string strUserID = TxtUserID.Text.ToString().Replace("'", "''");
            string strOldAnswer = txtOldAnswer.Text.ToString();
            // The answer is normalised with InitString and hashed with md5 at length 32, the same
            // steps Register.aspx applies when storing it, so equal answers give equal stored
            // values.
            strOldAnswer = cf.InitString(strOldAnswer);

            if (ReturnValue == true)
            {
                try
                {
                    StringBuilder Sqlstr = new StringBuilder();
                    Sqlstr.AppendFormat("select Answer from BS_Admin where UserID='{0}' and Answer='{1}'", strUserID, cf.md5(strOldAnswer, 32));
                    if (!db.IsExistInTable(Sqlstr.ToString()))
                    {
                        ReturnValue = false;
                        MessageBox.Show(this, "密码提问失败！");
                    }
                }
                catch
                {
                    ReturnValue = false;
                    MessageBox.Show(this, "失败,请重新操作！");
                }
            }
            if (ReturnValue == true)
            {
                // The quote-doubled user ID is kept in ViewState, and btnUpdate compares its own
                // quote-doubled value with it, ordinally, before changing anything.
                ViewState["ReplyUserID"] = strUserID;
                PanelQuestion.Visible = false;
                PanelUpdatePass.Visible = true;
            }
        }

        //重设密码
        protected void btnUpdate_Click(object sender, EventArgs e)
        {
            bool ReturnValue = true;
            string strUserID = TxtUserID.Text.ToString().Replace("'", "''");
            string strPassWord = txtt_pass.Text.ToString();
            string strPassWord2 = txtt_pass2.Text.ToString();
            // More than 100 characters rejects the request before the ViewState check runs.
            if (txtt_pass.Text.Length > 100)
            {
                ReturnValue = false;
                MessageBox.Show(this.Page, "密码最多只能填写100个字符！当前" + txtt_pass.Text.Length + "字符");
            }
            // If the question was never answered on this page, the ViewState entry is null, which
            // never equals the user ID, so the update is refused.
            if (ReturnValue == true && !string.Equals(ViewState["ReplyUserID"] as string, strUserID, StringComparison.Ordinal))
            {
                ReturnValue = false;
                MessageBox.Show(this, "密码提问失败！");
            }
            if (ReturnValue == true)
            {
                try
                {
                    string editDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
                    StringBuilder Sqlstr = new StringBuilder();
                    // Placeholders are {0} user ID, {1} hash and {2} EditDate. The value stored
                    // through PasswordHash is what Login's PasswordCheck compares against.
                    Sqlstr.AppendFormat("update BS_Admin set Password='{1}',EditDate='{2}' where UserID='{0}'",strUserID,cf.PasswordHash(strPassWord),editDate);
                    db.ExcuteCommandSql(Sqlstr.ToString());
                }
                catch
                {
                    ReturnValue = false;
                    MessageBox.Show(this, "失败,请重新操作！");
                }

                if (ReturnValue == true)
                {
                    Response.Redirect("RPComplete.aspx");
                }
            }
        }
        #endregion

        #region CheckDefault
        protected void CheckDefault()
        {
            int ReturnValue = 1;
            string UserID = "";
            UserID = cf.InitString(Request.QueryString["UserID"]);
            TxtUserID.Text = UserID;
            if (ReturnValue != 0)
            {
                // Every row for the user is read. A blank question or answer shows a warning
                // instead of filling the question label, and no row leaves the label unchanged.
                SqlDataReader dr = db.ExcuteReader("select Question,Answer from BS_Admin where UserID='"+UserID+"'");
                while (dr.Read())
                {
                    if (cf.IsNullOrEmpty(dr[0].ToString()) || cf.IsNullOrEmpty(dr[1].ToString()))
                    {
                        MessageBox.Show(Page,"未设置重设密码问题或答案，无法使用该功能！");
                    }
                    else
                    {
                        litOldQuestion.Text = dr[0].ToString();
                    }
                }
                dr.Close();
            }
        }
        #endregion
    }//end
}
