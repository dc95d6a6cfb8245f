namespace Elrorex
{
    public partial class MyCustomer
    {
        protected global::System.Web.UI.WebControls.Label LabMsg;
        protected global::System.Web.UI.WebControls.Button BtMenuList;
        protected global::System.Web.UI.WebControls.Button BtMenuAdd;
        protected global::System.Web.UI.WebControls.TextBox TxtStartDate;
        protected global::System.Web.UI.WebControls.TextBox TxtEndDate;
        protected global::System.Web.UI.WebControls.DropDownList DDLCustomerType;
        protected global::System.Web.UI.WebControls.DropDownList DDLDecorateProgress;
        protected global::System.Web.UI.WebControls.DropDownList DDLFollowStage;
        protected global::System.Web.UI.WebControls.TextBox TxtCustPhone_Find;
        protected global::System.Web.UI.WebControls.Button BtSearch;
        protected global::System.Web.UI.WebControls.Panel PanelEdit;
        protected global::System.Web.UI.WebControls.TextBox TxtCustName_Edit;
        protected global::System.Web.UI.WebControls.TextBox TxtCustID_Edit;
        protected global::System.Web.UI.WebControls.DropDownList DDLCustFromID_Edit;
        protected global::System.Web.UI.WebControls.DropDownList DDLCustProductID_Edit;
        protected global::System.Web.UI.WebControls.TextBox TxtCustQQ_Edit;
        protected global::System.Web.UI.WebControls.TextBox TxtCustBirth_Edit;
        protected global::System.Web.UI.WebControls.DropDownList DDLCustTypeID_Edit;
        protected global::System.Web.UI.WebControls.TextBox TxtCustPhone_Edit;
        protected global::System.Web.UI.WebControls.TextBox TxtCustAddress_Edit;
        protected global::System.Web.UI.WebControls.Button BT_Edit;
        protected global::System.Web.UI.WebControls.Panel PanelAdd;
        protected global::System.Web.UI.WebControls.TextBox TxtCustName_Add;
        protected global::System.Web.UI.WebControls.DropDownList DDLFromID_Add;
        protected global::System.Web.UI.WebControls.DropDownList DDLProductID_Add;
        protected global::System.Web.UI.WebControls.TextBox TxtCustQQ_Add;
        protected global::System.Web.UI.WebControls.TextBox TxtCustBirth_Add;
        protected global::System.Web.UI.WebControls.DropDownList DDLTypeID_Add;
        protected global::System.Web.UI.WebControls.TextBox TxtCustPhone_Add;
        protected global::System.Web.UI.WebControls.TextBox TxtCustAddress_Add;
        protected global::System.Web.UI.WebControls.DropDownList DDLCustomerFollowType_Add;
        protected global::System.Web.UI.WebControls.DropDownList DDLDecorateProgress_Add;
        protected global::System.Web.UI.WebControls.DropDownList DDLFollowStage_Add;
        protected global::System.Web.UI.WebControls.DropDownList DDLHouseModel_Add;
        protected global::System.Web.UI.WebControls.DropDownList DDLHouseProperty_Add;
        protected global::System.Web.UI.WebControls.DropDownList DDLFollowMark_Add;
        protected global::System.Web.UI.WebControls.TextBox TxtCFOther_Add;
        protected global::System.Web.UI.WebControls.Button BT_Add;
        protected global::System.Web.UI.WebControls.Panel PanelData;
        protected global::System.Web.UI.WebControls.GridView GridView1;
    }
}
