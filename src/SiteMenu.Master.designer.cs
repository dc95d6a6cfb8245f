namespace Elrorex
{
    public partial class SiteMenu
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder head;
        protected global::System.Web.UI.WebControls.Label UserName;
        protected global::System.Web.UI.WebControls.Label UserID;
        protected global::System.Web.UI.HtmlControls.HtmlForm f1;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder1;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder_Footer;
    }
}
