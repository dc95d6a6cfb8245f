namespace Elrorex
{

    public partial class DelayMyCustomer
    {
        protected global::System.Web.UI.WebControls.Label LabMsg;
        protected global::System.Web.UI.WebControls.Button BtMenuList;
        protected global::System.Web.UI.WebControls.Button BtMenuTrans;
        protected global::System.Web.UI.WebControls.Button BtMenuTransAll;
        protected global::System.Web.UI.WebControls.TextBox TxtStartDate;
        protected global::System.Web.UI.WebControls.TextBox TxtEndDate;
        protected global::System.Web.UI.WebControls.DropDownList DDLCustomerType;
        protected global::System.Web.UI.WebControls.DropDownList DDLDecorateProgress;
        protected global::System.Web.UI.WebControls.DropDownList DDLFollowStage;
        protected global::System.Web.UI.WebControls.TextBox TxtCustPhone_Find;
        protected global::System.Web.UI.WebControls.Button BtSearch;
        protected global::System.Web.UI.WebControls.Panel PanelTransAll;
        protected global::System.Web.UI.WebControls.TextBox TxtDelayDays_P;
        protected global::System.Web.UI.WebControls.Label LabCustCount;
        protected global::System.Web.UI.WebControls.TextBox TxtCustomerTransName_P;
        protected global::System.Web.UI.WebControls.GridView GridView3;
        protected global::System.Web.UI.WebControls.Button BT_Trans_P;
        protected global::System.Web.UI.WebControls.Panel PanelTrans;
        protected global::System.Web.UI.WebControls.TextBox TxtDelayDays;
        protected global::System.Web.UI.WebControls.TextBox TxtCustomerTransName_C;
        protected global::System.Web.UI.WebControls.GridView GridView2;
        protected global::System.Web.UI.WebControls.Button BT_Trans_C;
        protected global::System.Web.UI.WebControls.Panel PanelData;
        protected global::System.Web.UI.WebControls.GridView GridView1;
    }
}
