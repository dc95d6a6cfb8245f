namespace Elrorex
{
    public partial class BS_Config
    {
        protected global::System.Web.UI.WebControls.Label LabMsg;

        protected global::System.Web.UI.WebControls.GridView GridView1;
    }
}
