/*
 * Builds signed login cookies for three kinds of users and reads them back. It uses them to fetch
 * the current user's name, ID and picture, to check whether that user may open the current page,
 * and to read a few values from BS_Config. SetCookies writes the entries of CookieKeyValue under
 * the cookie named by CookieUserType, then adds an HMAC-SHA256 signature made by CookieSign.
 * SessionAdmin, SessionTea and SessionStu recompute that signature on every request and give back
 * the user ID only when it matches. AdminRight, TeaRight and StuRight combine that ID with the
 * page name taken from the request URL, a role/menu join and a login-time comparison, and they
 * report failures through ShowUI. CookieKey must be present in app settings: without it SetCookies
 * throws and every session lookup returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;

namespace Elrorex.App_Code
{
    /// <summary>
    /// 用户权限脚本
    /// </summary>
    public class AccessRight
    {
        /// <summary>
        /// Each AccessRight gets its own database helper and UI helper; every query and message in
        /// this class goes through these two fields.
        /// </summary>
        ClassDatabase db = new ClassDatabase();
        ShowUI ui = new ShowUI();
        /// <summary>
        /// 当前系统版本号
        /// </summary>
        public string Version = "1.0.3.5P";
        public string SitePowered = "Powered by vendor.example";
        public string SitePoweredUrl = "javascript:window.open('http://www.vendor.example')";

        /// <summary>
        /// 注册控制中心地址
        /// </summary>
        public string RegServer = System.Configuration.ConfigurationManager.AppSettings["RegServer"];
        /// <summary>
        /// 登陆Cookie的签名密钥
        /// </summary>
        public string CookieKey = System.Configuration.ConfigurationManager.AppSettings["CookieKey"];
        /// <summary>
        /// 当前系统类型 -用于校验的验证码
        /// </summary>
        public string SysType = "B04";
        /// <summary>
        /// 网站名称
        /// </summary>
        /// <returns>通过系统配置表读出名称</returns>
        /// 
        public string SiteName()
        {
            // Default name, returned when the query throws, finds no row, or the stored value is
            // "N".
            string SN = "talnorex CRM";
            SqlDataReader tmpdr = null;
            try
            {
                string str = "select ConfigValue from BS_Config where ConfigCode='C012'";
                tmpdr = db.ExcuteReader(str);
                // If several rows match, the last one read decides the name; a value of exactly
                // "N" keeps whatever name was already held.
                while (tmpdr.Read())
                {
                    SN = tmpdr[0].ToString() == "N" ? SN : tmpdr[0].ToString();
                }
                return SN;
            }
            catch
            {
                // Any exception while querying or reading falls back to the default name instead
                // of propagating to the page.
                return SN;
            }
            finally
            {
                // The reader is closed on every path; it stays null, and nothing is closed, when
                // ExcuteReader itself threw.
                if (tmpdr != null)
                {
                    tmpdr.Close();
                }
            }
        }
        /// <summary>
        /// Cookie 字典KEY-VALUE 集合
        /// </summary>
        public Dictionary<string, string> CookieKeyValue { get; set; }
        /// <summary>
        /// 登陆权限类型
        /// </summary>
        public string CookieUserType { get; set; }
        /// <summary>
        /// 记录COOKIE
        /// Expires_Day  用来记录cookie失效的时间
        /// </summary>
        public void SetCookies()
        {
            //生成Cookie（先生成新的cookie,再添加内容）
            HttpCookie LoginCookie = new HttpCookie(CookieUserType);
            // CookieUserType and CookieKeyValue must both be set before this call. The
            // "Expires_Day" entry is not stored as a value; instead it sets the expiry to now plus
            // that many days, so "7" expires the cookie seven days from now. Convert.ToInt16
            // throws on non-numeric text or on values above 32767.
            foreach (KeyValuePair<string, string> kv in CookieKeyValue)
            {
                if (kv.Key == "Expires_Day")
                {
                    LoginCookie.Expires = DateTime.Now.AddDays(Convert.ToInt16(kv.Value));
                }
                else
                {
                    LoginCookie.Values.Add(kv.Key, kv.Value);
                }
            }
            // Sign is added after all other values, so the signature covers every stored key;
            // readers recompute it over the same keys while skipping Sign itself.
            LoginCookie.Values.Add("Sign", CookieSign(LoginCookie));
            HttpContext.Current.Response.AppendCookie(LoginCookie);
        }
        /// <summary>
        /// Cookie 签名：以密钥对Cookie名称及各项值做 HMAC，客户端无法改写
        /// </summary>
        protected string CookieSign(HttpCookie LoginCookie)
        {
            // The signed text is the cookie name followed by "&key=value" for every key except
            // Sign, in collection order. For example, a cookie named N with UserID=5 and
            // UserLoginTime=t gives "N&UserID=5&UserLoginTime=t". Because the name is part of the
            // text, a signature does not match under a different cookie name.
            StringBuilder sb = new StringBuilder(LoginCookie.Name);
            foreach (string key in LoginCookie.Values.AllKeys)
            {
                if (key != "Sign")
                {
                    sb.Append("&" + key + "=" + LoginCookie.Values[key]);
                }
            }
            // Throwing here, rather than signing with an empty key, makes SetCookies fail and
            // makes each Session* method fall into its catch and return "".
            if (string.IsNullOrEmpty(CookieKey))
            {
                throw new Exception("未设定CookieKey");
            }
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(CookieKey)))
            {
                // The 32-byte hash becomes 64 uppercase hex characters once the dashes are
                // removed; the readers compare it as an exact, case-sensitive string.
                return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()))).Replace("-", "");
            }
        }
        //清除指定的cookie
        public void ClearCookie()
        {
            // A value-less cookie with the same name and yesterday's expiry tells the browser to
            // discard the stored one; CookieUserType must name the cookie to clear.
            HttpCookie LoginCookie = new HttpCookie(CookieUserType);
            LoginCookie.Expires = DateTime.Now.AddDays(-1);
            HttpContext.Current.Response.AppendCookie(LoginCookie);
        }
        /// <summary>
        /// 管理员 取ID session
        /// </summary>
        /// <returns></returns>
        public string SessionAdmin()
        {
            try
            {
                // Returns AdminUserID only when the stored Sign equals a freshly computed
                // signature. A missing cookie, a missing key or an unset CookieKey throws and ends
                // in the catch with "". Single quotes are removed because callers place the ID
                // inside quoted SQL literals.
                HttpCookie LoginCookie = HttpContext.Current.Request.Cookies["talnorex_B04_Ad"];
                return LoginCookie.Values["Sign"] == CookieSign(LoginCookie) ? LoginCookie.Values["AdminUserID"].ToString().Replace("'", "") : "";
            }
            catch
            {
                return "";

            }
        }
        /// <summary>
        /// 谈单员 取ID session
        /// </summary>
        /// <returns></returns>
        public string SessionTea()
        {
            try
            {
                HttpCookie LoginCookie = HttpContext.Current.Request.Cookies["talnorex_A15_Tea"];
                // Same check as SessionAdmin, applied to the teacher cookie and its TeaUserID
                // value.
                return LoginCookie.Values["Sign"] == CookieSign(LoginCookie) ? LoginCookie.Values["TeaUserID"].ToString().Replace("'", "") : "";
            }
            catch
            {
                return "";

            }
        }
        /// <summary>
        /// 学员 取ID session
        /// </summary>
        /// <returns></returns>
        public string SessionStu()
        {
            try
            {
                HttpCookie LoginCookie = HttpContext.Current.Request.Cookies["talnorex_A15_Stu"];
                // Same check as SessionAdmin, applied to the student cookie and its StuUserID
                // value.
                return LoginCookie.Values["Sign"] == CookieSign(LoginCookie) ? LoginCookie.Values["StuUserID"].ToString().Replace("'", "") : "";
            }
            catch
            {
                return "";

            }
        }
        /// <summary>
        /// 取session
        /// </summary>
        /// <returns></returns>
        protected string UserLoginTime(string UserType)
        {
            try
            {
                // Reads UserLoginTime from the named cookie without checking its signature; a
                // missing cookie or key ends in the catch with "". The *Right methods compare this
                // text with the LoginDate column.
                return HttpContext.Current.Request.Cookies[UserType].Values["UserLoginTime"].ToString();
            }
            catch
            {
                return "";

            }
        }
        /// <summary>
        /// 取用户的 信息，通过当前管理员session 取
        /// </summary>
        /// <returns></returns>
        public UserInfo GetUserInfo()
        {
            string str = "";
            UserInfo model = new UserInfo();
            // The key comes from SessionAdmin, so with no valid cookie the lookup uses an empty
            // UserID. If no row matches, every property stays null; if several match, the last
            // row's values remain.
            str = "select ID,UserID,UserName,AdminType from BS_Admin where UserID='" + SessionAdmin() + "'";
            SqlDataReader tmpdr = db.ExcuteReader(str);
            while (tmpdr.Read())
            {
                model.ID = tmpdr[0].ToString();
                model.UserID = tmpdr[1].ToString();
                model.UserName = tmpdr[2].ToString();
                model.AdminType = tmpdr[3].ToString();
            }
            tmpdr.Close();
            return model;
        }
        /// <summary>
        /// 根据各自用户表获取用户名
        /// </summary>
        /// <param name="str">来源:admin/tea/stu</param>
        /// <returns></returns>
        public string GetNameByUserID(string str)
        {
            string name = "";
            string sql = "";
            // Only "admin", "tea" and "stu" build a query, each reading its own table with the
            // matching Session* ID; any other value leaves sql as an empty string.
            switch (str)
            {
                case "admin":
                    sql = "select UserName from BS_Admin where UserID='" + SessionAdmin() + "'";
                    break;
                case "tea":
                    sql = "select TeaName from Teacher where UserID='" + SessionTea() + "'";
                    break;
                case "stu":
                    sql = "select StuName from Student where UserID='" + SessionStu() + "'";
                    break;
            }
            SqlDataReader tmpdr = db.ExcuteReader(sql);
            while (tmpdr.Read())
            {
                // The last row read wins; with no row the method returns "".
                name = tmpdr[0].ToString();
            }
            tmpdr.Close();
            return name;
        }
        /// <summary>
        /// 根据各自用户表获取用户ID
        /// </summary>
        /// <param name="str">来源:admin/tea/stu</param>
        /// <returns></returns>
        public string GetIDByUserID(string str)
        {
            string ID = "";
            string sql = "";
            // Same dispatch as GetNameByUserID, but it returns the table's ID column rather than
            // the login UserID held in the cookie.
            switch (str)
            {
                case "admin":
                    sql = "select ID from BS_Admin where UserID='" + SessionAdmin() + "'";
                    break;
                case "tea":
                    sql = "select ID from Teacher where UserID='" + SessionTea() + "'";
                    break;
                case "stu":
                    sql = "select ID from Student where UserID='" + SessionStu() + "'";
                    break;
            }
            SqlDataReader tmpdr = db.ExcuteReader(sql);
            while (tmpdr.Read())
            {
                // The last row read wins; with no row the method returns "".
                ID = tmpdr[0].ToString();
            }
            tmpdr.Close();
            return ID;
        }
        /// <summary>
        /// 获取用户的 用户头像
        /// </summary>
        /// <param name="str">来源:admin/tea/stu</param>
        /// <returns></returns>
        public string GetFaceImageByUserID(string str)
        {
            string path = "";
            string sql = "";
            // Same dispatch as GetNameByUserID, reading the FaceImage column; the stored value is
            // returned as is.
            switch (str)
            {
                case "admin":
                    sql = "select FaceImage from BS_Admin where UserID='" + SessionAdmin() + "'";
                    break;
                case "tea":
                    sql = "select FaceImage from Teacher where UserID='" + SessionTea() + "'";
                    break;
                case "stu":
                    sql = "select FaceImage from Student where UserID='" + SessionStu() + "'";
                    break;
            }
            SqlDataReader tmpdr = db.ExcuteReader(sql);
            while (tmpdr.Read())
            {
                path = tmpdr[0].ToString();
            }
            tmpdr.Close();
            return path;
        }
        /// <summary>
        /// 系统管理员,根据专有权限Url来判断是否跳转
        /// 通过 error 判断,20 请登陆系统,30 登陆账号无权限,40 授权超时
        /// 需要各个账号表的登陆时间 和 主表左每个账号的关联
        /// </summary>
        /// <returns></returns>
        public void AdminRight()
        {
            int error = 0;   //不赋初值的话，编译过不去
            // The method returns nothing. On failure it only calls ui.ShowPage, so whether the
            // request continues depends on what ShowPage does.
            string AdminID = SessionAdmin();
            if (AdminID == "")
            {
                error = 20;
            }
            else
            {
                try
                {
                    string url = HttpContext.Current.Request.Url.ToString();
                    // Keeps the text before the first ".aspx", takes what follows its last '/',
                    // and appends ".aspx" again. A request for /Admin/User/List.aspx?id=3 becomes
                    // "List.aspx"; the query string is lost with the split.
                    url = url.Split(new string[] { ".aspx" }, StringSplitOptions.RemoveEmptyEntries).GetValue(0).ToString().Substring(
                                       url.Split(new string[] { ".aspx" }, StringSplitOptions.RemoveEmptyEntries).GetValue(0).ToString().LastIndexOf('/') + 1
                                    ) + ".aspx";
                    url = url.Replace("'", "");
                    // Rows come back only when the admin has State 'Y' and holds, through an
                    // admin-type role, a menu entry whose PageFileName is this page. LoginDate is
                    // formatted with style 120 (yyyy-mm-dd hh:mi:ss) so that it can be compared as
                    // text with the cookie value.
                    string str = string.Format(@"
                                      select A.ID,CONVERT(VARCHAR(20),A.LoginDate,120) as LoginDate from BS_Admin A
                                      inner join BS_RoleMapUser RU on RU.UserID=A.ID
                                      inner join BS_RoleMapMenu RM on RM.RoleID=RU.RoleID
                                      inner join BS_Menu M on M.ID=RM.MenuID
                                      where A.UserID='{0}' and M.PageFileName='{1}'
                                      and A.State='Y' and RU.RoleType='admin' and M.PageType='admin'", AdminID, url);
                    DataTable dt = db.SqlDataTable(str);
                    if (dt.Rows.Count > 0)
                    {
                        // Only the first row's date is checked. A cookie login time that differs
                        // from the table, for example after LoginDate was changed, gives 40.
                        if (UserLoginTime("talnorex_B04_Ad") == dt.Rows[0][1].ToString())  //session 是字符串
                        {
                            error = 0;
                        }
                        else
                        {
                            error = 40;
                        }
                    }
                    else
                    {
                        error = 30;
                    }
                }
                catch (Exception ex)
                {
                    // After an exception, error is still 0, so the switch below adds nothing; the
                    // only output is the exception message passed to ShowPage.
                    ui.ShowPage(ex.Message);
                }
            }
            // Admin failures use ShowPage, while TeaRight and StuRight use ShowPagePublic for the
            // same codes.
            switch (error)
            {
                case 20:
                    ui.ShowPage("请登陆系统");
                    break;
                case 30:
                    ui.ShowPage("登陆的账号无权限");
                    break;
                case 40:
                    ui.ShowPage("授权超时,或已在其他地方登陆,请重新登陆");
                    break;
                case 0:
                    break;
                default:
                    ui.ShowPage("出现未知错误");
                    break;
            }
        }
        /// <summary>
        /// 谈单员权限
        /// </summary>
        public void TeaRight()
        {
            int error = 0;   //不赋初值的话，编译过不去
            // Works like AdminRight but against Teacher, with teacher-type roles and menus and the
            // teacher cookie. Failure codes go to ShowPagePublic, while exceptions still go to
            // ShowPage.
            string TeaID = SessionTea();
            if (TeaID == "")
            {
                error = 20;
            }
            else
            {
                try
                {
                    // Page name is derived exactly as in AdminRight.
                    string url = HttpContext.Current.Request.Url.ToString();
                    url = url.Split(new string[] { ".aspx" }, StringSplitOptions.RemoveEmptyEntries).GetValue(0).ToString().Substring(
                                       url.Split(new string[] { ".aspx" }, StringSplitOptions.RemoveEmptyEntries).GetValue(0).ToString().LastIndexOf('/') + 1
                                    ) + ".aspx";
                    url = url.Replace("'", "");
                    string str = string.Format(@"
                                      select T.ID,CONVERT(VARCHAR(20),T.LoginDate,120) as LoginDate from Teacher T
                                      inner join BS_RoleMapUser RU on RU.UserID=T.ID
                                      inner join BS_RoleMapMenu RM on RM.RoleID=RU.RoleID
                                      inner join BS_Menu M on M.ID=RM.MenuID
                                      where T.UserID='{0}' and M.PageFileName='{1}'
                                      and T.State='Y' and RU.RoleType='teacher' and M.PageType='teacher'", TeaID, url);
                    DataTable dt = db.SqlDataTable(str);
                    if (dt.Rows.Count > 0)
                    {
                        if (UserLoginTime("talnorex_A15_Tea") == dt.Rows[0][1].ToString())
                        {
                            error = 0;
                        }
                        else
                        {
                            error = 40;
                        }
                    }
                    else
                    {
                        error = 30;
                    }
                }
                catch (Exception ex)
                {
                    ui.ShowPage(ex.Message);
                }
            }
            switch (error)
            {
                case 20:
                    ui.ShowPagePublic("请登陆系统");
                    break;
                case 30:
                    ui.ShowPagePublic("登陆的账号无权限");
                    break;
                case 40:
                    ui.ShowPagePublic("授权超时,或已在其他地方登陆,请重新登陆");
                    break;
                case 0:
                    break;
                default:
                    ui.ShowPagePublic("出现未知错误");
                    break;
            }
        }
        /// <summary>
        /// 学员权限
        /// </summary>
        public void StuRight()
        {
            int error = 0;   //不赋初值的话，编译过不去
            string StuID = SessionStu();
            if (StuID == "")
            {
                error = 20;
            }
            else
            {
                try
                {
                    // Unlike the other two checks, this one has no role or page test and no State
                    // filter; 30 here means no Student row has this UserID.
                    string str = @"select ID,CONVERT(VARCHAR(20),LoginDate,120) as LoginDate from Student where UserID='" + StuID + "'";
                    DataTable dt = db.SqlDataTable(str);
                    if (dt.Rows.Count > 0)
                    {
                        // As in AdminRight, the cookie login time must equal the formatted
                        // LoginDate of the first row, or the code becomes 40.
                        if (UserLoginTime("talnorex_A15_Stu") == dt.Rows[0][1].ToString())
                        {
                            error = 0;
                        }
                        else
                        {
                            error = 40;
                        }
                    }
                    else
                    {
                        error = 30;
                    }
                }
                catch (Exception ex)
                {
                    ui.ShowPage(ex.Message);
                }
            }
            switch (error)
            {
                case 20:
                    ui.ShowPagePublic("请登陆系统");
                    break;
                case 30:
                    ui.ShowPagePublic("登陆的账号无权限");
                    break;
                case 40:
                    ui.ShowPagePublic("授权超时,或已在其他地方登陆,请重新登陆");
                    break;
                case 0:
                    break;
                default:
                    ui.ShowPagePublic("出现未知错误");
                    break;
            }
        }
        /// <summary>
        /// 每页数量
        /// </summary>
        /// <returns></returns>
        public int GridViewPageSize()
        {
            // Default of 10 is used when the config row is missing.
            int pageSize = 10;
            string sql = "select ConfigValue from BS_Config where ConfigCode='C011'";
            // The reader is opened outside the try, so a failing query propagates without a close.
            // A non-numeric value makes Convert.ToInt32 throw after finally has closed the reader.
            SqlDataReader tmpdr = db.ExcuteReader(sql.ToString());
            try
            {
                while (tmpdr.Read())
                {
                    pageSize = Convert.ToInt32(tmpdr[0].ToString());
                }
            }
            finally
            {
                tmpdr.Close();
            }
            return pageSize;
        }
        /// <summary>
        /// 获取系统周期，默认10天
        /// </summary>
        /// <returns>系统周期</returns>
        public int SiteCycleDays()
        {
            // Default of 10 days is used when the config row is missing; the value is read and
            // closed the same way as in GridViewPageSize.
            int cycleDays = 10;
            string sql = "select ConfigValue from BS_Config where ConfigCode='C013'";
            SqlDataReader tmpdr = db.ExcuteReader(sql.ToString());
            try
            {
                while (tmpdr.Read())
                {
                    cycleDays = Convert.ToInt32(tmpdr[0].ToString());
                }
            }
            finally
            {
                tmpdr.Close();
            }
            return cycleDays;
        }
        /// <summary>
        /// 定义全局方法，获取当前页面的图标路径，若失败，返回icon-home
        /// </summary>
        /// <param name="UserType">admin,tea,stu</param>
        /// <returns></returns>
        public string GetIconPath(string UserType)
        {
            string str = "";
            // A null or empty UserType skips the lookup and goes straight to the default icon.
            if (!string.IsNullOrEmpty(UserType))
            {
                string url = HttpContext.Current.Request.Url.ToString();
                // Page name is derived the same way as in AdminRight; the menu row is then matched
                // on both this file name and PageType.
                url = url.Split(new string[] { ".aspx" }, StringSplitOptions.RemoveEmptyEntries).GetValue(0).ToString().Substring(
                                   url.Split(new string[] { ".aspx" }, StringSplitOptions.RemoveEmptyEntries).GetValue(0).ToString().LastIndexOf('/') + 1
                                ) + ".aspx";
                url = url.Replace("'", "");
                str = db.GetStrValbySql("select PageIco from BS_Menu where PageFileName='" + url + "' and PageType='" + UserType + "'");
            }
            // Any empty lookup result, including no matching menu row, yields "icon-home".
            if (str == "")
            {
                str = "icon-home";
            }
            return str;
        }


    }

}
