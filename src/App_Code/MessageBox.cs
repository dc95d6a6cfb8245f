using System.Web;
using System.Web.UI;

namespace ELROREX.ServerEvents
{
    /// <summary>
    /// 浏览器提示框
    /// </summary>
    public static class MessageBox
    {
        //弹出提示
        public static void Show(Page page, string msg)
        {
            // JavaScriptStringEncode with quotes wraps and escapes the text as a JS string. The
            // fixed key means only the first message registered in a request is emitted.
            page.ClientScript.RegisterStartupScript(page.GetType(), "MessageBox", "alert(" + HttpUtility.JavaScriptStringEncode(msg, true) + ");", true);
        }

        //弹出提示后转向指定页面
        public static void ShowAndRedirect(Page page, string msg, string url)
        {
            page.ClientScript.RegisterStartupScript(page.GetType(), "MessageBox", "alert(" + HttpUtility.JavaScriptStringEncode(msg, true) + ");location.href=" + HttpUtility.JavaScriptStringEncode(url, true) + ";", true);
        }
    }
}
