/*
 * Wraps ADO.NET access to the SQL Server database named by the ConnKey app setting, and binds
 * query results to Web Forms list controls. Most methods share the instance's SqlConn. They call
 * SqlConnOpen, which creates the connection on first use and reopens it later, run one command,
 * and close it again, so one instance can serve many calls in turn. ExcuteReader differs: it
 * leaves the connection open until the caller closes the returned reader. The bind helpers all go
 * through SqlDataTable. ExecuteSqlTran uses its own connection and never touches SqlConn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Collections;
using System.Data;
using System.Configuration;
using System.Web.UI.WebControls;

namespace Elrorex.App_Code
{
    /// <summary>
    /// ClassDatabase 的摘要说明
    /// </summary>
    public class ClassDatabase
    {
        /// <summary>
        /// Read once, when the type is first used. A missing ConnKey entry makes that first use
        /// throw, since ToString is then called on null.
        /// </summary>
        public static string ConnKeyStr = ConfigurationManager.AppSettings["ConnKey"].ToString();//全局变数：数据连接参数
        /// <summary>
        /// Created lazily by SqlConnOpen and reused by every later call on the same instance.
        /// SqlConnClose only closes it, so it can be opened again.
        /// </summary>
        public SqlConnection SqlConn;                   //数据库连接对象
        /// <summary>
        /// Overwritten by ExcuteCommandSql and ExcuteReader on each call, so it refers to the
        /// latest command they built.
        /// </summary>
        public SqlCommand SqlComm;                      //数据库操作命令对象

        #region 对象方法
        // 连接数据库对象ConnKeyStr
        public void SqlConnOpen()
        {
            // On the first call on this instance, the connection is built from ConnKeyStr. Later
            // calls fall to the else branch and only reopen it.
            if (this.SqlConn == null)
            {
                this.SqlConn = new SqlConnection(ConnKeyStr);      // 创建对象 - 连接数据库对象 ConnKeyStr
                // A freshly constructed connection starts closed, so this test passes whenever it
                // is reached.
                if (this.SqlConn.State != ConnectionState.Open)    // 判断连接数据库状态
                {
                    try
                    {
                        this.SqlConn.Open();                       // 打开数据库
                    }
                    catch
                    {
                        // Any open failure surfaces as this generic exception, and the original
                        // exception's message is not carried along.
                        throw new Exception("打开数据库失败！");
                    }
                }
            }
            else
            {
                // When the existing connection is reused, it is opened only if a previous call
                // closed it, because calling Open on an open SqlConnection throws.
                if (this.SqlConn.State != ConnectionState.Open)
                {
                    try
                    {
                        this.SqlConn.Open();                       // 打开数据库
                    }
                    catch
                    {
                        throw new Exception("打开数据库失败！");
                    }
                }
            }
        }
        //关闭数据库连接
        public void SqlConnClose()
        {
            // Expects SqlConnOpen to have assigned SqlConn earlier on this instance. A connection
            // that is already closed is left as it is.
            if (this.SqlConn.State != ConnectionState.Closed)
            {
                SqlConn.Close();
            }
        }
        //返回自定义语句读取的DataTable结果
        public DataTable SqlDataTable(string Sql, params SqlParameter[] Parms)
        {
            // Runs a parameterized SELECT through a data adapter and returns the filled table. A
            // query that matches nothing gives a table with no rows.
            DataTable dt = new DataTable();
            SqlConnOpen();  //调用数据库连接
            try
            {
                SqlDataAdapter sda = new SqlDataAdapter(Sql, SqlConn);
                // With no parameters passed, Parms is an empty array and the statement runs
                // without parameters.
                sda.SelectCommand.Parameters.AddRange(Parms);
                sda.Fill(dt);
            }
            finally
            {
                // The finally closes the connection even when Fill throws, so a failed query does
                // not leave SqlConn open.
                SqlConnClose();
            }
            return dt;
        }

        #region 执行命令
        //===============   执行命令   ===============
        //执行命令
        public void ExcuteCommandSql(string Sql, params SqlParameter[] Parms)
        {
            SqlConnOpen();  //调用数据库连接
            // Meant for statements that return no rows. The affected-row count from
            // ExecuteNonQuery is discarded.
            SqlComm = new SqlCommand(Sql, SqlConn);
            SqlComm.Parameters.AddRange(Parms);
            try
            {
                SqlComm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // The rethrown exception keeps only the message; the original exception type and
                // stack trace are dropped.
                throw new Exception(e.Message);
            }
            finally
            {
                SqlComm.Dispose();
                SqlConnClose();  //调用数据库关闭
            }
        }
        #endregion
        #region BindDDL
        //===============  BindDDL  ===============
        //返回字段列表ArrayList
        public ArrayList GetArrayListFromSql(string Sql)
        {
            // Collects the first column of every row as a string. For example, rows (3,'a') and
            // (5,'b') give ["3","5"], and a DBNull value becomes an empty string.
            ArrayList Fields = new ArrayList();
            SqlConnOpen();  //调用数据库连接
            SqlDataReader dr = null;
            try
            {
                // ExcuteReader runs with CloseConnection, so closing dr in the finally also closes
                // SqlConn. The SqlConnClose after it then finds the connection already closed.
                dr = ExcuteReader(Sql);
                while (dr.Read())
                {
                    Fields.Add(dr[0].ToString());
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
                SqlConnClose();
            }
            return Fields;
        }

        //绑定下拉菜单
        public void BindDDLList(DropDownList DDL, string All, string Table, string FieldValue, string FieldText, string Where, string OrderBy)
        {
            DDL.Items.Clear();
            // Names and fragments are spliced in verbatim, so Where and OrderBy must be non-empty
            // SQL. For example, table T, fields ID and Name, Where State='Y' and OrderBy ID give:
            // select ID,Name from T where State='Y' order by ID.
            string sql = "select " + FieldValue + "," + FieldText + " from " + Table + " where " + Where + " order by " + OrderBy + "";
            DataTable dt = SqlDataTable(sql);
            DDL.DataSource = dt;
            DDL.DataTextField = FieldText;
            DDL.DataValueField = FieldValue;
            DDL.DataBind();
            // The placeholder is inserted after DataBind, which clears existing items. "ALL" adds
            // "- 全部 -" with value ALL, "NULL" adds "- 请选择 -" with value 0, and any other value
            // adds nothing.
            if (All == "ALL")
            {
                ListItem item = new ListItem("- 全部 -", "ALL");
                DDL.Items.Insert(0, item);
            }
            if (All == "NULL")
            {
                ListItem item = new ListItem("- 请选择 -", "0");
                DDL.Items.Insert(0, item);
            }
        }
        /// <summary>
        /// Works like BindDDLList but takes a whole query, which must return columns named
        /// FieldValue and FieldText.
        /// </summary>
        public void BindDDLBySql(DropDownList DDL, string All, string FieldValue, string FieldText, string Sql)
        {
            DDL.Items.Clear();
            DataTable dt = SqlDataTable(Sql);
            DDL.DataSource = dt;
            DDL.DataValueField = FieldValue;
            DDL.DataTextField = FieldText;
            DDL.DataBind();
            if (All == "ALL")
            {
                ListItem item = new ListItem("- 全部 -", "ALL");
                DDL.Items.Insert(0, item);
            }
            if (All == "NULL")
            {
                ListItem item = new ListItem("- 请选择 -", "0");
                DDL.Items.Insert(0, item);
            }
        }
        /// <summary>
        /// Binds one CheckBoxList from a query. Unlike the drop-down helpers, it adds no
        /// placeholder item.
        /// </summary>
        public void BindCheckBoxListBySql(CheckBoxList CBL, string FieldValue, string FieldText, string Sql)
        {
            CBL.Items.Clear();
            DataTable dt = SqlDataTable(Sql);
            CBL.DataSource = dt;
            CBL.DataValueField = FieldValue;
            CBL.DataTextField = FieldText;
            CBL.DataBind();
        }
        //同一数据源绑定多个CheckBoxList
        public void BindCheckBoxListBySqlForList(List<CheckBoxList> CBLS, string FieldValue, string FieldText, string Sql)
        {
            // The query runs once, and the same DataTable is bound to every list in CBLS, so they
            // all show identical items.
            DataTable dt = SqlDataTable(Sql);
            foreach (CheckBoxList CBL in CBLS)
            {
                CBL.Items.Clear();
                CBL.DataSource = dt;
                CBL.DataValueField = FieldValue;
                CBL.DataTextField = FieldText;
                CBL.DataBind();
            }
        }
        #endregion

        #region 执行查询
        //===============   执行查询   ===============
        //返回数据读取器类型
        public SqlDataReader ExcuteReader(string Sql)
        {
            try
            {
                SqlConnOpen();
                SqlComm = new SqlCommand(Sql, SqlConn);
                // CommandBehavior.CloseConnection ties SqlConn to the reader. The caller must
                // close the reader, and doing so also closes the shared connection.
                SqlDataReader myReader = SqlComm.ExecuteReader(CommandBehavior.CloseConnection);
                SqlComm.Dispose();
                return myReader;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        //检查指定记录是否存在
        public bool IsExistInTable(string Sql, params SqlParameter[] Parms)
        {
            DataTable dt = new DataTable();
            SqlConnOpen();//打开连接
            try
            {
                SqlDataAdapter SQLAD = new SqlDataAdapter(Sql, SqlConn);
                SQLAD.SelectCommand.Parameters.AddRange(Parms);
                SQLAD.Fill(dt);
            }
            finally
            {
                SqlConnClose();//关闭连接
            }
            // Returns true when the query returns at least one row. Column values are not
            // inspected, so a single row holding NULL still counts as existing.
            if (dt.Rows.Count >= 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        // 返回SQL查询的单一个值
        public string GetStrValbySql(string Sql)
        {
            string strVal = "";
            SqlConnOpen(); //调用数据库连接
            SqlCommand SQLC = new SqlCommand(Sql, SqlConn); //类：创建相应的数据放置对象
            try
            {
                // ExecuteScalar reads the first column of the first row. With no rows it returns
                // null, ToString then throws, and the catch turns that, like any other failure,
                // into an empty string. A DBNull value also yields an empty string.
                strVal = SQLC.ExecuteScalar().ToString(); ; //读取SQL语句
            }
            catch
            {
                strVal = "";
            }
            SQLC.Dispose();
            SqlConnClose(); //调整数据库关闭
            return strVal;
        }
        #endregion

        #region 执行事务
        //===============   执行事务   ===============
        public int ExecuteSqlTran(List<String> SQLStringList)
        {
            // Opens a separate connection inside using, so it is disposed however the batch ends
            // and SqlConn is left untouched.
            using (SqlConnection conn = new SqlConnection(ConnKeyStr))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                SqlTransaction tx = conn.BeginTransaction();
                cmd.Transaction = tx;
                try
                {
                    int count = 0;
                    for (int n = 0; n < SQLStringList.Count; n++)
                    {
                        string strsql = SQLStringList[n];
                        // Entries that are blank or one character long after trimming are skipped
                        // rather than sent.
                        if (strsql.Trim().Length > 1)
                        {
                            cmd.CommandText = strsql;
                            // Sums affected rows across all statements; for example, 2, 0 and 5
                            // give 7.
                            count += cmd.ExecuteNonQuery();
                        }
                    }
                    tx.Commit();
                    return count;
                }
                catch
                {
                    // Any failure rolls back every statement already run and returns 0. A result
                    // of 0 can therefore mean either a rollback or a committed batch that changed
                    // no rows.
                    tx.Rollback();
                    return 0;
                }
            }
        }
        #endregion

        #endregion
    }
}
