namespace Elrorex
{
    public partial class ViewCustomer
    {
        protected global::System.Web.UI.WebControls.Label LabTitle;
        protected global::System.Web.UI.WebControls.Label LabCustName;
        protected global::System.Web.UI.WebControls.Label LabCustFrom;
        protected global::System.Web.UI.WebControls.Label LabCustProduct;
        protected global::System.Web.UI.WebControls.Label LabCustQQ;
        protected global::System.Web.UI.WebControls.Label LabCustBirth;
        protected global::System.Web.UI.WebControls.Label LabCustType;
        protected global::System.Web.UI.WebControls.Label LabCustPhone;
        protected global::System.Web.UI.WebControls.Label LabAmount;
        protected global::System.Web.UI.WebControls.Label LabCustAddress;
        protected global::System.Web.UI.WebControls.Label LabCreateDate;
        protected global::System.Web.UI.WebControls.Label LabLastFollowDate;
        protected global::System.Web.UI.WebControls.Label LabExpirationDate;
        protected global::System.Web.UI.WebControls.Label LabExpHour;
        protected global::System.Web.UI.WebControls.Label LabCurrentDays;
        protected global::System.Web.UI.WebControls.Label LabBelongUserName;
        protected global::System.Web.UI.WebControls.GridView GridView1;
    }
}
