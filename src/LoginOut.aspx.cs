/*
 * Logs the user out on load: sets CookieUserType on a new AccessRight before calling ClearCookie,
 * then redirects to Login.aspx.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Elrorex
{
    public class LoginOut : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            App_Code.AccessRight ar = new App_Code.AccessRight();
            ar.CookieUserType = "talnorex_B04_Ad";
            ar.ClearCookie();
            Response.Redirect("~/Login.aspx");
        }
    }
}
