/*
 * Shows a customer's details and follow-up history for the numeric ID in the query string.
 * ShowData runs one query that joins Customer to its lookup tables and to each CustomerFollow row.
 * It binds all rows to GridView1 and reads the customer fields from the first row. Phone and QQ
 * are masked for saler users who do not own the customer. The expiry labels and client notices
 * depend on TypeAttribute, IsDayStart and DelayDays. Errors reach ShowUI.ShowPagePublic through
 * bSuccess and ErrMsg, and paging reruns ShowData.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Text;
using Elrorex.App_Code;
using System.Drawing;

namespace Elrorex
{
    public partial class ViewCustomer : System.Web.UI.Page
    {
        ClassDatabase db = new ClassDatabase();
        AccessRight ar = new AccessRight();
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                ShowData();
            }
        }

        protected void ShowData()
        {
            bool bSuccess = true;
            string ErrMsg = "";
            try
            {
                CheckFunction myToolCheck = new CheckFunction();
                // InitString runs before the empty and numeric checks, so the query receives the
                // cleaned value.
                string ID = System.Web.HttpContext.Current.Request.QueryString["ID"];
                ID = myToolCheck.InitString(ID);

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
                    // CustomerFollow is inner-joined, so a customer with no follow-up rows returns
                    // nothing and is reported as missing; the source, type and product lookups
                    // must also have State Y. ExpirationDate is LastFollowDate plus CurrentDays.
                    // ExpHour counts hours from that moment to now, so it is negative before
                    // expiry. For example, CurrentDays 3 with a follow-up 48 hours ago gives about
                    // -24. Rows are ordered by CFTrans descending.
                    strSql.AppendFormat(@"  SELECT c.CustomerID,c.CustName,c.CustAddress,cf.FromName,ct.TypeName,c.Amount,c.DelayDays,
                                            cp.ProductName,c.CustPhone,c.CustQQ,c.CustBirth,c.CurrentDays,ba.UserName as BelongUserName,ba.ID as BelongUserID,
                                            CONVERT(VARCHAR,c.CreateDate,120) as CreateDate,ct.TypeAttribute,
                                            CONVERT(VARCHAR,c.LastFollowDate,120) as LastFollowDate,
                                            CONVERT(VARCHAR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),120) as ExpirationDate,
                                            DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE()) as ExpHour,
                                            CASE cfw.CFTranType WHEN 'ADD' THEN '新增' WHEN 'EDIT' THEN '编辑' WHEN 'FOLL' THEN '跟进' WHEN 'SAFE' THEN '封存' WHEN 'ACTI' THEN '激活' WHEN 'DLAY' THEN '延期' WHEN 'TRAN' THEN '接收' ELSE '未知' END AS CFTranType,
                                            CONVERT(VARCHAR,cfw.CFDate,120) as CFDate,baf.UserName as UserNameFollow,cfw.CFTrans,
                                            ISNULL(cft.FollTypeName,'<无>') as FollTypeName,
                                            ISNULL(hm.HouseModelName,'<无>') as HouseModelName,
                                            ISNULL(hp.HousePropertyName,'<无>') as HousePropertyName,
                                            ISNULL(dp.DecorateProgressName,'<无>') as DecorateProgressName,
                                            ISNULL(fs.FollowStageName,'<无>') as FollowStageName,
                                            ISNULL(cfm.FollMarkName,'<无>') as FollMarkName,
                                            cty.TypeName,cfw.CFOther,
                                            c.IsDayStart
                                         FROM Customer c
                                            INNER JOIN CustomerFrom cf on cf.CustFromID=c.CustFromID AND cf.State='Y'
                                            INNER JOIN CustomerType ct on ct.CustomerTypeID=c.CustTypeID AND ct.State='Y'
                                            INNER JOIN CustomerProduct cp on cp.CustomerProductID=c.CustProductID AND cp.State='Y'
                                            INNER JOIN BS_Admin ba on ba.ID=c.BelongUserID
                                            INNER JOIN CustomerFollow cfw on cfw.CustomerID=c.CustomerID
                                            LEFT JOIN BS_Admin baf on baf.ID=cfw.CreateUserID
                                            LEFT JOIN CustomerFollowType cft on cft.CustFollTypeID=cfw.CFFollowType AND cft.State='Y'
                                            LEFT JOIN HouseModel hm on hm.HouseModelID=cfw.CFHouseModel and hm.State='Y'
                                            LEFT JOIN HouseProperty hp on hp.HousePropertyID=cfw.CFProperty and hp.State='Y'
                                            LEFT JOIN DecorateProgress dp on dp.DecorateProgressID=cfw.CFDecorateProgress and dp.State='Y'
                                            LEFT JOIN FollowStage fs on fs.FollowStageID=cfw.CFStage and fs.State='Y'
                                            LEFT JOIN CustomerType cty on cty.CustomerTypeID=cfw.CFType and cty.State='Y'  
                                            LEFT JOIN CustomerFollowMark cfm on cfm.CustFollMarkID=cfw.CFFollowMark AND cfm.State='Y'
                                         WHERE c.CustomerID={0} and c.State='Y' Order By cfw.CFTrans Desc ",ID);

                    DataTable myDataTable = db.SqlDataTable(strSql.ToString());
                    if (myDataTable.Rows.Count > 0)
                    {
                        // Every follow-up row goes to the grid. The customer columns repeat on
                        // each joined row, so row 0 supplies them.
                        GridView1.DataSource = myDataTable;
                        GridView1.DataBind();
                        UserInfo userInfo=ar.GetUserInfo();
                       
                        LabCustName.Text = myDataTable.Rows[0]["CustName"].ToString();
                        LabCustFrom.Text = myDataTable.Rows[0]["FromName"].ToString();
                        LabCustProduct.Text = myDataTable.Rows[0]["ProductName"].ToString();

                        // Phone and QQ show *** only when the viewer's AdminType is saler and
                        // their ID, compared as text, differs from BelongUserID. Every other
                        // viewer sees the stored values.
                        if (userInfo.AdminType=="saler" && userInfo.ID!=myDataTable.Rows[0]["BelongUserID"].ToString())
                        {
                            LabCustPhone.Text = "***";
                            LabCustQQ.Text = "***";
                        }
                        else
                        {
                            LabCustPhone.Text = myDataTable.Rows[0]["CustPhone"].ToString();
                            LabCustQQ.Text = myToolCheck.IsNullOrEmpty(myDataTable.Rows[0]["CustQQ"].ToString()) ? "<无>" : myDataTable.Rows[0]["CustQQ"].ToString();
                        }

                        LabCustAddress.Text = myDataTable.Rows[0]["CustAddress"].ToString();
                        // A CustBirth that formats as 1900-01-01 is treated as having no birthday
                        // and shows <无>.
                        LabCustBirth.Text = string.Format("{0:yyyy-MM-dd}", myDataTable.Rows[0]["CustBirth"]) == "1900-01-01" ? "<无>" : string.Format("{0:yyyy-MM-dd}", myDataTable.Rows[0]["CustBirth"]); ;
                        LabCustType.Text = myDataTable.Rows[0]["TypeName"].ToString();
                        LabCreateDate.Text = myDataTable.Rows[0]["CreateDate"].ToString();
                        LabCurrentDays.Text = myDataTable.Rows[0]["CurrentDays"].ToString()+" (天)";
                        LabLastFollowDate.Text = myDataTable.Rows[0]["LastFollowDate"].ToString();
                        LabExpHour.Text = myDataTable.Rows[0]["ExpHour"].ToString() + " (小时)";
                        LabExpirationDate.Text = myDataTable.Rows[0]["ExpirationDate"].ToString();
                        LabBelongUserName.Text = myDataTable.Rows[0]["BelongUserName"].ToString();
                        // An empty Amount shows <无>; otherwise the value gets the unit suffix.
                        LabAmount.Text = myToolCheck.IsNullOrEmpty(myDataTable.Rows[0]["Amount"].ToString()) ? "<无>" : myDataTable.Rows[0]["Amount"].ToString()+" (元)";

                        // An ExpHour of zero or more means the expiry moment has passed, so the
                        // hour label is colored red.
                        if (int.Parse(myDataTable.Rows[0]["ExpHour"].ToString()) >= 0)
                        {
                            LabExpHour.ForeColor = Color.Red;
                        }

                        // TypeAttribute safe is checked before IsDayStart N. Either one replaces
                        // the three countdown labels with N and triggers its own client script.
                        // The delay notice appears only when neither applies and DelayDays is
                        // above zero.
                        if(myDataTable.Rows[0]["TypeAttribute"].ToString()=="safe")
                        {
                            LabExpirationDate.Text = "N";
                            LabExpHour.Text = "N";
                            LabCurrentDays.Text = "N";
                            this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "JS_LTypeAttribute('show')", true);
                        }
                        else if(myDataTable.Rows[0]["IsDayStart"].ToString().Equals("N"))
                        {
                            LabExpirationDate.Text = "N";
                            LabExpHour.Text = "N";
                            LabCurrentDays.Text = "N";
                            this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "JS_LnotStart('show')", true);
                        }
                        else
                        {
                            if (int.Parse(myDataTable.Rows[0]["DelayDays"].ToString()) > 0)
                            {
                                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "JS_Ldelay('show')", true);
                            }
                        }

                    }

                    else
                    {
                        bSuccess = false;
                        ErrMsg = "请求的客户完整资料不存在";
                    }

                }

            }
            catch (Exception ex)
            {
                bSuccess = false;
                ErrMsg = "Error! " + ex.Message.ToString();
            }

            if (!bSuccess)
            {
                ShowUI myUI = new ShowUI();
                myUI.ShowPagePublic(ErrMsg);
            }
        }

        /// <summary>
        /// The grid's data source is not kept between postbacks, so changing the page reruns the
        /// full query and rebinds with the new index.
        /// </summary>
        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            GridView1.PageIndex = e.NewPageIndex;
            ShowData();
        }
    }
}
