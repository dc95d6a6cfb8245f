/*
 * Handles the admin sign-in page. Each request fills the footer strings and clears the message
 * label. The login button first asks RegisterClient("B004") whether the installation is licensed
 * online; if not, it shows the returned text and sends the browser to regsiter/Register.aspx.
 * Otherwise LoginFunction checks the account in BS_Admin, records LoginDate, writes cookies
 * through AccessRight and redirects to the admin home. CheckingKeyLocal and CheckingKeyOnline look
 * for the BS_Register row matching this machine's MAC and its derived code, and the online one
 * also confirms each row with the registration server; both report failure through LabMsg.
 */
#region 引用命名空间

using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ELROREX.ServerEvents;
using System.Text;
using System.Collections.Generic;
using System.Management;
using ELROREX;
using regsiter;

#endregion

namespace ELROREX
{
    public partial class Login : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.TextBox TxtUserID;
        protected System.Web.UI.WebControls.TextBox TxtPassWord;
        protected System.Web.UI.HtmlControls.HtmlInputCheckBox CookieDays;
        protected System.Web.UI.WebControls.Label LabMsg;
        protected System.Web.UI.WebControls.Button BT_Login;

        private Elrorex.App_Code.ClassDatabase db = new Elrorex.App_Code.ClassDatabase();//  sqldb
        private Elrorex.App_Code.CheckFunction cf = new Elrorex.App_Code.CheckFunction();//验证类
        private Elrorex.App_Code.AccessRight ar = new Elrorex.App_Code.AccessRight();//权限类
        Elrorex.ServerFunction sf = new Elrorex.ServerFunction();

        //登陆页下角信息
        public string LocalSiteName = "";
        public string LocalSiteFooter = "";
        public string SitePoweredUrl = "";

        /// <summary>
        /// Runs on every request, postbacks included, and before the button's click handler, so any
        /// earlier message is cleared before a new login attempt writes its own.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            LocalSiteName = ar.SiteName();
            LocalSiteFooter = ar.SitePowered;
            SitePoweredUrl = ar.SitePoweredUrl;
            LabMsg.Text = "";
        }
        //检查本地授权信息
        protected bool CheckingKeyLocal()
        {
            bool ReturnValue = true;
            string strErr = "";
            string[] strMac = new string[4];
            // GetMAC returns pipe-separated values, and only the first segment, the MAC, is used
            // here; Register.aspx takes the second segment as the HID code.
            strMac = sf.GetMAC().Split('|');
            // The MAC and this derived code must both match one BS_Register row for the machine to
            // count as licensed.
            string strMD5Code = sf.GetMacCodeForKey(strMac[0]);
            try
            {
                string sql = "select EndTime,HIDCode from BS_Register where MAC='" + strMac[0] + "' and MACCode='" + strMD5Code + "'";
                DataTable dt = db.SqlDataTable(sql);
                // No matching row returns false with a link to the register page; a database
                // exception returns false with an open-database error instead.
                if (dt.Rows.Count <= 0)
                {
                    ReturnValue = false;
                    strErr = "系统未授权 <a href='Register.aspx'><u>申请授权</u></a>";
                }
            }
            catch (Exception)
            {
                ReturnValue = false;
                strErr = "打开数据库错误";
            }

            if (ReturnValue == true)
                return true;

            LabMsg.Text = strErr;
            return false;
        }

        protected void BT_Login_Click(object sender, EventArgs e)
        {
            string ReturnValue = string.Empty;
            // CheckKeyOnline fills ReturnValue with the text shown to the user when it reports the
            // key invalid, and LoginFunction runs only when it returns true.
            if (new RegisterClient("B004").CheckKeyOnline(out ReturnValue) == false)
            {
                MessageBox.ShowAndRedirect(this.Page, ReturnValue, "regsiter/Register.aspx");
                return;
            }
            LoginFunction();
        }

        //检查注册信息
        protected bool CheckingKeyOnline()
        {
            bool ReturnValue = true;
            bool newregsiter = false;
            string strErr = "";

            //判断管理员身份： 初始化注册功能  到期不受影响
            try
            {
                // The admin counts as newly registered when no BS_Admin row has this user ID, or
                // when the stored LoginDate falls on today's day of month. Only the Day component
                // is compared, so a LoginDate on the 3rd matches whenever today is the 3rd of any
                // month.
                string sql = "select Convert(varchar(10),LoginDate,120) as LoginDate from BS_Admin where UserID='" + cf.InitString(TxtUserID.Text.ToString()) + "'";
                DataTable dt = db.SqlDataTable(sql);
                if (dt.Rows.Count == 0)
                {
                    newregsiter = true;
                }
                else
                {
                    if (Convert.ToDateTime(dt.Rows[0][0].ToString()).Day == DateTime.Now.Day)
                        newregsiter = true;
                }
                dt.Clear();
            }
            catch (Exception exc)
            {
                ReturnValue = false;
                strErr = exc.Message;
            }

            // A new registration skips the BS_Register checks below and still returns true at the
            // end, so licence expiry does not block it.
            if (newregsiter == true)
            {
                ReturnValue = false;
            }
            if (ReturnValue == true)
            {
                string[] strMac = new string[4];
                strMac = sf.GetMAC().Split('|');
                string strMD5Code = sf.GetMacCodeForKey(strMac[0]);
                int num = 0;
                DataTable dt = null;
                try
                {
                    string sql = "select EndTime,HIDCode from BS_Register where MAC='" + strMac[0] + "' and MACCode='" + strMD5Code + "'";
                    dt = db.SqlDataTable(sql);
                    num = dt.Rows.Count;
                    // Each matching row is checked with the registration server in turn.
                    // ReturnValue and strErr are overwritten for each row, so the last row's
                    // answer decides.
                    for (int i = 0; i < num; i++)
                    {
                        string RegUrl = ar.RegServer + "/RegisterCheckServer.aspx?SysType=" + ar.SysType + "&MAC=" + strMac[0] + "&MACCode=" + strMD5Code + "&HIDCode=" + dt.Rows[i][1].ToString();
                        string strPara = "test";
                        string strResult = sf.RequestPost(strPara, RegUrl, true);
                        // The replies Err0 to Err3 map to messages, and any other reply is parsed
                        // as the licence end date. A reply that cannot be parsed throws and lands
                        // in the catch as Err0.
                        switch (strResult)
                        {
                            case "Err0":
                                ReturnValue = false;
                                strErr = "Err0";
                                break;
                            case "Err1":
                                ReturnValue = false;
                                strErr = "提交的资料缺失";
                                break;
                            case "Err2":
                                ReturnValue = false;
                                strErr = "本软件未授权 <a href='Register.aspx'><u>申请授权</u></a>";
                                break;
                            case "Err3":
                                ReturnValue = false;
                                strErr = "授权检查失败";
                                break;
                            default://  日期格式
                                if (Convert.ToDateTime(strResult) < DateTime.Now)
                                {
                                    ReturnValue = false;
                                    strErr = "授权已到期";
                                    break;
                                }
                                ReturnValue = true;
                                // A still-valid end date from the server is copied into the local
                                // row, so the offline fallback below sees the latest date.
                                string Sqlstr = "update BS_Register set EndTime='" + strResult + "' where MAC='" + strMac[0] + "' and MACCode='" + strMD5Code + "' and HIDCode='" + dt.Rows[i][1].ToString() + "' ";//
                                db.ExcuteCommandSql(Sqlstr);
                                break;
                        }
                    }
                }
                catch
                {
                    ReturnValue = false;
                    strErr = "Err0";
                }

                // When the result is Err0, whether from the server or from an exception, the
                // stored EndTime of the first row is used instead: a date before now gives the
                // expired message, and a later one allows access. If the query itself failed, num
                // stays 0 and the unlicensed message is shown.
                if (num > 0)//可多机授权之前与授权服务器检查  如果与授权服务器连接存在问题，则跳转至该语句
                {
                    if (ReturnValue == false && strErr == "Err0")//regsiter更新授权
                    {
                        if (Convert.ToDateTime(dt.Rows[0][0].ToString()) < DateTime.Now)
                        {
                            ReturnValue = false;
                            strErr="授权已到期";
                        }
                        else
                        {
                            ReturnValue = true;
                        }
                    }
                }
                else
                {
                    ReturnValue = false;
                    strErr = "本软件未授权 <a href='Register.aspx'><u>申请授权</u></a>";
                }
            }

            if (ReturnValue == true)
                return true;
            if (newregsiter)
                return true;

            LabMsg.Text = strErr;
            return false;
        }

        //登陆验证函数
        protected void LoginFunction()
        {
            bool ReturnValue = true;
            string strErr = "";
            string strUserID = TxtUserID.Text.ToString();
            string strPassWord = TxtPassWord.Text.ToString();
            // An empty raw user ID returns with no message at all. The empty check below fires
            // only when InitString empties a non-empty input.
            if (string.IsNullOrEmpty(strUserID))
            {
                return;
            }
            //账号密码验证
            strUserID = cf.InitString(strUserID);
            if (strUserID == "")
            {
                ReturnValue = false;
                strErr = "请输入账号";
                LabMsg.Text = strErr;
                TxtUserID.Focus();
            }
            else if (strUserID.Length > 20)
            {
                ReturnValue = false;
                strErr = "账号错误";
                LabMsg.Text = strErr;
                TxtUserID.Focus();
            }
            else
            {
                try
                {
                    StringBuilder Sqlstr = new StringBuilder();
                    Sqlstr.AppendFormat("select State,ID,PassWord,AdminType from BS_Admin where UserID='{0}' ", strUserID);
                    DataTable dt = db.SqlDataTable(Sqlstr.ToString());
                    // Columns follow the select, so column 0 is State, which must be "Y", and
                    // column 2 is the stored password, which cf.PasswordCheck compares with the
                    // typed text. A wrong password also gets a link to RPReply.aspx carrying the
                    // user ID.
                    if (dt.Rows.Count <= 0)
                    {
                        ReturnValue = false;
                        strErr = "账号错误";
                    }
                    else if (dt.Rows[0][0].ToString() != "Y")
                    {
                        ReturnValue = false;
                        strErr = "该账号不允许登陆";
                    }
                    else if (!cf.PasswordCheck(strPassWord, dt.Rows[0][2].ToString()))
                    {
                        ReturnValue = false;
                        strErr = "该账号密码错误";
                        strErr += string.Format(" <a href='regsiter/RPReply.aspx?UserID={0}'><u>重设密码</u></a>", strUserID);
                    }
                    LabMsg.Text = strErr;
                }
                catch (Exception exc)
                {
                    // The exception message is shown through the else branch at the end.
                    ReturnValue = false;
                    strErr = exc.Message;
                }
            }
            if (ReturnValue == true)
            {
                // The same timestamp is written to LoginDate, which CheckingKeyOnline reads, and
                // is stored as the UserLoginTime cookie value.
                string logindate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
                db.ExcuteCommandSql("update BS_Admin set LoginDate='" + logindate + "' where UserID='" + strUserID + "' ");
                Dictionary<string, string> ckeys = new Dictionary<string, string>();
                ckeys.Add("AdminUserID", strUserID);
                ckeys.Add("UserLoginTime", logindate);
                // Without the remember box no Expires_Day entry is added; with it the value is 7
                // days.
                if (CookieDays.Checked)
                {
                    ckeys.Add("Expires_Day", "7");//七天过期
                }

                // The keys and the user type must be set on ar before SetCookies is called.
                ar.CookieKeyValue = ckeys;
                ar.CookieUserType = "talnorex_B04_Ad";
                ar.SetCookies();
                //管理员页面
                Response.Redirect("~/Admin/index.aspx");
            }
            else
            {
                LabMsg.Text = strErr;
            }
        }
    }
}
