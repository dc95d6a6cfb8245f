/*
 * Saves an uploaded Office document inside the web application under a generated name, and builds
 * absolute http URLs for stored files. UpLoadFile checks presence, size and extension in that
 * order, then writes the bytes. It records the saved file's size, extension and generated name in
 * UploadFileInfo for the rest of the request, and can delete a previous file afterwards.
 * getTPFilePath prefixes a stored relative path with WebRoot and URL-encodes the result.
 */
using System.Web;
using System.Web.UI.HtmlControls;

namespace Elrorex.App_Code
{
    /// <summary>
    /// ClassFileUpload 的摘要说明
    /// </summary>
    public static class ClassFileUpload
    {
        // 按请求保存，同时上传的用户互不覆盖
        public static System.Collections.Generic.Dictionary<string, string> UploadFileInfo
        {
            // HttpContext.Items lives for one request only, so each request sees just its own
            // upload. Until UpLoadFile succeeds within the request, the getter returns null.
            get { return (System.Collections.Generic.Dictionary<string, string>)HttpContext.Current.Items["UploadFileInfo"]; }
            set { HttpContext.Current.Items["UploadFileInfo"] = value; }
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="hUpFile">表单控件</param>
        /// <param name="sSavePath">文件存放相对路径。例如：UploadFiles/</param>
        /// <param name="iFileLen">文件大小。（以K为单位）</param>
        /// <param name="hUpFileName">返回的值：通过hUpFileName传出上传文件的名称，文件名。例如：UploadFiles/123.doc</param>
        /// <returns>上传是否成功</returns>
        public static bool UpLoadFile(HtmlInputFile hUpFile, string sSavePath, int iFileLen, out string hUpFileName, string DelOldFile)
        {
            bool bSuccess = true;
            string sMessage = "";
            string sPostFileName = "";
            if (hUpFile.PostedFile != null)
            {
                HttpPostedFile postedFile = hUpFile.PostedFile;
                int iFileSize = postedFile.ContentLength;
                // The first failing check wins. Each one sets bSuccess to false and sets the
                // message that ends up in hUpFileName.
                if (iFileSize == 0)
                {
                    bSuccess = false;
                    sMessage = "没有选择上传文件";
                }
                else if (iFileSize > 1024 * iFileLen) //限制文件大小
                {
                    bSuccess = false;
                    sMessage = "文件大小超过 " + iFileLen + "K";
                }
                if (bSuccess == true) //限制文件类型
                {
                    // ToLower makes the check case-insensitive, so Report.DOCX is accepted as
                    // .docx.
                    string FileExtension = System.IO.Path.GetExtension(postedFile.FileName).ToLower();
                    if (FileExtension != ".ppt" && FileExtension != ".pptx" && FileExtension != ".doc" && FileExtension != ".docx" && FileExtension != ".xls" && FileExtension != ".xlsx")
                    {
                        bSuccess = false;
                        sMessage = "文件格式不正确";
                    }
                    else
                    {
                        AutoTransfer at = new AutoTransfer();
                        // The stored name is the AutoNewStrID value plus the extension, never the
                        // client's file name; for example, 123 and .doc give 123.doc.
                        string sFileNameOfNumber = at.AutoNewStrID().ToString();
                        try
                        {
                            // Reads the whole upload into memory in one buffer sized by
                            // ContentLength.
                            byte[] fileByteArray = new byte[iFileSize];
                            postedFile.InputStream.Read(fileByteArray, 0, iFileSize);
                            sPostFileName = sFileNameOfNumber + FileExtension;
                            if (!System.IO.Directory.Exists(sSavePath))
                            {
                                // CreateDirectory works on the mapped physical path and also
                                // creates any missing parent folders.
                                System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath(sSavePath));
                            }
                            using (System.IO.FileStream oSaveFileStream = new System.IO.FileStream(HttpContext.Current.Server.MapPath(sSavePath + sPostFileName), System.IO.FileMode.Create, System.IO.FileAccess.Write))
                            {
                                oSaveFileStream.Write(fileByteArray, 0, fileByteArray.Length);
                            }
                            // Set only after the file has been written, so a failed write leaves
                            // UploadFileInfo unchanged.
                            UploadFileInfo =
                                new System.Collections.Generic.Dictionary<string, string>() 
                                { 
                                   { "FileSize",iFileSize.ToString()},
                                   { "FileExtension",FileExtension}, 
                                   { "FileNameOfNumber",sFileNameOfNumber}
                                };

                            // "N" means keep the old file. Any other value is a virtual path to
                            // delete, and delete errors are swallowed so they never turn a
                            // successful upload into a failure.
                            if (DelOldFile != "N")
                            {
                                try
                                {
                                    string strF = HttpContext.Current.Server.MapPath(DelOldFile);
                                    System.IO.File.Delete(strF);
                                }
                                catch { }
                            }
                        }
                        catch
                        {
                            bSuccess = false;
                            sMessage = "文件上传失败";
                        }
                    }
                }
            }
            else
            {
                bSuccess = false;
                sMessage = "没有选择文件";
            }
            //传值给页面文件
            if (bSuccess == true)
            {
                // On success the out value is the relative path; for example, UploadFiles/ and
                // 123.doc give UploadFiles/123.doc. On failure it holds the error message instead,
                // so callers must check the return value first.
                hUpFileName = sSavePath + sPostFileName;
            }
            else
            {
                hUpFileName = sMessage;
            }

            return bSuccess;   //返回上传成功与否 
        }
        /// <summary>
        /// 获取web根目录
        /// </summary>
        /// <returns></returns>
        private static string WebRoot()
        {
            var appPath = System.Web.HttpContext.Current.Request.ApplicationPath;
            // A root application reports "/", and blanking it avoids a double slash before the
            // trailing one.
            if (appPath == "/ " || appPath == "/")
            {
                appPath = "";
            }
            var port = ":" + System.Web.HttpContext.Current.Request.Url.Port.ToString();
            if (port == ":80")
            {
                port = "";
            }
            return "http://" + HttpContext.Current.Request.Url.Host + port + appPath + "/";
        }

        public static string getTPFilePath(string TPFilePathName)
        {
            // Null or empty input returns an empty string rather than a bare site root.
            if (string.IsNullOrEmpty(TPFilePathName))
            {
                return string.Empty;
            }
            //对url进行转码，防止文件名中带有空格符号
            try
            {
                // UrlPathEncode escapes characters such as spaces (as %20) in the combined URL.
                // Any exception yields an empty string.
                return HttpUtility.UrlPathEncode(string.Format("{0}{1}", WebRoot(), TPFilePathName));
            }
            catch
            {
                return "";
            }
        }
    }
}
