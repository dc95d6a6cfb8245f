/*
 * Converts between stored codes and Chinese display text for sex and admin type. It also generates
 * date-prefixed numeric IDs from a counter row in BS_CreateNewID, sends a GridView as an
 * Excel-typed download, redirects or opens a new window through startup script, and builds the
 * customer export query. The ID generator is the only member with state shared across calls: a
 * static lock serialises its read, increment and write within this process. The other methods are
 * independent of one another and only use the database and check helpers held as fields.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.IO;
using System.Globalization;
using System.Text;

namespace Elrorex.App_Code
{
    /// <summary>
    /// 自动转换，或者生成
    /// </summary>
    public class AutoTransfer
    {
        ClassDatabase db = new ClassDatabase();
        CheckFunction cf = new CheckFunction();
        /// <summary>
        /// Being static, one lock object is shared by every instance in the application domain; it
        /// does not coordinate with other processes writing the same table.
        /// </summary>
        static readonly object NewIDLock = new object();
        /// <summary>
        /// A null or whitespace argument returns the first message; any value other than "0", "1"
        /// or "2" returns the overflow message.
        /// </summary>
        public string TranSex(string str)
        {
            string result = "参数错误";
            if (!cf.IsNullOrEmpty(str))
            {
                // 0女 1男 2保密
                switch (str)
                {
                    case "0":
                        result = "女";
                        break;
                    case "1":
                        result = "男";
                        break;
                    case "2":
                        result = "保密";
                        break;
                    default:
                        result = "参数溢出";
                        break;
                }

            }
            return result;
        }
        /// <summary>
        /// Inverse of TranSex: anything other than 女 or 男, blank input included, maps to 2.
        /// </summary>
        public int TranSexID(string str)
        {
            int Sex = 2;
            if (!cf.IsNullOrEmpty(str))
            {
                switch (str)
                {
                    case "女":
                        Sex = 0;
                        break;
                    case "男":
                        Sex = 1;
                        break;
                    default:
                        Sex = 2;
                        break;
                }
            }
            return Sex;
        }
        /// <summary>
        ///  自动生成一个长度为16位的 十进制的 long型 ID：日期yyyyMMdd + 8位序号
        /// </summary>
        /// <returns></returns>
        public long AutoNewStrID()
        {
            //读取、加一、写回须一气完成，同时生成的ID才不会重复
            lock (NewIDLock)
            {
                // The date is taken ten minutes in the past, so IDs created in the first ten
                // minutes after midnight still carry the previous day's date and continue its
                // sequence.
                int strTime = int.Parse(string.Format("{0:yyyyMMdd}", System.DateTime.Now.AddMinutes(-10)));
                string str = " select StrDate,IntDate from BS_CreateNewID ";
                int seq = 0;
                long strId = 100000000;
                SqlDataReader tmpdr = db.ExcuteReader(str);
                // One row is expected. With several rows, the last one decides seq: the same
                // stored date continues from its counter, and any other date restarts at 1.
                while (tmpdr.Read())
                {
                    if (int.Parse(tmpdr[0].ToString()) == strTime)
                    {
                        seq = int.Parse(tmpdr[1].ToString()) + 1;
                    }
                    else
                    {
                        seq = 1;
                    }
                }
                tmpdr.Close();
                // The nine-digit base 100000000 zero-pads the sequence: seq 42 gives 100000042,
                // whose last eight digits "00000042" follow the date to make yyyyMMdd00000042.
                // Sequence 100000000 would give 200000000 and wrap to "00000000".
                strId += seq;
                strId = long.Parse(strTime.ToString()+strId.ToString().Substring(strId.ToString().Length-8,8));

                // A restart also stores the new date; otherwise only the counter and CurValue
                // change. The UPDATE has no WHERE clause, so it writes every row of the table.
                if (seq == 1)
                {
                    db.ExcuteCommandSql(
                        "update BS_CreateNewID set StrDate='" + strTime + "' , IntDate =" + seq + ", CurValue='" + strId + "' "
                        );
                }
                else
                {
                    db.ExcuteCommandSql(
                        "update BS_CreateNewID set IntDate =" + seq + ", CurValue='" + strId + "' "
                    );

                }
                return strId;
            }
        }
        //模拟Excel导出
        public void ExportExcelFromGridView(string filename, System.Web.UI.WebControls.GridView ToExcelGrid)
        {
            //添加头信息，导出形式为文件附件
            HttpContext.Current.Response.Clear();
            // Buffering plus the Clear above keep any page output produced so far out of the file;
            // the body is the grid rendered as HTML under an Excel content type.
            HttpContext.Current.Response.Buffer = true;
            HttpContext.Current.Response.Charset = "GB2312";
            // The file name is URL-encoded so that non-ASCII names survive in the header.
            HttpContext.Current.Response.AppendHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(filename));
            HttpContext.Current.Response.ContentEncoding = System.Text.Encoding.UTF8;
            HttpContext.Current.Response.ContentType = "application/ms-excel";
            ToExcelGrid.Page.EnableViewState = false;
            System.IO.StringWriter sWriter = new System.IO.StringWriter(new CultureInfo("ZH-CN", true));
            HtmlTextWriter hWriter = new HtmlTextWriter(sWriter);
            // The grid is rendered into a string writer first, then written to the response in one
            // call.
            ToExcelGrid.RenderControl(hWriter);
            HttpContext.Current.Response.Write(sWriter.ToString());

            // Response.End stops the request here, so nothing after this call in the calling page
            // runs.
            HttpContext.Current.Response.End();
        }
        /// <summary>
        /// 将管理员的各个类型转换为中文名称
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string TransAdminTypeToName(string str)
        {
            string result = "参数错误";
            if (!cf.IsNullOrEmpty(str))
            {
                switch (str)
                {
                    case "admin":
                        result = "管理员";
                        break;
                    case "checker":
                        result = "检查员";
                        break;
                    case "saler":
                        result = "销售员";
                        break;
                    default:
                        result = "参数溢出";
                        break;
                }

            }
            return result;
        }

        /// <summary>
        /// 由于Response.Redirect不能实现重定向，只能自定义一个Redirect方法来解决
        /// 弹出一个新的窗口
        /// </summary>
        /// <param name="response"></param>
        /// <param name="url"></param>
        /// <param name="target"></param>
        /// <param name="windowFeatures"></param>

        public void RedirectForView(HttpResponse response, string url, string target, string windowFeatures)
        {
            // A plain server redirect is used only when target is empty or "_self" (in any case)
            // and no window features are given; every other combination emits a window.open
            // script.
            if ((String.IsNullOrEmpty(target) || target.Equals("_self", StringComparison.OrdinalIgnoreCase)) && String.IsNullOrEmpty(windowFeatures))
            {
                //指定重定向的位置   
                response.Redirect(url);
            }
            else
            {
                // The current handler must be a Page: a different handler type makes the cast
                // throw, and the null check covers having no handler at all.
                System.Web.UI.Page page = (System.Web.UI.Page)HttpContext.Current.Handler;

                if (page == null)
                {
                    throw new InvalidOperationException("Cannot redirect to new window");
                }

                //转换url为客户端可用的路径  
                url = page.ResolveClientUrl(url);

                //定义一个新的脚本用于显示页面   
                string script;
                if (!String.IsNullOrEmpty(windowFeatures))
                {
                    script = @"window.open(""{0}"", ""{1}"", ""{2}"");";
                }
                else
                {
                    script = @"window.open(""{0}"", ""{1}"");";
                }

                // Without features, the format string has only two placeholders, so the third
                // argument is ignored.
                script = String.Format(script, url, target, windowFeatures);
                // 在当前页面执行刚才定义js脚本，用RegisterStartupScript比较好，这样不易与页面上的其他脚本混淆  
                page.ClientScript.RegisterStartupScript(typeof(Page), "Redirect", script, true);
            }
        }
        /// <summary>
        /// Builds one of two nearly identical customer queries. Without a phone it returns every
        /// match; with a phone it returns at most 100 rows whose CustPhone contains that text. A
        /// filter value of "ALL" skips its condition, and any other value is inserted as a bare
        /// number. SqlStr, when present, is appended as an extra condition.
        /// </summary>
        public DataTable ExportExcelTable(string CustomerSel, string CustomerType, string DecorateProgress, string FollowStage, string CustPhone, string TypeAttribute, string SqlStr)
        {
            try
            {
                // InitString removes quotes and trims, and it turns null or blank into "", which
                // selects the first branch.
                CustPhone = cf.InitString(CustPhone);
                StringBuilder str = new StringBuilder();
                if (CustPhone == "")
                {
                    // TypeAttribute is placeholder {0} here, but {1} in the phone branch, where
                    // {0} is the phone text.
                    str.AppendFormat(@"SELECT c.CustomerID,c.CustName,c.CustAddress,ct.TypeName,
                                            c.CustPhone,c.CustQQ,CONVERT(VARCHAR(10),c.CustBirth,120) as CustBirth,
                                            ISNULL(d.DecorateProgressName,'无') as DecorateProgressName,
                                            CONVERT(VARCHAR,c.CreateDate,111) as CreateDate
                                         FROM Customer c
                                            INNER JOIN CustomerFrom cf on cf.CustFromID=c.CustFromID AND cf.State='Y'
                                            INNER JOIN CustomerType ct on ct.CustomerTypeID=c.CustTypeID AND ct.State='Y' and ct.TypeAttribute='{0}'
                                            INNER JOIN CustomerProduct cp on cp.CustomerProductID=c.CustProductID AND cp.State='Y'
                                            INNER JOIN CustomerFollow cfw on cfw.CustomerID=c.CustomerID and cfw.CFTrans=c.CustTrans
                                            LEFT JOIN DecorateProgress d on d.DecorateProgressID=cfw.CFDecorateProgress AND d.State='Y'
                                            LEFT JOIN FollowStage fs on fs.FollowStageID=cfw.CFStage AND fs.State='Y'
                                         WHERE c.State='Y' ", TypeAttribute);
                    if (!String.IsNullOrEmpty(SqlStr))
                    {
                        str.AppendFormat(" and {0} ", SqlStr);
                    }
                    if (CustomerType != "ALL")
                    {
                        str.AppendFormat(" and ct.CustomerTypeID={0} ", CustomerType);
                    }
                    if (DecorateProgress != "ALL")
                    {
                        str.AppendFormat(" and d.DecorateProgressID={0} ", DecorateProgress);
                    }
                    if (FollowStage != "ALL")
                    {
                        str.AppendFormat(" and fs.FollowStageID={0} ", FollowStage);
                    }
                    // "COM" keeps customers for whom LastFollowDate plus CurrentDays is now or
                    // earlier, compared in whole hours; "PRI" keeps those whose date is still
                    // ahead; any other value adds no condition.
                    if (CustomerSel == "COM")
                    {
                        str.Append(" and DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE())>=0 ");
                    }
                    else if (CustomerSel == "PRI")
                    {
                        str.Append(" and DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE())<0 ");
                    }
                }
                else
                {
                    str.Clear();
                    str.AppendFormat(@"SELECT top 100 c.CustomerID,c.CustName,c.CustAddress,ct.TypeName,
                                            c.CustPhone,c.CustQQ,CONVERT(VARCHAR(10),c.CustBirth,120) as CustBirth,
                                            ISNULL(d.DecorateProgressName,'无') as DecorateProgressName,
                                            CONVERT(VARCHAR,c.CreateDate,111) as CreateDate
                                         FROM Customer c
                                            INNER JOIN CustomerFrom cf on cf.CustFromID=c.CustFromID AND cf.State='Y'
                                            INNER JOIN CustomerType ct on ct.CustomerTypeID=c.CustTypeID AND ct.State='Y' and ct.TypeAttribute='{1}'
                                            INNER JOIN CustomerProduct cp on cp.CustomerProductID=c.CustProductID AND cp.State='Y'
                                            INNER JOIN CustomerFollow cfw on cfw.CustomerID=c.CustomerID and cfw.CFTrans=c.CustTrans
                                            LEFT JOIN DecorateProgress d on d.DecorateProgressID=cfw.CFDecorateProgress AND d.State='Y'
                                            LEFT JOIN FollowStage fs on fs.FollowStageID=cfw.CFStage AND fs.State='Y'
                                         WHERE c.State='Y' and c.CustPhone like '%{0}%' ", CustPhone, TypeAttribute);
                    if (!String.IsNullOrEmpty(SqlStr))
                    {
                        str.AppendFormat(" and {0} ", SqlStr);
                    }
                    if (CustomerType != "ALL")
                    {
                        str.AppendFormat(" and ct.CustomerTypeID={0} ", CustomerType);
                    }
                    if (DecorateProgress != "ALL")
                    {
                        str.AppendFormat(" and d.DecorateProgressID={0} ", DecorateProgress);
                    }
                    if (FollowStage != "ALL")
                    {
                        str.AppendFormat(" and fs.FollowStageID={0} ", FollowStage);
                    }
                    if (CustomerSel == "COM")
                    {
                        str.Append(" and DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE())>=0 ");
                    }
                    else if (CustomerSel == "PRI")
                    {
                        str.Append(" and DATEDIFF(HOUR,DATEADD(Day,c.CurrentDays,c.LastFollowDate),GETDATE())<0 ");
                    }
                }
                // Rows are ordered by that same computed date, earliest first.
                str.Append(" order by DATEADD(Day,c.CurrentDays,c.LastFollowDate) ");
                return db.SqlDataTable(str.ToString());
            }
            catch
            {
                throw;
            }
        }

    }
}
