/*
 * Saves an uploaded picture to a web folder, optionally with a centre-cropped thumbnail, and turns
 * stored student-photo, user-face and customer-photo file names back into absolute URLs or img
 * tags. UpLoadImage checks the size and the extension, writes the bytes under a name no existing
 * file uses, and then reads that saved file back to draw the thumbnail. The three path getters
 * share one shape. Each maps a virtual folder, uses IsUnderFolder to confirm the folder resolves
 * under its root and the name is a plain file name, checks that the file exists there, and builds
 * the URL from WebRoot. Every method that maps paths reads HttpContext.Current, so each needs a
 * current HTTP request.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Drawing;
using System.IO;
using System.Management;
using System.Web.UI.HtmlControls;

namespace Elrorex.App_Code
{
   /// <summary>
   /// Holds no fields; each method works only from its arguments and the current request.
   /// </summary>
   public class PictureUpload
    {

       /// <summary>
       /// 上传图片
       /// </summary>
       /// <param name="upImage"> 上传控件</param>
       /// <param name="sSavePath">保存路径</param>
       /// <param name="sThumbPrefix">小图前缀</param>
       /// <param name="intThumbWidth">小图宽度</param>
       /// <param name="intThumbHeight">小图高度</param>
       /// <param name="FileLen">图片大小</param>
       /// <param name="UpLoadImageName">图片名</param>
       /// <param name="UpLoadImageThumbNameOrErrMsg">缩小名或错信息</param>
       /// <returns>上传图片</returns>
       public bool UpLoadImage(System.Web.UI.HtmlControls.HtmlInputFile upImage, string sSavePath, string sThumbPrefix, int intThumbWidth, int intThumbHeight, int FileLen, out string UpLoadImageName, out string UpLoadImageThumbNameOrErrMsg, Boolean DeleteLargePicture)
        {
            // bSuccess is true while the upload is still good; each failed check sets it false and
            // puts the message in sErrMsg, which goes out through UpLoadImageThumbNameOrErrMsg.
            Boolean bSuccess = true;
            string sErrMsg = "";
            // Stays empty unless the bytes are written. It is returned as UpLoadImageName on every
            // path, so after a thumbnail failure it still holds the name of the large file that
            // was just deleted.
            string sFilename = "";
            // Without a posted file, every check is skipped and only the no-picture message is
            // reported.
            if (upImage.PostedFile != null)
            {
                HttpPostedFile hpImage = upImage.PostedFile;
                int intImageLen;
                intImageLen = hpImage.ContentLength;
                // An empty file counts as no picture chosen. The limit is FileLen kilobytes:
                // FileLen 200 allows up to 204800 bytes and rejects 204801.
                if (intImageLen == 0)                   
                {
                    bSuccess = false;
                    sErrMsg = "没有选择上传图片";               
                }
                else if (intImageLen > 1024 * FileLen)
                {
                    bSuccess = false;
                    sErrMsg = "图片大小超过 " + FileLen + "K";                
                }

                if (bSuccess)
                {
                    // The extension comes only from the client's file name and is lower-cased, so
                    // ".JPG" passes. The contents are not checked here; when a thumbnail is
                    // requested, bytes that are not an image are rejected later, when the saved
                    // file fails to load.
                    string extension = Path.GetExtension(hpImage.FileName).ToLower();
                    if (extension != ".jpg" && extension != ".jpeg" && extension != ".gif" && extension != ".bmp" && extension != ".png")
                    {
                        bSuccess = false;
                        sErrMsg = "图片格式不正确";                       
                    }
                    else
                    {
                        AutoTransfer at = new AutoTransfer();
                        int intIndex = 0;
                        // This ID string is the base name for both the large file and the
                        // thumbnail.
                        string sID = at.AutoNewStrID().ToString();
                        try
                        {
                            byte[] pReadByte = new byte[intImageLen];
                            // The whole upload is held in one buffer sized from ContentLength.
                            hpImage.InputStream.Read(pReadByte, 0, intImageLen);
                            sFilename = sID + extension;

                            if (!Directory.Exists(sSavePath))//不存在则新建一个目录
                            {
                                Directory.CreateDirectory(HttpContext.Current.Server.MapPath(sSavePath));
                            }
                            // Name search: if ID plus ".jpg" exists, then ID_1.jpg, ID_2.jpg and
                            // so on are tried until a name is free.
                            while (File.Exists(HttpContext.Current.Server.MapPath(sSavePath + sFilename)))
                            {
                                intIndex++;
                                sFilename = sID + "_" + intIndex.ToString() + extension;
                            }

                            // FileMode.Create would overwrite an existing file, but the search
                            // above has already picked a name that did not exist.
                            using (FileStream newfile = new FileStream(HttpContext.Current.Server.MapPath(sSavePath + sFilename), FileMode.Create, FileAccess.Write))
                            {
                                newfile.Write(pReadByte, 0, pReadByte.Length);
                            }
                        }
                        catch
                        {
                            // Any read, folder or write error lands here, and the false bSuccess
                            // skips both the thumbnail step and the delete step.
                            bSuccess = false;
                            sErrMsg = "图片上传错误";
                        }
                        //生成缩略图操作：
                        if (bSuccess && intThumbWidth > 0 & intThumbHeight > 0)
                        {
                            // A thumbnail is made only when both sizes are positive. With a zero
                            // width or height only the large file is saved, and on success the
                            // second out value stays empty.
                            try
                            {
                                // Loading the saved file, not the upload stream, is what rejects
                                // bytes that cannot be decoded as an image; that failure goes to
                                // the catch below.
                                using (Image imgPhoto = Image.FromFile(HttpContext.Current.Server.MapPath(sSavePath +sFilename)))
                                {
                                    int intDWidth = imgPhoto.Width;
                                    int intDHeight = imgPhoto.Height;

                                    int x, y;
                                    string sThumbName = "";
                                    // Chooses the scale so the picture covers the whole thumbnail
                                    // box, comparing aspect ratios in decimal to avoid integer
                                    // truncation. For 600x800 into 100x100: 0.75 <= 1, so the
                                    // width is fixed at 100 and the height becomes 100*800/600 =
                                    // 133.
                                    if ((decimal)intDWidth / (decimal)intDHeight <= (decimal)intThumbWidth / (decimal)intThumbHeight)
                                    {
                                        x = intThumbWidth;
                                        y = intThumbWidth * intDHeight / intDWidth;
                                    }
                                    else
                                    {
                                        // For a wider source, 800x600 into 100x100 gives x =
                                        // 100*800/600 = 133 (integer division rounds down) and y =
                                        // 100. Either branch leaves x and y at least as large as
                                        // the thumbnail size.
                                        x = (intThumbHeight * intDWidth) / intDHeight;
                                        y = intThumbHeight;
                                    }


                                    // The counter is reset so the thumbnail name gets its own
                                    // suffix search, starting again from sThumbPrefix plus the
                                    // ID.
                                    intIndex = 0;

                                    sThumbName = sThumbPrefix + sID + extension;
                                    while (File.Exists(HttpContext.Current.Server.MapPath(sSavePath + sThumbName)))
                                    {
                                        intIndex++;
                                        sThumbName = sThumbPrefix + sID + "_" + intIndex.ToString() + extension;
                                    }
                                    // sSavePath must end with a slash, because every join in this
                                    // method appends a file name to it directly.
                                    string sNewSavePath = HttpContext.Current.Server.MapPath(sSavePath) + sThumbName;

                                    //创建一个按比例缩放后大小的图片
                                    using (Image lastPhoto = new Bitmap(x, y))
                                    {
                                        using (Graphics graphics = Graphics.FromImage(lastPhoto))
                                        {//提高图片的质量
                                            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                                            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                                            graphics.Clear(Color.Black);
                                            // Resamples the whole source into the x by y bitmap,
                                            // which is then cropped to the thumbnail size below.
                                            graphics.DrawImage(imgPhoto, new Rectangle(0, 0, x, y), new Rectangle(0, 0, intDWidth, intDHeight), GraphicsUnit.Pixel);
                                        }

                                        using (Image smallPhoto = new Bitmap(intThumbWidth, intThumbHeight))
                                        {
                                            using (Graphics graphics = Graphics.FromImage(smallPhoto))
                                            {//提高图片的质量
                                                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                                                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                                                graphics.Clear(Color.Black);

                                                // These offsets centre the crop. For x = 133, y =
                                                // 100 and a 100x100 thumbnail, a = 16 and b = 0, so
                                                // columns 16 to 115 are kept.
                                                int a = (x - intThumbWidth) / 2;
                                                int b = (y - intThumbHeight) / 2;

                                                graphics.DrawImage(lastPhoto, new Rectangle(0, 0, intThumbWidth, intThumbHeight), a, b, intThumbWidth, intThumbHeight, GraphicsUnit.Pixel);

                                                graphics.Dispose();
                                                // The thumbnail is always written as JPEG, even when
                                                // its name keeps a .png, .gif or .bmp extension.
                                                smallPhoto.Save(sNewSavePath, System.Drawing.Imaging.ImageFormat.Jpeg);                                                
                                            }
                                        }
                                    }
                                    // On success the second out value carries the thumbnail name
                                    // instead of an error message.
                                    sErrMsg = sThumbName;
                                }
                            }
                            catch
                            {
                                // A thumbnail failure also removes the large file, so nothing from
                                // this upload remains on disk, and it is reported as a format
                                // error.
                                File.Delete(HttpContext.Current.Server.MapPath(sSavePath + sFilename));
                                bSuccess = false;
                                sErrMsg = "图片格式不正确";
                            }
                        }

                        if (bSuccess)
                        {
                            // Runs after the thumbnail step whether or not a thumbnail was made.
                            if (DeleteLargePicture)
                            {
                                File.Delete(HttpContext.Current.Server.MapPath(sSavePath + sFilename));
                            }
                        }
                    }
                }
            }
            else
            {
                bSuccess = false;
                sErrMsg = "没有选择图片";               
            }
            // Both out values are set on every path. Callers must use the return value to tell
            // success from failure, because the second value may hold the thumbnail name, an empty
            // string or an error message.
            UpLoadImageName = sFilename;
            UpLoadImageThumbNameOrErrMsg = sErrMsg;
            return bSuccess;
        }

       /// <summary>
       /// 格式化学生照片
       /// </summary>
       /// <param name="GradeName">年级名称</param>
       /// <param name="ClassName">班级名称</param>
       /// <param name="StuPhotoFileName">学生照片名</param>
       /// <param name="PhotoType">照片类型</param>
       /// <returns></returns>
       public string FormatPhotoPath(string GradeName, string ClassName, string StuPhotoFileName, string PhotoType)
       {
           // An empty result from getPhotoPath means no file was found. Otherwise the URL is
           // attribute-encoded into a fixed 100x140 tag.
           string curPath = getPhotoPath(GradeName, ClassName, StuPhotoFileName, PhotoType);
           if (curPath != "")
           {
               return string.Format("<img width='100' height='140' src='{0}'/> ", HttpUtility.HtmlAttributeEncode(curPath));
           }
           return "";
       }

       /// <summary>
       /// 获取学生照片路径
       /// </summary>
       /// <param name="gradeName">年级编号</param>
       /// <param name="className">班级编号</param>
       /// <param name="StuPhotoFileName">学生照片文件名</param>
       /// <param name="photoType">照片类型</param>
       /// <returns></returns>
       public string getPhotoPath(string gradeName, string className, string StuPhotoFileName, string photoType)
       {
           if (string.IsNullOrEmpty(StuPhotoFileName))
           {
               return string.Empty;
           }
           string curPath = string.Empty;
           // Grade, class and photo type become nested folders:
           // ~/StuPictures/{grade}/{class}/{type}/.
           string savePath = HttpContext.Current.Server.MapPath(string.Format("~/StuPictures/{0}/{1}/{2}/", gradeName, className, photoType));
           // IsUnderFolder runs before any disk access. It refuses folders that resolve outside
           // ~/StuPictures/ and file names with invalid characters, and the folder must also
           // exist.
           if (IsUnderFolder(HttpContext.Current.Server.MapPath("~/StuPictures/"), savePath, StuPhotoFileName) && Directory.Exists(savePath))
           {
               // The file name is used as the search pattern. Characters invalid in file names,
               // which on Windows include * and ?, were already refused, so this only tests
               // whether that one name exists.
               string[] fNames = Directory.GetFiles(savePath, string.Format("{0}", StuPhotoFileName));
               if (fNames.Length > 0)
               {
                   string ext = Path.GetExtension(fNames[0]);
               }
               else
               {
                   return "";
               }               
               // The URL is built from the given names, not from the found path. UrlPathEncode
               // escapes spaces and non-ASCII characters in it.
               return HttpUtility.UrlPathEncode(string.Format("{0}StuPictures/{1}/{2}/{3}/{4}", WebRoot(),gradeName, className,photoType, StuPhotoFileName));
           }
           else
           {
               return "";
           }
       }


       /// <summary>
       /// Returns true only when folder resolves to baseFolder or a folder beneath it and fileName
       /// is one plain name. Callers check for an empty name first; a null name would throw before
       /// the try.
       /// </summary>
       private static bool IsUnderFolder(string baseFolder, string folder, string fileName)
       {
           // "." and ".." name directories rather than files. Slash and backslash are among the
           // invalid characters, so the name cannot point into another folder.
           if (fileName == "." || fileName == ".." || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
           {
               return false;
           }
           try
           {
               string root = Path.GetFullPath(baseFolder);
               // Ending both paths with a separator makes the prefix test compare whole folder
               // names: a root ending in StuPictures\ does not prefix StuPictures2\.
               if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
               {
                   root += Path.DirectorySeparatorChar;
               }
               string target = Path.GetFullPath(folder);
               if (!target.EndsWith(Path.DirectorySeparatorChar.ToString()))
               {
                   target += Path.DirectorySeparatorChar;
               }
               // The comparison ignores case, as Windows file names do.
               return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
           }
           catch
           {
               // Any path that GetFullPath cannot resolve counts as outside.
               return false;
           }
       }

       /// <summary>
       /// 获取网站根地址
       /// </summary>
       /// <returns></returns>
       public static string WebRoot()
       {
           string webRoot = System.Web.HttpContext.Current.Request.ApplicationPath;
           // ApplicationPath is "/" for a site at the root, which would double the slash later, so
           // it becomes empty; a virtual directory such as /app is kept.
           if (webRoot == "/ " || webRoot == "/")
               webRoot = "";
           string curPort = ":" + System.Web.HttpContext.Current.Request.Url.Port.ToString();
           // Port 80 is left out and any other port is kept, so 8080 gives the host followed by
           // ":8080".
           if (curPort == ":80")
               curPort = "";
           // The scheme is always http, whatever the request used. The result always ends in a
           // slash so callers can append relative paths directly.
           return "http://" + System.Web.HttpContext.Current.Request.Url.Host + curPort + webRoot + "/";
       }

       /// <summary>
       /// 格式化前台页面显示用户头像
       /// </summary>
       /// <param name="FaceImageType">用户头像类型名称</param>
       /// <param name="FaceImageName">用户头像文件名</param>
       /// <returns></returns>
       public string FormatUserFacePathForHtml(string FaceImageType, string FaceImageName)
       {
           string curPath = getUserFacePath(FaceImageType, FaceImageName);
           if (curPath != "")
           {
               return string.Format("<img width='100' height='100' src='{0}'/> ", HttpUtility.HtmlAttributeEncode(curPath));
           }
           else
           {
               // When the face file is missing, each user type falls back to its own default
               // picture: admin uses default5, teacher default4, student default3, and any other
               // type default0.
               switch (FaceImageType)
               {
                   case "admin":
                       return string.Format("<img width='100' height='100' src='{0}{1}'/> ", WebRoot(), "Images/Face/default5.png");
                   case "teacher":
                       return string.Format("<img width='100' height='100' src='{0}{1}'/> ", WebRoot(), "Images/Face/default4.png");
                   case "student":
                       return string.Format("<img width='100' height='100' src='{0}{1}'/> ", WebRoot(), "Images/Face/default3.png");
                   default:
                       return string.Format("<img width='100' height='100' src='{0}{1}'/> ", WebRoot(), "Images/Face/default0.png");
               }
           }
       }


       /// <summary>
       /// 获取前台页面显示用户头像地址
       /// </summary>
       /// <param name="FaceImageType">用户头像类型名称</param>
       /// <param name="FaceImageName">用户头像文件名</param>
       /// <returns></returns>
       public string FormatUserFacePathForSrc(string FaceImageType, string FaceImageName)
       {
           // Same lookup and defaults as FormatUserFacePathForHtml, but returns the bare URL for a
           // src value.
           string curPath = getUserFacePath(FaceImageType, FaceImageName);
           if (curPath != "")
           {
               return curPath;
           }
           else
           {
               switch (FaceImageType)
               {
                   case "admin":
                       return string.Format("{0}{1}", WebRoot(), "Images/Face/default5.png");
                   case "teacher":
                       return string.Format("{0}{1}", WebRoot(), "Images/Face/default4.png");
                   case "student":
                       return string.Format("{0}{1}", WebRoot(), "Images/Face/default3.png");
                   default:
                       return string.Format("{0}{1}",WebRoot(), "Images/Face/default0.png");
               }
           }
       }


       /// <summary>
       /// 获取用户头像路径
       /// </summary>
       /// <param name="FaceImageType">用户类型</param>
       /// <param name="FaceImageName">用户头像文件名</param>
       /// <returns></returns>
       public string getUserFacePath(string FaceImageType, string FaceImageName)
       {
           if (string.IsNullOrEmpty(FaceImageName))
           {
               return string.Empty;
           }
           string curPath = string.Empty;
           // The user type names the subfolder under ~/Images/Face/; the default pictures sit in
           // that root folder.
           string savePath = HttpContext.Current.Server.MapPath(string.Format("~/Images/Face/{0}/" , FaceImageType));
           // Same containment, existence and URL steps as getPhotoPath, rooted at ~/Images/Face/.
           if (IsUnderFolder(HttpContext.Current.Server.MapPath("~/Images/Face/"), savePath, FaceImageName) && Directory.Exists(savePath))
           {
               string[] fNames = Directory.GetFiles(savePath, string.Format("{0}", FaceImageName));
               if (fNames.Length > 0)
               {
                   string ext = Path.GetExtension(fNames[0]);
               }
               else
               {
                   return "";
               }         
               return HttpUtility.UrlPathEncode(string.Format("{0}Images/Face/{1}/{2}", WebRoot(), FaceImageType, FaceImageName));
           }
           else
           {
               return "";
           }
       }

       /// <summary>
       /// 获取客户图片路径
       /// </summary>
       /// <param name="CustName">客户名称</param>
       /// <param name="PhotoName">图片文件名</param>
       /// <returns></returns>
       public string getCustomerPhotoPath(string CustName, string PhotoName)
       {
           if (string.IsNullOrEmpty(PhotoName))
           {
               return string.Empty;
           }
           string curPath = string.Empty;
           // The customer name names the subfolder under ~/CustomerPhoto/.
           string savePath = HttpContext.Current.Server.MapPath(string.Format("~/CustomerPhoto/{0}/", CustName));
           if (IsUnderFolder(HttpContext.Current.Server.MapPath("~/CustomerPhoto/"), savePath, PhotoName) && Directory.Exists(savePath))
           {
               // Unlike the two lookups above, a file-system error during the search returns an
               // empty string instead of being thrown.
               try
               {
                   string[] fNames = Directory.GetFiles(savePath, string.Format("{0}", PhotoName));
                   if (fNames.Length > 0)
                   {
                       string ext = Path.GetExtension(fNames[0]);
                   }
                   else
                   {
                       return "";
                   }                  
                   return HttpUtility.UrlPathEncode(string.Format("{0}CustomerPhoto/{1}/{2}", WebRoot(), CustName, PhotoName));
               }
               catch { return ""; }
           }
           else
           {
               return "";
           }
       }

    

       /// <summary>
       /// 删除图片
       /// </summary>
       /// <param name="sSavePath"></param>
       /// <param name="sFilename"></param>
       /// <returns></returns>
       public bool DoDeletePhoto(string sSavePath, string sFilename)
       {
           try
           {
               // File.Delete does not throw for a missing file, so a name that is not there still
               // returns true. False means an error such as an invalid path or a locked file.
               File.Delete(HttpContext.Current.Server.MapPath(sSavePath + sFilename));
               return true;
           }
           catch
           {
               return false;
           }
       }


    }
}
