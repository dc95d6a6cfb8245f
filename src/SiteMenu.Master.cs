/*
 * Master page for the admin pages. On every load, it fills the user name label and sets the site
 * name, footer text, footer URL, face image path and menu HTML as fields for the markup to read.
 * The menu comes from App_Code.Menu, built with PageType admin and the current admin's ID, and
 * LoadMenu's result is kept in MenuTree.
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
    public partial class SiteMenu : System.Web.UI.MasterPage
    {
        AccessRight ar = new AccessRight();
        ServerFunction sf = new ServerFunction();
        ClassDatabase db = new ClassDatabase();
        PictureUpload p = new PictureUpload();
        protected string LocalSiteName = "";
        protected string LocalSiteFooter = "";
        protected string SitePoweredUrl = "";
        protected string FaceImagePath = "";
        public string MenuTree = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            //#用户姓名String
            UserName.Text = ar.GetNameByUserID("admin");
            //#站点名称String
            LocalSiteName = ar.SiteName();
            //#底部显示连接字符串
            LocalSiteFooter = ar.SitePowered;
            //#底部显示连接URL
            SitePoweredUrl = ar.SitePoweredUrl;
            //#用户头像路径
            FaceImagePath = p.FormatUserFacePathForSrc("admin", ar.GetFaceImageByUserID("admin"));

            // The name is fully qualified because System.Web.UI.WebControls, which also defines a
            // Menu type, is imported here.
            App_Code.Menu menu = new App_Code.Menu();
            menu.PageType = "admin";
            menu.UserID = ar.GetIDByUserID("admin");
            MenuTree = menu.LoadMenu();
        }
    }
}
