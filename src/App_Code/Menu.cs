/*
 * Builds the HTML list items of a three-level navigation menu from BS_Menu for the current
 * request. Both public methods first turn the PageCode query value into the chain of top, middle
 * and bottom IDs to mark active. They then load the active menu rows of PageType, ordered by
 * LevelID and OrderSeqID, and nest them by ParentID. LoadMenu keeps only menus granted to UserID
 * through its roles, while LoadMenuNoRole keeps every active row. PageType, and for LoadMenu also
 * UserID, must be set before calling.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Data.Common;
using System.Text;

namespace Elrorex.App_Code
{
    /// <summary>
    ///Menu 的摘要说明
    /// </summary>
    public class Menu
    {
        /// <summary>
        /// Shared by both builders. ExcuteReader and SqlDataTable each open and then close its
        /// connection in turn.
        /// </summary>
        ClassDatabase db = new ClassDatabase();
        AccessRight ar = new AccessRight();
        /// <summary>
        /// The absolute site root prefixed to every generated link, computed when the Menu is
        /// constructed.
        /// </summary>
        string RootPath = PictureUpload.WebRoot();

        /// <summary>
        /// Chooses which menu tree is read, by matching BS_Menu.PageType in both queries.
        /// </summary>
        public string PageType { get; set; }

        public string UserID { get; set; }

        //SQL字符串值转义
        private static string SqlText(string value)
        {
            // Doubles single quotes so the value stays inside the quoted literal it is formatted
            // into; for example, O'Neil becomes O''Neil. Null becomes an empty string.
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// 生成最终的Menu 字符串
        /// </summary>
        /// <returns></returns>
        public string LoadMenu()
        {
            //1.重新生成menu
            StringBuilder sb = new StringBuilder();

            #region 判断是否有下级
            DataTable dtMenu = new DataTable();

            bool bFirstLevel2 = true;
            bool bFirstLevel3 = true;
            bool bActive = false;
            string ActiveTopID = "";
            string ActiveID = "";
            string ActiveSubID = "";
            // This value comes from the ?PageCode= suffix that the links below add, so the clicked
            // page's ID is what gets marked active. It is null when the parameter is absent.
            string RequestPageCode = HttpContext.Current.Request.QueryString["PageCode"];
            StringBuilder StrSql1 = new StringBuilder();
            // Returns the requested page as ID3, with its parent as ID2 and its grandparent as
            // ID1. ISNULL turns a missing parent or grandparent into '0'.
            StrSql1.AppendFormat(@"
                    select M1.ID as ID3,isnull(M1.ParentID,'0') as ID2,isnull(M2.ParentID,'0') as ID1 
                    from BS_Menu M1
                    left join BS_Menu M2 on M2.ID=M1.ParentID and M2.State='Y' and M2.PageType='{1}'
                    where M1.ID='{0}' and M1.State='Y' and M1.PageType='{1}' ", SqlText(RequestPageCode), SqlText(PageType));
            SqlDataReader dr = db.ExcuteReader(StrSql1.ToString());
            while (dr.Read())
            {
                // Shifts the chain so the top-level ID always lands in ActiveTopID. PageCode 15
                // with parent 7 and grandparent 2 gives 2, 7, 15; a top-level page 4 gives 4, 0,
                // 0; a level-2 page 9 under 3 gives 3, 9, 0. With no match the loop never runs,
                // all three stay empty, and nothing is marked active.
                if (dr["ID1"].ToString() == "0")
                {
                    if (dr["ID2"].ToString() == "0")
                    {
                        ActiveTopID = dr["ID3"].ToString();
                        ActiveID = "0";
                        ActiveSubID = "0";
                    }
                    else
                    {
                        ActiveTopID = dr["ID2"].ToString();
                        ActiveID = dr["ID3"].ToString();
                        ActiveSubID = "0";
                    }
                }
                else
                {
                    ActiveTopID = dr["ID1"].ToString();
                    ActiveID = dr["ID2"].ToString();
                    ActiveSubID = dr["ID3"].ToString();
                }
            }
            // Closing the reader also closes db's connection, because ExcuteReader opened it with
            // CloseConnection. SqlDataTable below can then open it again.
            dr.Close();

            StringBuilder StrSql = new StringBuilder();
            // The joins through BS_RoleMapMenu, BS_Role and BS_RoleMapUser keep only menus granted
            // to one of UserID's roles. Ordering by LevelID then OrderSeqID keeps siblings in
            // OrderSeqID order within every nested scan. ISNULL makes a missing HaveSonLevel read
            // as false.
            StrSql.AppendFormat(@"
                select M.ID,M.LevelID,M.ParentID,M.PageUrl,M.PageName,M.OrderSeqID,ISNULL(M.HaveSonLevel,'false') as HaveSonLevel,M.PageIco 
                from BS_Menu M inner join BS_RoleMapMenu R on M.ID=R.MenuID 
                inner join BS_Role RL on RL.ID=R.RoleID
                inner join BS_RoleMapUser RU on RU.RoleID=RL.ID
                where M.State='Y' and M.PageType='{0}' and RU.UserID='{1}' order by M.LevelID,M.OrderSeqID ", SqlText(PageType), SqlText(UserID));

            dtMenu = db.SqlDataTable(StrSql.ToString());
            #endregion
            //生成第一层
            foreach (DataRow dr1 in dtMenu.Rows)
            {
                //-激活的菜单ID(Menu表)
                if (dr1["ID"].ToString() == ActiveTopID)
                {
                    // bActive is recomputed for every row before the level test, so it reflects
                    // the current row only.
                    bActive = true;
                }
                else
                {
                    bActive = false;
                }
                // The outer scan emits only level-1 rows. Rows of other levels are picked up by
                // the inner scans through their ParentID.
                if (dr1["LevelID"].ToString() == "1")//第一层
                {
                    if (bActive)
                        sb.Append(@"<li class=""active open"">");
                    else
                    {
                        bActive = false;
                        sb.Append("<li>");
                    }
                    if (Convert.ToBoolean(dr1["HaveSonLevel"]))
                    {
                        sb.Append("<a href=\"#\" class=dropdown-toggle>");
                    }
                    else
                    {
                        sb.AppendFormat("<a href=\"{0}\">", RootPath + dr1["PageUrl"].ToString() + "?PageCode=" + dr1["ID"].ToString());
                    }
                    sb.AppendFormat("<i class=\"{0}\"></i>", dr1["PageIco"].ToString());
                    sb.AppendFormat("<span class=\"menu-text\"> {0} </span>", dr1["PageName"].ToString());
                    // The down arrow is added only for items that have children, which matches the
                    // # link chosen above.
                    if (Convert.ToBoolean(dr1["HaveSonLevel"]))
                    {
                        sb.Append("<b class=\"arrow icon-angle-down\"></b>");
                    }
                    sb.Append("</a>");
                    // Reset for each level-1 item, so its submenu ul opens just before its first
                    // child. The list is closed only if it was opened, so a childless item gets no
                    // empty list.
                    bFirstLevel2 = true;
                    #region 生成二层
                    // Each level-1 item rescans every row, looking for level-2 rows whose ParentID
                    // equals its ID.
                    foreach (DataRow dr2 in dtMenu.Rows)
                    {
                        //-激活的菜单ID(Menu表)
                        if (dr2["ID"].ToString() == ActiveID)
                        {
                            bActive = true;
                        }
                        else
                        {
                            bActive = false;
                        }
                        // The & on two bools evaluates both sides but gives the same true/false
                        // result as &&.
                        if ((dr2["LevelID"].ToString() == "2") & (dr2["ParentID"].ToString() == dr1["ID"].ToString()))
                        {
                            if (bFirstLevel2)
                            {
                                sb.Append("<ul class=\"submenu\">");
                                bFirstLevel2 = false;
                            }

                            if (bActive)
                                sb.Append(@"<li class=""active open"">");
                            else
                                sb.Append("<li>");
                            // The link kind at level 2 follows the same HaveSonLevel rule as level
                            // 1.
                            if (Convert.ToBoolean(dr2["HaveSonLevel"]))
                            {
                                sb.Append("<a href=\"#\" class=\"dropdown-toggle\">");
                            }
                            else
                            {
                                sb.AppendFormat("<a href=\"{0}\">", RootPath + dr2["PageUrl"].ToString() + "?PageCode=" + dr2["ID"].ToString());
                            }

                            // Level-2 items always use the double-angle icon; their PageIco is not
                            // read.
                            sb.Append(@"<i class=""icon-double-angle-right""></i>");
                            sb.Append(dr2["PageName"].ToString());

                            if (Convert.ToBoolean(dr2["HaveSonLevel"]))
                            {
                                sb.Append("<b class=\"arrow icon-angle-down\"></b>");
                            }
                            sb.Append("</a>");
                            // Reset for each level-2 item, so each gets its own nested submenu
                            // only when it has level-3 children.
                            bFirstLevel3 = true;
                            #region 生成三层
                            // Each matched level-2 item rescans every row, looking for its level-3
                            // children.
                            foreach (DataRow dr3 in dtMenu.Rows)
                            {
                                //-激活的菜单ID(Menu表)
                                if (dr3["ID"].ToString() == ActiveSubID)
                                {
                                    bActive = true;
                                }
                                else
                                {
                                    bActive = false;
                                }
                                // ParentID is compared with the current level-2 ID, so level-3
                                // rows attach only under their direct parent.
                                if ((dr3["LevelID"].ToString() == "3") & (dr3["ParentID"].ToString() == dr2["ID"].ToString()))
                                {
                                    if (bFirstLevel3)
                                    {
                                        sb.Append("<ul class=\"submenu\">");
                                        bFirstLevel3 = false;
                                    }
                                    if (bActive)
                                        sb.Append(@"<li class=""active open"">");
                                    else
                                        sb.Append("<li>");
                                    // Level-3 items are always plain links, and HaveSonLevel is
                                    // not consulted here because no fourth level is built.
                                    sb.AppendFormat("<a href=\"{0}\">", RootPath + dr3["PageUrl"].ToString() + "?PageCode=" + dr3["ID"].ToString());
                                    // Falls back to the double-angle icon only when PageIco is
                                    // empty.
                                    if (string.IsNullOrEmpty(dr3["PageIco"].ToString()))
                                    {
                                        sb.Append(@"<i class=""icon-double-angle-right""></i>");
                                    }
                                    else
                                    {
                                        sb.AppendFormat("<i class=\"{0}\"></i>", dr3["PageIco"].ToString());
                                    }
                                    sb.Append(dr3["PageName"].ToString());
                                    sb.Append("</a>");
                                    sb.Append("</li>");
                                }
                            }
                            // Closes the level-3 list only if at least one child opened it.
                            if (!bFirstLevel3)
                            {
                                sb.Append("</ul>");
                            }
                            #endregion
                            // Closes the level-2 item after any nested list, so the submenu sits
                            // inside its parent li.
                            sb.Append("</li>");
                        }
                    }
                    // Closes the level-2 list only if at least one child opened it.
                    if (!bFirstLevel2)
                    {
                        sb.Append("</ul>");
                    }
                    #endregion
                    sb.Append("</li>");
                }
            }
            // The result is only a sequence of top-level li elements; the enclosing list element
            // is left to the page that uses it.
            return sb.ToString();
        }

        /// <summary>
        /// 生成最终的Menu 字符串
        /// </summary>
        /// <returns></returns>
        public string LoadMenuNoRole()
        {
            //1.重新生成menu
            StringBuilder sb = new StringBuilder();

            #region 判断是否有下级
            DataTable dtMenu = new DataTable();

            bool bFirstLevel2 = true;
            bool bFirstLevel3 = true;
            bool bActive = false;
            string ActiveTopID = "";
            string ActiveID = "";
            string ActiveSubID = "";
            // Read the same way as in LoadMenu, so highlighting follows the clicked link.
            string RequestPageCode = HttpContext.Current.Request.QueryString["PageCode"];
            StringBuilder StrSql1 = new StringBuilder();
            // Uses the same active-chain lookup as LoadMenu, so the highlighted path matches
            // whether or not roles are applied.
            StrSql1.AppendFormat(@"
                    select M1.ID as ID3,isnull(M1.ParentID,'0') as ID2,isnull(M2.ParentID,'0') as ID1 
                    from BS_Menu M1
                    left join BS_Menu M2 on M2.ID=M1.ParentID and M2.State='Y' and M2.PageType='{1}'
                    where M1.ID='{0}' and M1.State='Y' and M1.PageType='{1}' ", SqlText(RequestPageCode), SqlText(PageType));
            SqlDataReader dr = db.ExcuteReader(StrSql1.ToString());
            while (dr.Read())
            {
                if (dr["ID1"].ToString() == "0")
                {
                    if (dr["ID2"].ToString() == "0")
                    {
                        ActiveTopID = dr["ID3"].ToString();
                        ActiveID = "0";
                        ActiveSubID = "0";
                    }
                    else
                    {
                        ActiveTopID = dr["ID2"].ToString();
                        ActiveID = dr["ID3"].ToString();
                        ActiveSubID = "0";
                    }
                }
                else
                {
                    ActiveTopID = dr["ID1"].ToString();
                    ActiveID = dr["ID2"].ToString();
                    ActiveSubID = dr["ID3"].ToString();
                }
            }
            // Closing the reader also frees db's connection for the table query below.
            dr.Close();

            StringBuilder StrSql = new StringBuilder();
            // Unlike LoadMenu, this query has no role joins: every active row of PageType comes
            // back, whoever the user is.
            StrSql.AppendFormat(@"
                select M.ID,M.LevelID,M.ParentID,M.PageUrl,M.PageName,M.OrderSeqID,ISNULL(M.HaveSonLevel,'false') as HaveSonLevel,M.PageIco 
                from BS_Menu M 
                where M.State='Y' and M.PageType='{0}' order by M.LevelID,M.OrderSeqID ", SqlText(PageType), SqlText(UserID));

            dtMenu = db.SqlDataTable(StrSql.ToString());
            #endregion
            //生成第一层
            foreach (DataRow dr1 in dtMenu.Rows)
            {
                //-激活的菜单ID(Menu表)
                if (dr1["ID"].ToString() == ActiveTopID)
                {
                    bActive = true;
                }
                else
                {
                    bActive = false;
                }
                // Only level-1 rows start a top item; deeper rows are placed by the nested scans.
                if (dr1["LevelID"].ToString() == "1")//第一层
                {
                    if (bActive)
                        sb.Append(@"<li class=""active open"">");
                    else
                    {
                        bActive = false;
                        sb.Append("<li>");
                    }
                    // Parent items expand through a # dropdown-toggle link, and leaves link to
                    // their page with ?PageCode=ID.
                    if (Convert.ToBoolean(dr1["HaveSonLevel"]))
                    {
                        sb.Append("<a href=\"#\" class=dropdown-toggle>");
                    }
                    else
                    {
                        sb.AppendFormat("<a href=\"{0}\">", RootPath + dr1["PageUrl"].ToString() + "?PageCode=" + dr1["ID"].ToString());
                    }
                    sb.AppendFormat("<i class=\"{0}\"></i>", dr1["PageIco"].ToString());
                    sb.AppendFormat("<span class=\"menu-text\"> {0} </span>", dr1["PageName"].ToString());
                    if (Convert.ToBoolean(dr1["HaveSonLevel"]))
                    {
                        sb.Append("<b class=\"arrow icon-angle-down\"></b>");
                    }
                    sb.Append("</a>");
                    // Reset per level-1 item, so a submenu ul is emitted only around actual
                    // children.
                    bFirstLevel2 = true;
                    #region 生成二层
                    foreach (DataRow dr2 in dtMenu.Rows)
                    {
                        //-激活的菜单ID(Menu表)
                        if (dr2["ID"].ToString() == ActiveID)
                        {
                            bActive = true;
                        }
                        else
                        {
                            bActive = false;
                        }
                        // Picks the level-2 rows whose ParentID is the current level-1 ID.
                        if ((dr2["LevelID"].ToString() == "2") & (dr2["ParentID"].ToString() == dr1["ID"].ToString()))
                        {
                            if (bFirstLevel2)
                            {
                                sb.Append("<ul class=\"submenu\">");
                                bFirstLevel2 = false;
                            }

                            if (bActive)
                                sb.Append(@"<li class=""active open"">");
                            else
                                sb.Append("<li>");
                            if (Convert.ToBoolean(dr2["HaveSonLevel"]))
                            {
                                sb.Append("<a href=\"#\" class=\"dropdown-toggle\">");
                            }
                            else
                            {
                                sb.AppendFormat("<a href=\"{0}\">", RootPath + dr2["PageUrl"].ToString() + "?PageCode=" + dr2["ID"].ToString());
                            }

                            sb.Append(@"<i class=""icon-double-angle-right""></i>");
                            sb.Append(dr2["PageName"].ToString());

                            if (Convert.ToBoolean(dr2["HaveSonLevel"]))
                            {
                                sb.Append("<b class=\"arrow icon-angle-down\"></b>");
                            }
                            sb.Append("</a>");
                            // Reset per level-2 item, for its own level-3 list.
                            bFirstLevel3 = true;
                            #region 生成三层
                            foreach (DataRow dr3 in dtMenu.Rows)
                            {
                                //-激活的菜单ID(Menu表)
                                if (dr3["ID"].ToString() == ActiveSubID)
                                {
                                    bActive = true;
                                }
                                else
                                {
                                    bActive = false;
                                }
                                // Picks the level-3 rows whose ParentID is the current level-2 ID.
                                if ((dr3["LevelID"].ToString() == "3") & (dr3["ParentID"].ToString() == dr2["ID"].ToString()))
                                {
                                    if (bFirstLevel3)
                                    {
                                        sb.Append("<ul class=\"submenu\">");
                                        bFirstLevel3 = false;
                                    }
                                    if (bActive)
                                        sb.Append(@"<li class=""active open"">");
                                    else
                                        sb.Append("<li>");
                                    // Level-3 items always link to their page, carrying their ID
                                    // as PageCode for the next request.
                                    sb.AppendFormat("<a href=\"{0}\">", RootPath + dr3["PageUrl"].ToString() + "?PageCode=" + dr3["ID"].ToString());
                                    if (string.IsNullOrEmpty(dr3["PageIco"].ToString()))
                                    {
                                        sb.Append(@"<i class=""icon-double-angle-right""></i>");
                                    }
                                    else
                                    {
                                        sb.AppendFormat("<i class=\"{0}\"></i>", dr3["PageIco"].ToString());
                                    }
                                    sb.Append(dr3["PageName"].ToString());
                                    sb.Append("</a>");
                                    sb.Append("</li>");
                                }
                            }
                            // Closes the level-3 list only when one was opened.
                            if (!bFirstLevel3)
                            {
                                sb.Append("</ul>");
                            }
                            #endregion
                            sb.Append("</li>");
                        }
                    }
                    // Closes the level-2 list only when one was opened.
                    if (!bFirstLevel2)
                    {
                        sb.Append("</ul>");
                    }
                    #endregion
                    sb.Append("</li>");
                }
            }
            // Returns the concatenated top-level li elements, as LoadMenu does.
            return sb.ToString();
        }
    }
}
