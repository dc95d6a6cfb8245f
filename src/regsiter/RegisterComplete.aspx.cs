/*
 * Code-behind for the page Register.aspx transfers to once registration succeeds or is already
 * complete; it declares the header and footer and does nothing on load.
 */
using ELROREX.ServerEvents;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace ELROREX.regsiter
{
    public partial class RegisterComplete : System.Web.UI.Page
    {
        protected RHead RHead;
        protected RFooter RFooter;
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }//end
}
