namespace Elrorex
{
    public partial class BS_Admin
    {
        protected global::System.Web.UI.WebControls.Label LabMsg;

        protected global::System.Web.UI.WebControls.Button Button2;

        protected global::System.Web.UI.WebControls.Button Button1;

        protected global::System.Web.UI.WebControls.Panel PanelAdd;

        protected global::System.Web.UI.WebControls.DropDownList DDLAdminType;

        protected global::System.Web.UI.WebControls.TextBox TxtUserID;

        protected global::System.Web.UI.WebControls.TextBox TxtUserName;

        protected global::System.Web.UI.WebControls.TextBox TxtPassWord;

        protected global::System.Web.UI.WebControls.DropDownList DDLState;

        protected global::System.Web.UI.WebControls.Button BT_Add;

        protected global::System.Web.UI.WebControls.Panel PanelData;

        protected global::System.Web.UI.WebControls.GridView GridView1;
    }
}
