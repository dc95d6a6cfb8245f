namespace Elrorex
{
    public partial class CustomerPhoto
    {
        protected global::System.Web.UI.WebControls.Label LabMsg;
        protected global::System.Web.UI.WebControls.Button BtMenuList;
        protected global::System.Web.UI.WebControls.Button BtMenuAdd;
        protected global::System.Web.UI.WebControls.TextBox TxtCustName_Find;
        protected global::System.Web.UI.WebControls.TextBox TxtDateStart;
        protected global::System.Web.UI.WebControls.TextBox TxtDateEnd;
        protected global::System.Web.UI.WebControls.Button BtSearch;
        protected global::System.Web.UI.WebControls.Panel PanelAdd;
        protected global::System.Web.UI.WebControls.TextBox TxtCustName_Add;
        protected global::System.Web.UI.WebControls.Button BtFindCustName;
        protected global::System.Web.UI.WebControls.DropDownList DDLCustID_Add;
        protected global::System.Web.UI.HtmlControls.HtmlInputFile FacePhoto_Edit;
        protected global::System.Web.UI.WebControls.TextBox TxtPhotoDetail_Add;
        protected global::System.Web.UI.WebControls.Button BT_Add;
        protected global::System.Web.UI.WebControls.Panel PanelData;
        protected global::System.Web.UI.WebControls.Literal LiteralPhoto;
    }
}
