namespace Elrorex
{
    public partial class ViewComplain
    {
        protected global::System.Web.UI.WebControls.Label LabTitle;
        protected global::System.Web.UI.WebControls.Label LabCustomerName;
        protected global::System.Web.UI.WebControls.Label LabDisposeUserName;
        protected global::System.Web.UI.WebControls.Label LabComplainUserName;
        protected global::System.Web.UI.WebControls.Label LabState;
        protected global::System.Web.UI.WebControls.Label LabComplainDate;
        protected global::System.Web.UI.WebControls.Label LabDisposeDate;
        protected global::System.Web.UI.WebControls.Label LabComplainTitle;
        protected global::System.Web.UI.WebControls.Label LabComplainContent;
    }
}
