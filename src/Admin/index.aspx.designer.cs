namespace Elrorex
{
    public partial class index
    {
        protected global::System.Web.UI.WebControls.Label LabMsg;
        protected global::System.Web.UI.WebControls.Label LabUserID;
        protected global::System.Web.UI.WebControls.Label LabUserName;
        protected global::System.Web.UI.WebControls.Label LabEditDate;
        protected global::System.Web.UI.WebControls.Label LabAdminType;
        protected global::System.Web.UI.WebControls.Label LabCustomerApply;
        protected global::System.Web.UI.WebControls.Panel PalDelay;
        protected global::System.Web.UI.WebControls.Label LabCustomerDelay;
    }
}
