namespace Elrorex
{
    public partial class BS_Notice
    {
        protected global::System.Web.UI.WebControls.Label LabMsg;
        protected global::System.Web.UI.WebControls.Button BtMenuList;
        protected global::System.Web.UI.WebControls.Button BtMenuAdd;
        protected global::System.Web.UI.WebControls.Button BtMenuEdit;
        protected global::System.Web.UI.WebControls.Button BtMenuDel;
        protected global::System.Web.UI.WebControls.Button BtDel;
        protected global::System.Web.UI.WebControls.Panel PanelAdd;
        protected global::System.Web.UI.HtmlControls.HtmlInputText TxtNoTitle;
        protected global::System.Web.UI.WebControls.DropDownList DDLState;
        protected global::System.Web.UI.WebControls.DropDownList DDLShowType;
        protected global::System.Web.UI.HtmlControls.HtmlTextArea TxtEditor;
        protected global::System.Web.UI.WebControls.Button BT_Add;
        protected global::System.Web.UI.WebControls.Panel PanelEdit;
        protected global::System.Web.UI.WebControls.TextBox TxtID_Edit;
        protected global::System.Web.UI.WebControls.TextBox TxtNoTitle_Edit;
        protected global::System.Web.UI.WebControls.DropDownList DDLState_Edit;
        protected global::System.Web.UI.WebControls.DropDownList DDLShowType_Edit;
        protected global::System.Web.UI.HtmlControls.HtmlTextArea TxtEditorEdit;
        protected global::System.Web.UI.WebControls.Button BT_Edit;
        protected global::System.Web.UI.WebControls.Panel PanelData;
        protected global::System.Web.UI.WebControls.GridView GridView1;
    }
}
