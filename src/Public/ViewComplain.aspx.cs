/*
 * Shows one customer complaint, chosen by the numeric ID value in the query string. ShowData
 * checks the ID, runs a join of Complain, Customer and three BS_Admin lookups, and fills the
 * labels. Each failure sets bSuccess to false with a message. A single check at the end then
 * passes that message to ShowUI.ShowPagePublic.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Text;
using Elrorex.App_Code;

namespace Elrorex
{
    public partial class ViewComplain : System.Web.UI.Page
    {
        ClassDatabase db = new ClassDatabase();
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                ShowData();
            }
        }

        protected void ShowData()
        {
            // bSuccess and ErrMsg collect the outcome. Validation errors, a missing row and
            // exceptions therefore all end in the same ShowPagePublic call.
            bool bSuccess = true;
            string ErrMsg = "";
            try
            {
                CheckFunction myToolCheck = new CheckFunction();
                string ID = System.Web.HttpContext.Current.Request.QueryString["ID"];
                ID = myToolCheck.InitString(ID);

                // InitString runs first. The ID must then be non-empty and numeric before it goes
                // into the query text.
                if (myToolCheck.IsNullOrEmpty(ID))
                {
                    bSuccess = false;
                    ErrMsg = "无效的参数";
                }
                else if (!myToolCheck.IsNumeric(ID))
                {
                    bSuccess = false;
                    ErrMsg = "无效的参数";
                }
                else
                {
                    StringBuilder strSql = new StringBuilder();
                    // Customers whose State is not Y are excluded, so their complaints report as
                    // not found. The handler is left-joined, so a complaint with no DisposeUserID
                    // match still returns a row. Style 111 yields yyyy/mm/dd. A DisposeDate that
                    // style 112 renders as 19000101 becomes an empty string.
                    strSql.AppendFormat(@"select cl.ComplainID,cl.ComplainTitle,cl.State,cl.CreateDate,
                                            convert(varchar,cl.ComplainDate,111) as ComplainDate,c.CustName,
                                            case convert(varchar(10),cl.DisposeDate,112) when '19000101' then '' else convert(varchar,cl.DisposeDate,111) end as DisposeDate,
                                            a1.UserName as CreateName,a2.UserName as ComplainName,a3.UserName as DisposeName,cl.ComplainContent
                                        from Complain cl
                                        inner join Customer c on c.CustomerID=cl.CustomerID
                                        inner join BS_Admin a1 on a1.ID=cl.CreateUserID
                                        inner join BS_Admin a2 on a2.ID=cl.ComplainUserID
                                        left join BS_Admin a3 on a3.ID=cl.DisposeUserID
                                        where c.State='Y' and cl.ComplainID={0} ", ID);

                    SqlDataReader dr = db.ExcuteReader(strSql.ToString());
                    // HasRows separates no match from a match. If several rows come back, the last
                    // one read fills the labels.
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            string State = dr["State"].ToString();

                            LabCustomerName.Text = dr["CustName"].ToString();
                            LabDisposeUserName.Text = dr["DisposeName"].ToString();
                            LabComplainUserName.Text = dr["ComplainName"].ToString();

                            // DisposeDate is shown only for State Y; any other state blanks it
                            // whatever is stored. Replacing '/' with '-' turns yyyy/mm/dd into
                            // yyyy-mm-dd.
                            if (State == "Y")
                            {
                                LabState.Text = "已處理";
                                LabDisposeDate.Text = dr["DisposeDate"].ToString().Replace('/', '-');
                            }
                            else
                            {
                                LabState.Text = "未處理";
                                LabDisposeDate.Text = "";
                            }

                            LabComplainDate.Text = dr["ComplainDate"].ToString().Replace('/', '-');
                            // Title and content are HTML-encoded because a Label writes its Text
                            // into the page unchanged.
                            LabComplainTitle.Text = HttpUtility.HtmlEncode(dr["ComplainTitle"].ToString());
                            LabComplainContent.Text = HttpUtility.HtmlEncode(dr["ComplainContent"].ToString());

                        }
                    }

                    else
                    {
                        bSuccess = false;
                        ErrMsg = "请求的客户投诉资料不存在";
                    }
                    dr.Close();

                }

            }
            catch (Exception ex)
            {
                bSuccess = false;
                ErrMsg = "Error! " + ex.Message.ToString();
            }

            if (!bSuccess)
            {
                // Reached only when bSuccess was cleared, whether by validation, a missing row or
                // an exception.
                ShowUI myUI = new ShowUI();
                myUI.ShowPagePublic(ErrMsg);
            }
        }
    }
}
