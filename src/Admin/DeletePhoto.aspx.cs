/*
 * Deletes one customer photo identified by the form field cpid and writes a plain success or
 * failure text as the whole response. It looks up the photo's customer id and both file names,
 * then deletes the full image and the thumbnail from ~/CustomerPhoto/{CustomerID}/ through
 * PictureUpload. The database row is removed only after both file deletions report success. An
 * exception anywhere yields the failure text.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Elrorex.App_Code;
using System.Data.SqlClient;


namespace Elrorex
{
    public class DeletePhoto : System.Web.UI.Page
    {
        AccessRight ar = new AccessRight();
        ClassDatabase db = new ClassDatabase();

        protected void Page_Load(object sender, EventArgs e)
        {
            ar.AdminRight();
            // The delete runs only when the request is not an ASP.NET postback.
            if (!this.Page.IsPostBack)
            {
                if (this.DeletePhotoSuccess())
                {
                    Response.Write("删除照片成功");
                }
                else
                {
                    Response.Write("删除照片失败");
                }
            }
        }

        protected bool DeletePhotoSuccess()
        {
            string id = Request.Form["cpid"];
            System.Text.StringBuilder strb = new System.Text.StringBuilder();
            bool bSuccess = false;
            long photoID;
            // Missing or non-numeric ids return false before any query, and the value placed in
            // the SQL is the parsed long.
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            else if (!long.TryParse(id, out photoID))
            {
                return false;
            }
            else
            {
                try
                {
                    string StrPath = string.Empty;
                    string StrPhotoName = string.Empty;
                    string StrThumbName = string.Empty;
                    
                    strb.AppendFormat(@" select c.CustomerID,c.CustName,cp.CustPhoID,cp.PhotoFileName,cp.PhotoThumbName 
                                    from Customer c
                                     inner join CustomerPhoto cp on cp.CustomerID=c.CustomerID
                                     where cp.CustPhoID={0}", photoID);
                    SqlDataReader dr = db.ExcuteReader(strb.ToString());
                    // With no matching row, the path and names stay empty and are still passed to
                    // DoDeletePhoto.
                    while (dr.Read())
                    {
                        StrPath = string.Format("~/CustomerPhoto/{0}/",dr[0].ToString());
                        StrPhotoName = dr[3].ToString();
                        StrThumbName = dr[4].ToString();
                    }
                    dr.Close();

                    PictureUpload pu = new PictureUpload();

                    // Because && short-circuits, the thumbnail is deleted only after the full
                    // image deletion returns true; if either fails, the row is kept.
                    if (pu.DoDeletePhoto(StrPath, StrPhotoName) && pu.DoDeletePhoto(StrPath, StrThumbName))
                    {
                        bSuccess = true;
                    }
                    
                    if (bSuccess)
                    {
                        strb.Clear();
                        // long.Parse(id) gives the same value as photoID, which was already
                        // checked by TryParse.
                        strb.AppendFormat(@" delete from CustomerPhoto where CustPhoID={0}", long.Parse(id));
                        db.ExcuteCommandSql(strb.ToString());
                    }
                    return bSuccess;
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
