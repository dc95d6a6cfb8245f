/*
 * Lists customer photos as gallery HTML and adds new photos with thumbnails. The search covers
 * active customers belonging to the signed-in admin (ar.SessionAdmin) whose photos fall in a date
 * range, optionally narrowed by customer name. Adding has two steps: BtFindCustName fills
 * DDLCustID_Add with matching customers, then BT_Add validates the chosen customer and
 * description. It saves the upload through PictureUpload under ~/CustomerPhoto/{CustomerID}/ and
 * only then inserts the CustomerPhoto row. StyleAdd and StyleList switch the search controls off
 * and on along with the panel buttons.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Elrorex.App_Code;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace Elrorex
{
    public partial class CustomerPhoto : System.Web.UI.Page
    {
        ClassDatabase db = new ClassDatabase();
        CheckFunction cf = new CheckFunction();
        AccessRight ar = new AccessRight();
        AutoTransfer at = new AutoTransfer();
        /// <summary>
        /// The shared instance builds display paths in ShowData; BT_Add creates its own
        /// PictureUpload for the upload.
        /// </summary>
        PictureUpload p = new PictureUpload();
        protected string PageIcon = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            ar.AdminRight();
            PageIcon = ar.GetIconPath("admin");
            if (!this.Page.IsPostBack)
            {
                PanelData.Visible = true;
                PanelAdd.Visible = false;

                // Defaults to an eleven-day window: on day D the start is D minus 10 and the end
                // is D, both as yyyy-MM-dd.
                TxtDateStart.Text = string.Format("{0:yyyy-MM-dd}", System.DateTime.Now.AddDays(-10));
                TxtDateEnd.Text = string.Format("{0:yyyy-MM-dd}", System.DateTime.Now);

                // Calls the search handler directly so the first load and a manual search use the
                // same path.
                BtSearch_Click(sender, e);
            }
        }

        protected void BtSearch_Click(object sender, EventArgs e)
        {
            ShowData();
        }

        protected void ShowData()
        {
            try
            {
                string DateStart = TxtDateStart.Text.ToString();
                string DateEnd = TxtDateEnd.Text.ToString();
                // Both dates must pass cf.IsDate; if either fails, no query runs and only the
                // error message changes.
                if (!cf.IsDate(DateStart) || !cf.IsDate(DateEnd))
                {
                    LabMsg.Text = "日期格式错误";
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
                else
                {
                    // The times make the range cover whole days: start 00:00:00.000 and end
                    // 23:59:59.997. The end is the last value SQL Server datetime can hold before
                    // midnight, because .999 would round to the next day.
                    DateStart = DateStart + " 00:00:00.000";
                    DateEnd = DateEnd + " 23:59:59.997";
                    string CustName = TxtCustName_Find.Text.ToString();
                    CustName = cf.InitString(CustName);
                    StringBuilder strb = new StringBuilder();
                    // Without a name filter there is no row cap; with one, the query takes at most
                    // 100 rows, as the count message states.
                    if (CustName == "")
                    {
                        strb.AppendFormat(@"select c.CustName,cp.PhotoFileName,cp.PhotoThumbName,cp.PhotoDetail,cp.CustPhoID,c.CustomerID from Customer c
                                        inner join CustomerPhoto cp on cp.CustomerID=c.CustomerID
                                        inner join BS_Admin a on a.ID=c.BelongUserID
                                        where c.State='Y' and cp.CreateDate between '{1}' and '{2}' and a.UserID='{0}'"
                        , ar.SessionAdmin(), DateStart, DateEnd);
                    }
                    else
                    {
                        strb.Clear();
                        strb.AppendFormat(@"select top 100 c.CustName,cp.PhotoFileName,cp.PhotoThumbName,cp.PhotoDetail,cp.CustPhoID,c.CustomerID from Customer c
                                        inner join CustomerPhoto cp on cp.CustomerID=c.CustomerID
                                        inner join BS_Admin a on a.ID=c.BelongUserID
                                        where c.State='Y' and cp.CreateDate between '{1}' and '{2}' and a.UserID='{0}' and c.CustName like '%{3}%'"
                        , ar.SessionAdmin(), DateStart, DateEnd, CustName);
                    }

                    // The loop reads columns by position: 0 CustName, 1 PhotoFileName, 2
                    // PhotoThumbName, 3 PhotoDetail, 4 CustPhoID, 5 CustomerID.
                    DataTable tb = db.SqlDataTable(strb.ToString());
                    StringBuilder strb2 = new StringBuilder();
                    foreach (DataRow dr in tb.Rows)
                    {
                        // The full image and the thumbnail paths are both built from the customer
                        // id plus the stored file name.
                        string PhotoPath = p.getCustomerPhotoPath(dr[5].ToString(), dr[1].ToString());
                        string PhotoThumbPath = p.getCustomerPhotoPath(dr[5].ToString(), dr[2].ToString());
                        // The photo id is written as both the li id and its value attribute.
                        strb2.AppendFormat("<li id={0} value={0}>", dr[4]);
                        // PhotoDetail becomes the link title, and data-rel='colorbox' marks the
                        // link for the gallery viewer markup.
                        strb2.AppendFormat("<a href='{0}' title='{1}' data-rel='colorbox'>", PhotoPath, dr[3].ToString());
                        strb2.AppendFormat("<img src='{0}' />", PhotoThumbPath);
                        strb2.Append("<div class='text'>");
                        strb2.AppendFormat("<div class='inner'>{0}</div>", dr[0].ToString());
                        strb2.Append("</div>");
                        strb2.Append("</a>");
                        strb2.Append("<div class='tools tools-bottom'>");
                        // Each delete link carries the photo id as its href and value, and all
                        // delete links share the name DelPhotoN.
                        strb2.AppendFormat("<a href='{0}' name='DelPhotoN' value={0}>", dr[4]);
                        strb2.Append("<i class='icon-remove red'>删除</i>");
                        strb2.Append("</a>");
                        strb2.Append("</div>");
                        strb2.Append("</li>");
                    }

                    // The Literal's whole content is replaced on each search; an empty result
                    // writes an empty gallery.
                    LiteralPhoto.Text = strb2.ToString();

                    if (tb.Rows.Count > 0)
                    {
                        LabMsg.Text = "当前查询共有照片数：" + tb.Rows.Count + "，按人员查询时最多显示100张";
                    }
                    else
                    {
                        LabMsg.Text = "当前查询无照片，请添加";
                    }
                }
            }
            catch (Exception ex)
            {
                LabMsg.Text = ex.Message;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

        protected void BtMenuAdd_Click(object sender, EventArgs e)
        {
            PanelAdd.Visible = true;
            PanelData.Visible = false;

            // Entering add mode also hides the search inputs and disables BtSearch so the filters
            // cannot be used meanwhile.
            StyleAdd();
        }

        protected void StyleAdd()
        {
            TxtCustName_Find.Visible = false;
            TxtDateStart.Visible = false;
            TxtDateEnd.Visible = false;
            BtSearch.Enabled = false;
        }

        protected void BtMenuList_Click(object sender, EventArgs e)
        {
            PanelAdd.Visible = false;
            PanelData.Visible = true;
            ShowData();

            StyleList();
        }

        protected void StyleList()
        {
            // Restores everything StyleAdd hid and also makes BtMenuAdd visible.
            BtMenuAdd.Visible = true;
            TxtCustName_Find.Visible = true;
            TxtDateStart.Visible = true;
            TxtDateEnd.Visible = true;
            BtSearch.Enabled = true;
        }

        protected void BtFindCustName_Click(object sender, EventArgs e)
        {
            string CustName = TxtCustName_Add.Text.ToString();
            CustName = cf.InitString(CustName);
            // An empty name skips the query, so the dropdown keeps its earlier items and the count
            // below reports the previous search.
            if (CustName != "")
            {
                string strsql = string.Format(@"SELECT C.CustomerID,C.CustName
                        FROM Customer c 
                        INNER JOIN BS_Admin a on a.ID=C.BelongUserID
                        WHERE c.State='Y' and CustName like '%{0}%' and a.UserID='{1}'
                        ORDER BY C.CustName ", CustName, ar.SessionAdmin());
                db.BindDDLBySql(DDLCustID_Add, "N", "CustomerID", "CustName", strsql);
            }
            if (DDLCustID_Add.Items.Count == 0)
            {
                LabMsg.Text = "找不到包含内容(" + CustName + ")的客户";
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
            else
            {
                LabMsg.Text = "找到包含内容(" + CustName + ")的" + DDLCustID_Add.Items.Count + "个客户";
            }
        }

        protected void BT_Add_Click(object sender, EventArgs e)
        {
            bool bSuccess = true;
            string MsgString = "";

            // SelectedValue is an empty string when the dropdown has no items, which is how a
            // missing search is caught.
            string CustID = DDLCustID_Add.SelectedValue.ToString();
            string PhotoDetail = cf.InitString(TxtPhotoDetail_Add.Text.ToString());
            string PhotoFileName = string.Empty;
            string PhotoThumbName = string.Empty;
            string CustName = string.Empty;
            if (CustID == "")
            {
                bSuccess = false;
                MsgString = "请选择客户姓名";
            }
            else
            {
                // ListItem.ToString returns the item's text, that is, the customer name.
                CustName = DDLCustID_Add.SelectedItem.ToString();
            }
            if (bSuccess)
            {
                // The description is required after cf.InitString and may be at most 50
                // characters.
                if (PhotoDetail == "")
                {
                    bSuccess = false;
                    MsgString = "请输入照片说明";
                }
                else if (PhotoDetail.Length > 50)
                {
                    bSuccess = false;
                    MsgString = "照片说明不得大于50字";
                }
            }
            if (bSuccess)
            {
                string ThumbFileName = string.Empty;
                string FileName = string.Empty;

                // The input's Value is the posted file's client name; an empty value means no file
                // was chosen.
                if (!string.IsNullOrEmpty(this.FacePhoto_Edit.Value))
                {
                    // Per-customer folder, in the same format DeletePhoto uses to find the files.
                    string strPath = string.Format("~/CustomerPhoto/{0}/", CustID);
                    PictureUpload pu = new PictureUpload();

                    if (pu.UpLoadImage(FacePhoto_Edit, strPath, "thumb_", 150, 150, 1000, out FileName, out ThumbFileName, false))
                    {
                        PhotoFileName = FileName;
                        PhotoThumbName = ThumbFileName;
                    }
                    else
                    {
                        bSuccess = false;
                        // On failure, UpLoadImage returns its message in the thumbnail out
                        // parameter, which becomes the displayed error.
                        MsgString = ThumbFileName;
                    }
                }
                else
                {
                    bSuccess = false;
                    MsgString = "请选择照片";
                }
            }
            //再添加
            if (bSuccess)
            {
                try
                {
                    StringBuilder sbInsert = new StringBuilder();
                    sbInsert.AppendFormat(@" insert into CustomerPhoto(CustPhoID,CustomerID,CreateUserID
                                            ,PhotoFileName,PhotoThumbName,PhotoDetail)");
                    // The new id and CustID are written without quotes, as numbers, while the
                    // names and description are quoted below.
                    sbInsert.AppendFormat(@" values({0},{1},{2} ", at.AutoNewStrID(), CustID, ar.GetIDByUserID("admin"));
                    sbInsert.AppendFormat(@" ,'{0}','{1}','{2}') ", PhotoFileName, PhotoThumbName, PhotoDetail);
                    // The files are already on disk at this point, so an insert that throws leaves
                    // them there without a row.
                    db.ExcuteCommandSql(sbInsert.ToString());
                    LabMsg.Text = "添加客户照片成功[" + CustName + "]";
                    // Only the description is cleared; the customer selection stays, so several
                    // photos can be added for the same customer in a row.
                    TxtPhotoDetail_Add.Text = "";
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "添加客户照片失败[" + CustName + "]" + ex.Message.ToString();
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = MsgString;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }
    }
}
