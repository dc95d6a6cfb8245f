namespace Elrorex
{
    public partial class AllCustomer
    {
        protected global::System.Web.UI.WebControls.Label LabMsg;
        protected global::System.Web.UI.WebControls.Label LabCustHours;
        protected global::System.Web.UI.WebControls.Panel PanelData;
        protected global::System.Web.UI.WebControls.Panel PanelEdit;
        protected global::System.Web.UI.WebControls.TextBox TxtStartDate;
        protected global::System.Web.UI.WebControls.TextBox TxtEndDate;
        protected global::System.Web.UI.WebControls.TextBox TxtCustPhone_Find;
        protected global::System.Web.UI.WebControls.TextBox TxtCustID_Edit;
        protected global::System.Web.UI.WebControls.TextBox TxtCustName_Edit;
        protected global::System.Web.UI.WebControls.TextBox TxtCustBirth_Edit;
        protected global::System.Web.UI.WebControls.TextBox TxtCustQQ_Edit;
        protected global::System.Web.UI.WebControls.TextBox TxtCustPhone_Edit;
        protected global::System.Web.UI.WebControls.TextBox TxtCustAddress_Edit;
        protected global::System.Web.UI.WebControls.TextBox TxtUserID_Edit;
        protected global::System.Web.UI.WebControls.DropDownList DDLCustomerType;
        protected global::System.Web.UI.WebControls.DropDownList DDLDecorateProgress;
        protected global::System.Web.UI.WebControls.DropDownList DDLFollowStage;
        protected global::System.Web.UI.WebControls.DropDownList DDLUserID;
        protected global::System.Web.UI.WebControls.DropDownList DDLCustomerSel;
        protected global::System.Web.UI.WebControls.DropDownList DDLIsDayStart;
        protected global::System.Web.UI.WebControls.DropDownList DDLCustFromID_Edit;
        protected global::System.Web.UI.WebControls.DropDownList DDLCustTypeID_Edit;
        protected global::System.Web.UI.WebControls.DropDownList DDLCustProductID_Edit;
        protected global::System.Web.UI.WebControls.DropDownList DDLUserID_Edit;
        protected global::System.Web.UI.WebControls.Button BtExport;
        protected global::System.Web.UI.WebControls.Button BtDel;
        protected global::System.Web.UI.WebControls.Button BtEditDay;
        protected global::System.Web.UI.WebControls.GridView GridView1;
        protected global::System.Web.UI.WebControls.GridView GridView2;
    }
}
