namespace Elrorex
{
    public partial class HistoryTrans
    {
        protected global::System.Web.UI.WebControls.Label LabMsg;
        protected global::System.Web.UI.WebControls.Button BtMenuTrans;
        protected global::System.Web.UI.WebControls.Button BtMenuTransAll;
        protected global::System.Web.UI.WebControls.DropDownList DDLTransType;
        protected global::System.Web.UI.WebControls.TextBox TxtDateStart;
        protected global::System.Web.UI.WebControls.TextBox TxtDateEnd;
        protected global::System.Web.UI.WebControls.Button BtSearch;
        protected global::System.Web.UI.WebControls.Panel PanelOpen;
        protected global::System.Web.UI.WebControls.Label LabUserName;
        protected global::System.Web.UI.WebControls.Label LabCustomerTransID;
        protected global::System.Web.UI.WebControls.Label LabRowIndexID;
        protected global::System.Web.UI.WebControls.Label LabCreateDate;
        protected global::System.Web.UI.WebControls.Label LabCheckState;
        protected global::System.Web.UI.WebControls.Label LabChangeUser;
        protected global::System.Web.UI.WebControls.Label LabChangeDate;
        protected global::System.Web.UI.WebControls.Label LabCustomerTransName;
        protected global::System.Web.UI.WebControls.GridView GridView2;
        protected global::System.Web.UI.WebControls.Panel PanelApply;
        protected global::System.Web.UI.WebControls.Button BT_UnApply;
        protected global::System.Web.UI.WebControls.Panel PanelData;
        protected global::System.Web.UI.WebControls.GridView GridView1;
    }
}
