namespace Elrorex
{
    public partial class CustomerFollow
    {
        protected global::System.Web.UI.WebControls.Label LabMsg;
        protected global::System.Web.UI.WebControls.Button BtMenuList;
        protected global::System.Web.UI.WebControls.TextBox TxtStartDate;
        protected global::System.Web.UI.WebControls.TextBox TxtEndDate;
        protected global::System.Web.UI.WebControls.DropDownList DDLCustomerType;
        protected global::System.Web.UI.WebControls.DropDownList DDLDecorateProgress;
        protected global::System.Web.UI.WebControls.DropDownList DDLFollowStage;
        protected global::System.Web.UI.WebControls.TextBox TxtCustPhone_Find;
        protected global::System.Web.UI.WebControls.Button BtSearch;
        protected global::System.Web.UI.WebControls.Panel PanelTrack;
        protected global::System.Web.UI.WebControls.Label LabCustName;
        protected global::System.Web.UI.WebControls.Label LabCustomerID;
        protected global::System.Web.UI.WebControls.Label LabCustPhone;
        protected global::System.Web.UI.WebControls.Label LabCustQQ;
        protected global::System.Web.UI.WebControls.DropDownList DDLCustomerFollowType_Add;
        protected global::System.Web.UI.WebControls.DropDownList DDLDecorateProgress_Add;
        protected global::System.Web.UI.WebControls.DropDownList DDLTypeID_Add;
        protected global::System.Web.UI.WebControls.DropDownList DDLFollowMark_Add;
        protected global::System.Web.UI.WebControls.DropDownList DDLHouseModel_Add;
        protected global::System.Web.UI.WebControls.DropDownList DDLHouseProperty_Add;
        protected global::System.Web.UI.WebControls.DropDownList DDLFollowStage_Add;
        protected global::System.Web.UI.WebControls.TextBox TxtAmount_Add;
        protected global::System.Web.UI.WebControls.TextBox TxtCFOther_Add;
        protected global::System.Web.UI.WebControls.Button BT_Add;
        protected global::System.Web.UI.WebControls.GridView GridView2;
        protected global::System.Web.UI.WebControls.TextBox TxtCFOther_keep;
        protected global::System.Web.UI.WebControls.DropDownList DDLCustType_Safekeep;
        protected global::System.Web.UI.WebControls.Button BtSafekeep;
        protected global::System.Web.UI.WebControls.Panel PanelData;
        protected global::System.Web.UI.WebControls.GridView GridView1;
    }
}
