namespace Elrorex
{
    public partial class CustomerFrom
    {
        protected System.Web.UI.WebControls.Label LabMsg;
        protected System.Web.UI.WebControls.Button Button2;
        protected System.Web.UI.WebControls.Button Button1;
        protected System.Web.UI.WebControls.Panel PanelAdd;
        protected System.Web.UI.WebControls.TextBox TxtGradeName;
        protected System.Web.UI.WebControls.DropDownList DDLState;
        protected System.Web.UI.WebControls.Button BT_Add;
        protected System.Web.UI.WebControls.Panel PanelData;
        protected System.Web.UI.WebControls.GridView GridView1;
    }
}
