/*
 * Takes an Excel workbook posted through a FileUpload control, saves it under ~/upload/ with a
 * random name, and reads one sheet into a DataSet through OLE DB. Upload checks and saves the
 * file, then returns either the accepted extension or an error text. GetDataSetFromExcel reads the
 * file only when that result is exactly .xls or .xlsx. ExcelSheetName finds the sheet name to
 * query, ExcelDataSource fills the table, and RemoveEmptyRow drops rows whose cells are all blank.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Web;

namespace Elrorex.App_Code
{
    public class ExcelUpload
    {
        private CheckFunction cf = new CheckFunction();

        /// <summary>
        /// 从上传的Excel中获取数据集
        /// </summary>
        /// <param name="fuExcel">上传控件</param>
        /// <param name="msg">返回的文件类型或错误信息</param>
        /// <returns></returns>
        public DataSet GetDataSetFromExcel(System.Web.UI.WebControls.FileUpload fuExcel, out string msg)
        {
            DataSet ds = new DataSet();
            //以新的唯一文件名保存，不用客户端的文件名
            string filename = Guid.NewGuid().ToString("N") + System.IO.Path.GetExtension(fuExcel.FileName).ToLower();
            msg = Upload(fuExcel, filename);
            // msg carries either the extension or an error text. Anything other than an exact
            // extension, including ".xls" with a save error appended, returns null and leaves the
            // text in msg for the caller.
            if (msg != ".xls" && msg != ".xlsx")
            {
                ds = null;
            }
            else
            {
                string path = HttpContext.Current.Server.MapPath("~/upload/") + filename;
                // Uses the first name the schema query lists. A workbook that lists none makes the
                // [0] index throw.
                ds = ExcelDataSource(path, ExcelSheetName(path, msg)[0].ToString(), msg);
            }
            return ds;
        }

        #region 公用检查函数
        //Excel上传验证
        private string Upload(System.Web.UI.WebControls.FileUpload myFileUpload, string filename)
        {
            bool IsAllowUpload = false;
            string[] allowExtensions = { ".xls", ".xlsx" }; //设定只能上传excel档
            string msg = "";//是否是允许的文件类型
            string strPath = HttpContext.Current.Request.MapPath("~/upload/");//接收文件的路径

            if (myFileUpload.HasFile)
            {
                string fileExtension = System.IO.Path.GetExtension(myFileUpload.FileName).ToLower();

                // Compares the lowercased extension with each allowed one. On a match, msg becomes
                // that extension, which is the success signal read by GetDataSetFromExcel.
                for (int i = 0; i < allowExtensions.Length; i++)
                {
                    if (fileExtension == allowExtensions[i])
                    {
                        IsAllowUpload = true;
                        msg = allowExtensions[i];
                    }
                }

                if (IsAllowUpload)
                {
                    int fileSize = myFileUpload.PostedFile.ContentLength;
                    // Accepted sizes run from 51 to 1048575 bytes. A file of 50 bytes or less
                    // counts as having no data, and 1048576 bytes (1 MiB) or more is refused.
                    if (fileSize <= 50)
                    {
                        msg = "上传的文件没有资料";
                    }
                    else if (fileSize >= 1048576)
                    {
                        msg = "上传的文件超过1M";
                    }
                    else
                    {
                        try
                        {
                            myFileUpload.SaveAs(strPath + filename);
                        }
                        catch (Exception e)
                        {
                            // Appending the error makes msg differ from ".xls" and ".xlsx", which
                            // is how the caller learns the save failed.
                            msg += e.Message;
                        }
                    }
                }
                else
                {
                    // The refusal message includes the client's file name as posted.
                    msg = "不允许上传其他类型的文件：" + myFileUpload.PostedFile.FileName + "";
                }
            }
            else
            {
                msg = "请选择要上传的Excel文件";
            }
            return msg;
        }
        #endregion

        #region 自定义检查函数
        //读取Excel
        protected DataSet ExcelDataSource(string filepath, string sheetname, string filetype)
        {
            string strConn;
            if (filetype == ".xls")
            {
                // Jet 4.0 with Excel 8.0 reads .xls; every other type goes to ACE 12.0 with Excel
                // 12.0. Double quotes in the path are doubled so the value stays inside the quoted
                // Data Source.
                strConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"" + filepath.Replace("\"", "\"\"") + "\";Extended Properties=Excel 8.0;";
            }
            else
            {
                strConn = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=\"" + filepath.Replace("\"", "\"\"") + "\";Extended Properties=Excel 12.0;";
            }
            OleDbConnection conn = new OleDbConnection(strConn);
            string strExcel = "select * from [" + sheetname + "]";
            // The adapter is given the connection string rather than conn, so Fill opens and
            // closes its own connection.
            OleDbDataAdapter myCommand = new OleDbDataAdapter(strExcel, strConn);
            DataSet ds = new DataSet();
            myCommand.Fill(ds);
            conn.Close();
            DataTable dt = ds.Tables[0];
            RemoveEmptyRow(dt);
            // Clear detaches dt from ds first, because adding a table that still belongs to a
            // DataSet would throw. ds ends up holding just this one cleaned table.
            ds.Tables.Clear();
            ds.Tables.Add(dt);
            return ds;
        }

        //删除DT空行
        protected void RemoveEmptyRow(DataTable dt)
        {
            System.Collections.Generic.List<System.Data.DataRow> removelist = new System.Collections.Generic.List<System.Data.DataRow>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                bool rowdataisnull = true;
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    // A row counts as empty only if every cell is empty after ToString and Trim.
                    // DBNull converts to an empty string, so rows of nulls or spaces are removed
                    // too.
                    if (!string.IsNullOrEmpty(dt.Rows[i][j].ToString().Trim()))
                    {
                        rowdataisnull = false;
                    }
                }
                if (rowdataisnull)
                {
                    removelist.Add(dt.Rows[i]);
                }
            }
            // Rows are removed after the scan, because deleting inside the index loop would shift
            // the rows and skip the one after each deletion.
            for (int i = 0; i < removelist.Count; i++)
            {
                dt.Rows.Remove(removelist[i]);
            }
        }

        //读取Excel
        protected ArrayList ExcelSheetName(string filepath, string filetype)
        {
            ArrayList ExcelSheetNames = new ArrayList();

            //Excel的连接                   
            string strConn;
            if (filetype == ".xls")
            {
                strConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"" + filepath.Replace("\"", "\"\"") + "\";Extended Properties=Excel 8.0;";
            }
            else
            {
                strConn = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=\"" + filepath.Replace("\"", "\"\"") + "\";Extended Properties=Excel 12.0;";
            }
            OleDbConnection conn = new OleDbConnection(strConn);
            DataTable dtExcelSheetName;
            conn.Open();
            try
            {
                // The restrictions are catalog, schema, table name and table type. Only the type
                // is fixed, to TABLE.
                dtExcelSheetName = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
            }
            finally
            {
                // The finally closes the connection even when the schema query throws.
                conn.Close();
            }
            foreach (DataRow dr in dtExcelSheetName.Rows)
            {
                // Column 2 of the schema table is TABLE_NAME, the value later placed inside the
                // brackets of the SELECT.
                ExcelSheetNames.Add(dr[2]);
            }
            return ExcelSheetNames;
        }
        #endregion
    }
}
