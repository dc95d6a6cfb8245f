/*
 * Host-side helpers. One sends an HTTP form POST carrying a single URL-encoded field "s" and
 * returns the trimmed response text. One uses WMI to list the MAC addresses of IP-enabled adapters
 * together with an IP address. One builds a key code from AccessRight.SysType plus part of an MD5
 * of SysType and the given string. The three methods are independent, and GetMacCodeForKey only
 * reads SysType from a newly created AccessRight.
 */
using System;
using System.Text;
using System.Web;
using System.Net;
using System.Management;




namespace Elrorex
{
    public class ServerFunction
    {
        /// <summary>
        /// 跨域请求
        /// </summary>
        /// <param name="PostData">请求参数</param>
        /// <param name="url">请求链接</param>
        /// <param name="isProxy">是否代理</param>
        /// <returns></returns>
        public string RequestPost(string PostData, string url, bool isProxy)
        {
            string result = "";
            try
            {
                // The body is "s=" followed by the URL-encoded PostData, sent as UTF-8 bytes.
                byte[] postData = System.Text.Encoding.UTF8.GetBytes("s=" + HttpUtility.UrlEncode(PostData));
                WebClient webClient = new WebClient();
                //发送请求
                webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                webClient.Headers.Add("ContentLength", PostData.Length.ToString());
                //开启代理
                if (isProxy)
                {
                    webClient.Proxy = WebRequest.GetSystemWebProxy();
                }
                //获取服务器回应
                byte[] responseData = webClient.UploadData(url, "POST", postData);
                // The reply is decoded as UTF-8 and trimmed before it is returned.
                result = System.Text.Encoding.UTF8.GetString(responseData);
                postData = null;
                responseData = null;
                webClient.Dispose();
                return result.Trim();
            }
            catch (Exception)
            {
                // Any failure, whether network, URL or a null PostData, returns the text "Err0"
                // instead of throwing.
                result = "Err0";
            }
            return result;
        }

        //获取 本机的 Mac 地址+IP
        public string GetMAC()
        {
            string mac_src = "";
            string ip = "";
            ManagementClass mc;
            mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                // MACs of all enabled adapters are joined with no separator, while ip keeps the
                // first address of the last enabled adapter that has one; two adapters give
                // "MAC1MAC2|ip".
                if ((bool)mo["IPEnabled"])
                {
                    mac_src += mo["MACAddress"].ToString();
                    string[] temp = (string[])mo["IPAddress"];
                    if (temp.Length != 0)
                    {
                        ip = temp[0];
                    }
                }
            }
            return mac_src + "|" + ip;
        }
        //根据传入的字符转成系统类型加16位的校验码
        public string GetMacCodeForKey(string str)
        {
            // Creating AccessRight also runs its field initialisers, including the app-settings
            // reads and its database and UI helpers.
            App_Code.AccessRight AC = new App_Code.AccessRight();
            str = AC.SysType + str;
            // The result is SysType followed by the 16 middle uppercase hex characters of the MD5
            // of SysType plus str; with "B04" that makes 19 characters.
            str = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").ToUpper().Substring(8, 16);
            return AC.SysType + str;
        }

    }
}
