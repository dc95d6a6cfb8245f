namespace Elrorex
{
    public partial class HouseProperty
    {
        protected global::System.Web.UI.WebControls.Label LabMsg;
        protected global::System.Web.UI.WebControls.Button Button2;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.WebControls.Panel PanelAdd;
        protected global::System.Web.UI.WebControls.TextBox TxtGradeName;
        protected global::System.Web.UI.WebControls.DropDownList DDLState;
        protected global::System.Web.UI.WebControls.Button BT_Add;
        protected global::System.Web.UI.WebControls.Panel PanelData;
        protected global::System.Web.UI.WebControls.GridView GridView1;
    }
}
