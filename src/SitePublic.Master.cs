/*
 * Master page for the public pages. On every load, it stores AccessRight's SiteName result in
 * LocalSiteName for the markup to read.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Elrorex.App_Code;

namespace Elrorex
{
    public partial class SitePublic : System.Web.UI.MasterPage
    {
        AccessRight ar = new AccessRight();
        protected string LocalSiteName = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            LocalSiteName = ar.SiteName();
        }
    }
}
