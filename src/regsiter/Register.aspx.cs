/*
 * Collects company contact details and a first administrator account, then submits them to the
 * registration service. On the first request, CheckDefault asks RegisterClient("B004") for the
 * licence state and either shows its message or moves to RegisterComplete.aspx. On submit, an
 * already valid online key ends the handler. Otherwise the machine's MAC and HID code are read,
 * the admin row and its role mapping are inserted when the user ID is new, and RegisterServer is
 * called; success transfers to RegisterComplete.aspx.
 */
#region

using System;
using System.Text;
using Elrorex.App_Code;
using ELROREX.ServerEvents;
using regsiter;

#endregion

namespace ELROREX.regsiter
{
    public partial class Register : System.Web.UI.Page
    {
        protected RHead RHead;
        protected System.Web.UI.HtmlControls.HtmlForm from1;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvCustName;
        protected System.Web.UI.WebControls.TextBox TxtCustName;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvTxtContacts;
        protected System.Web.UI.WebControls.TextBox TxtContacts;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvQQ;
        protected System.Web.UI.WebControls.TextBox TxtQQ;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvTxtTelePhone;
        protected System.Web.UI.WebControls.TextBox TxtTelePhone;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvTxtEmail;
        protected System.Web.UI.WebControls.TextBox TxtEmail;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvt_user;
        protected System.Web.UI.WebControls.RegularExpressionValidator revtxtu_user;
        protected System.Web.UI.WebControls.TextBox txtt_user;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvt_pass;
        protected System.Web.UI.WebControls.TextBox txtt_pass;
        protected System.Web.UI.WebControls.CompareValidator cbpass;
        protected System.Web.UI.WebControls.TextBox txtt_pass2;
        protected System.Web.UI.WebControls.TextBox txtNewQuestion;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvNewQuestion;
        protected System.Web.UI.WebControls.TextBox txtNewAnswer;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvNewAnswer;
        protected System.Web.UI.WebControls.Button btnSubmit;
        protected RFooter RFooter;

        private ClassDatabase db = new ClassDatabase();
        private AutoTransfer at = new AutoTransfer();
        private CheckFunction cf = new CheckFunction();
        private Elrorex.ServerFunction sf = new Elrorex.ServerFunction();
        private RegisterClient registerclient = new RegisterClient("B004");

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                CheckDefault();
            }
        }

        //验证是否已经授权
        protected void CheckDefault()
        {
            string ReturnValue = string.Empty;
            sf.GetMAC().Split('|');

            // State 2 shows the returned text, and state 3 transfers with the form preserved; any
            // other value leaves the form open to be filled in.
            int ReturnValueNum = registerclient.CheckState(out ReturnValue);
            switch (ReturnValueNum)
            {
                case 2:
                    MessageBox.Show(this, ReturnValue);
                    break;
                case 3:
                    Server.Transfer("RegisterComplete.aspx", true);
                    break;
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            string ReturnValue = "";
            // A licence that is already valid online ends the handler without any message.
            if (registerclient.CheckKeyOnline(out ReturnValue))
            {
                return;
            }
            string strMac = sf.GetMAC();
            if (string.IsNullOrEmpty(strMac))
            {
                MessageBox.Show(this, "无法申请授权！");
                return;
            }

            string Host = Request.Url.Host.ToString();//企业所在域名
            // GetMAC's first segment is the MAC and its second is the HID code; both are sent to
            // the registration server.
            string[] strMDArr = strMac.Split('|');

            string HIDCode = strMDArr[1];//机器序列号
            string MAC = strMDArr[0];//MAC地址
            string CustName = TxtCustName.Text.ToString();//公司名称
            string Domain = Host;//网站域名
            string Contacts = TxtContacts.Text.ToString();//联系人
            string QQ = TxtQQ.Text.ToString();//QQ
            string TelePhone = TxtTelePhone.Text.ToString();//电话
            string Email = TxtEmail.Text.ToString();//邮箱
            string ReturnID = "";

            long uid = at.AutoNewStrID();
            // The answer is normalised and hashed exactly as RPReply checks it, while the question
            // and user ID have single quotes doubled for the SQL text.
            string strAnswer = cf.md5(cf.InitString(txtNewAnswer.Text), 32);
            string strQuestion = txtNewQuestion.Text.Trim().Replace("'", "''");
            string strUserId = txtt_user.Text.Trim().Replace("'", "''");
            // The password is only trimmed, not quote-doubled, because only its PasswordHash
            // result is placed in the SQL text.
            string strPassWord = txtt_pass.Text.Trim();


            StringBuilder Sqlstr = new StringBuilder();
            Sqlstr.Clear();
            // An existing user ID shows the already-exists message and writes nothing.
            if (!db.IsExistInTable("select top 1 ID from BS_Admin where UserID='" + strUserId+"'"))
            {
                // State 'Y' is what Login requires for sign-in. LoginDate is set to now, and
                // CheckingKeyOnline in Login.aspx.cs compares it with the current day.
                Sqlstr.Append(" insert into BS_Admin(ID,UserID,UserName,Password,EditDate,LoginDate,State,AdminType,Question,Answer) ");
                Sqlstr.AppendFormat(" values({0},", uid);
                Sqlstr.AppendFormat(" '{0}',", strUserId);
                Sqlstr.AppendFormat(" '{0}',", "系统管理员");
                Sqlstr.AppendFormat(" '{0}',", cf.PasswordHash(strPassWord));
                Sqlstr.AppendFormat(" '{0}',", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                Sqlstr.AppendFormat(" '{0}',", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                Sqlstr.AppendFormat(" 'Y',");
                Sqlstr.AppendFormat(" '{0}',", "admin");
                Sqlstr.AppendFormat(" '{0}',", strQuestion);
                Sqlstr.AppendFormat(" '{0}'", strAnswer);
                Sqlstr.Append(")");
                db.ExcuteCommandSql(Sqlstr.ToString());


                Sqlstr.Clear();
                Sqlstr.Append(" insert into BS_RoleMapUser(ID,UserID,RoleID,RoleType,CreateTime) ");
                // The mapping row gets its own new ID and links the admin's uid to the fixed role
                // ID with role type admin.
                Sqlstr.AppendFormat(" values({0},", at.AutoNewStrID());
                Sqlstr.AppendFormat(" '{0}',", uid);
                Sqlstr.AppendFormat(" '{0}',", "2015122400000008");
                Sqlstr.AppendFormat(" '{0}',", "admin");
                Sqlstr.AppendFormat(" '{0}'", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                Sqlstr.Append(")");

                db.ExcuteCommandSql(Sqlstr.ToString());


                //授权参数
                if (registerclient.RegisterServer(HIDCode, MAC, CustName, Domain, Contacts, QQ, TelePhone, Email, out ReturnID))
                {
                    Server.Transfer("RegisterComplete.aspx", true);
                }
            } else
            {
                MessageBox.Show(this, "用户名已存在！");
            }

        }

    }//end
}
