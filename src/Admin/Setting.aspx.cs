/*
 * Lets the signed-in administrator view and edit their own BS_Admin row. ShowData loads the row
 * whose UserID is the session admin into the form, including TxtID, which both button handlers
 * later use as the WHERE key. BT_Add_Click checks the name, an optional password, the state and an
 * optional face image upload, then updates the row. BT_SetAnswer_Click sets the question and
 * answer, and it demands the previous answer when one is stored. After a successful update, both
 * handlers reload the form through ShowData; failures go to LabMsg with ChangeMsgClass('Danger').
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Text;
using Elrorex.App_Code;

namespace Elrorex
{
    public partial class Setting : System.Web.UI.Page
    {
        ClassDatabase db = new ClassDatabase();
        AccessRight ar=new AccessRight();
        PictureUpload p = new PictureUpload();
        CheckFunction cf = new CheckFunction();
        protected string PageIcon = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            // This call runs on every request. The form is filled only on first load, so the edits
            // posted back are not overwritten before the click handlers read them.
            ar.AdminRight();
            PageIcon = ar.GetIconPath("admin");

            if (!this.Page.IsPostBack)
            {
                ShowData();             
            }

        }

        //---------显示数据--------
        protected void ShowData()
        {
            try
            {
                StringBuilder strSql = new StringBuilder();
                // Columns are read back mostly by position, so the order of this select list
                // matters. PassWord at index 3 is selected but never copied to the form, so the
                // password box starts empty.
                strSql.Append(" select ID,UserID,UserName,PassWord,EditDate,LoginDate,State,FaceImage,Question from BS_Admin where UserID='"+ar.SessionAdmin()+"' ");

                DataTable dt = db.SqlDataTable(strSql.ToString());
                //绑定查询结果
                if (dt.Rows.Count > 0)
                {
                    // Only the first row is used. TxtID receives the numeric key that both update
                    // handlers place in their WHERE clauses.
                    TxtID.Text = dt.Rows[0][0].ToString();
                    TxtUserID.Text = dt.Rows[0][1].ToString();
                    TxtUserName.Text = dt.Rows[0][2].ToString();
                    TxtEditDate.Text = dt.Rows[0][4].ToString();
                    TxtLoginDate.Text = dt.Rows[0][5].ToString();
                    // Setting SelectedValue to a value that the list does not contain throws. The
                    // catch below then shows the exception text instead of the form data.
                    DDLState.SelectedValue = dt.Rows[0][6].ToString();
                    FaceImg_Edit.Text = p.FormatUserFacePathForHtml("admin", dt.Rows[0]["FaceImage"].ToString());                                
                    DDLQuestion.SelectedValue=dt.Rows[0][8].ToString();
                }
                else
                {
                    // No row exists for the session UserID, so the form stays empty and the error
                    // style is applied.
                    LabMsg.Text = "登陆的账号不存在";
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            catch (Exception ex)
            {
                LabMsg.Text = ex.Message;
            }
        }

        //绑定输入数据
        protected void BT_Add_Click(object sender, EventArgs e)
        {
            // The row key comes from the posted TxtID, while UserID is taken from the session.
            string ID = TxtID.Text.ToString();
            string UserID = ar.SessionAdmin();
            string UserName = TxtUserName.Text.ToString().Trim();
            string PassWord = TxtPassWord.Text.ToString();
            string State = DDLState.SelectedValue.ToString();
            // IsVal and Msg record the first failed check. Each later check runs only while IsVal
            // is still true, so Msg always holds the earliest error.
            bool IsVal = true;
            string Msg = "";
            string FileName = "";
            string NewFaceImage = "";

            // InitString runs before the checks, so the empty and length tests see its output
            // rather than the raw input.
            UserName = cf.InitString(UserName);
 
            //数据检查
            if (cf.IsNullOrEmpty(ID))
            {
                IsVal = false;
                Msg = "ID错误";
            }
            else if (!cf.IsNumeric(ID))
            {
                IsVal = false;
                Msg = "ID错误";
            }

            if (IsVal == true)
            {
                if (UserName == "")
                {
                    IsVal = false;
                    Msg = "请输入姓名";
                }
                else if (UserName.Length > 20)
                {
                    IsVal = false;
                    Msg = "姓名不得大于20字";
                }
            }

            // An empty password keeps the stored one. A non-empty password is limited to 30
            // characters and replaced by its PasswordHash value, which is what the update writes.
            if (IsVal == true && PassWord != "")
            {
                if (PassWord.Length > 30)
                {
                    IsVal = false;
                    Msg = "密码不得大于30字";
                }
                else
                {
                    PassWord = cf.PasswordHash(PassWord);
                }
            }

            if (IsVal == true)
            {
                // Only the exact strings Y and N pass; any other posted value is rejected.
                if (State != "Y" && State != "N")
                {
                    IsVal = false;
                    Msg = "状态值设定错误";
                }
            }

            //如果有新照片文件上传
            if (IsVal == true)
            {
                string ThumbNameOrErrMsg = string.Empty;
                // UpLoadImage is not called when an earlier check failed. A non-empty Value means
                // the browser posted a file name.
                if (!string.IsNullOrEmpty(FacePhoto_Edit.Value))
                {
                    string userPath = string.Format("~/Images/Face/{0}/", "admin");
                    // On success, the out string holds the thumbnail name that becomes FaceImage.
                    // On failure, the same out string carries the error message shown to the user.
                    if (p.UpLoadImage(FacePhoto_Edit, userPath, "thumb_", 100, 100, 500, out FileName, out ThumbNameOrErrMsg, true))
                    {
                        NewFaceImage = ThumbNameOrErrMsg;
                    }
                    else
                    {
                        IsVal = false;
                        Msg = ThumbNameOrErrMsg;
                    }
                }
            }

            //数据更新
            if (IsVal == true)
            {
                try
                {
                    // EditDate is written as server local time in fixed yyyy-MM-dd HH:mm:ss text.
                    string EditDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
                    StringBuilder strSql = new StringBuilder();
                    strSql.Append(" Update BS_Admin set ");
                    strSql.AppendFormat(" UserName='{0}'",UserName.ToString());
                    strSql.AppendFormat(" ,State='{0}'", State.ToString());
                    strSql.AppendFormat(" ,EditDate='{0}'", EditDate);

                    // PassWord and FaceImage are added to the SET list only when supplied, so
                    // leaving them blank keeps the stored values.
                    if (PassWord.Length > 0)
                    {
                        strSql.AppendFormat(" ,PassWord='{0}'", PassWord.ToString());
                    }

                    if (NewFaceImage != "")
                    {
                        strSql.AppendFormat(" ,FaceImage='{0}'", NewFaceImage.ToString());
                    }

                    // The WHERE key is the ID that ShowData placed in TxtID and the check above
                    // confirmed is numeric.
                    strSql.AppendFormat(" where ID='{0}'", ID);

                    db.ExcuteCommandSql(strSql.ToString());
 
                    // Reloading refreshes EditDate and the face image. The success text is set
                    // after the reload, so it is the message that displays.
                    ShowData();
                    LabMsg.Text = "设置个人资料成功";
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "设置个人资料失败" + ex.Message.ToString();
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = Msg;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
 
        }

        protected void BT_SetAnswer_Click(object sender, EventArgs e)
        {
            // This handler uses the same first-error-wins checks as BT_Add_Click: the ID, then a
            // chosen question, then an answer of 1 to 50 characters after InitString.
            string ID = TxtID.Text.ToString();
          
            string Question = DDLQuestion.SelectedValue.ToString();
            string Answer = TxtAnswer.Text.ToString();
            string AnswerOld = TxtAnswerOld.Text.ToString();

            bool IsVal = true;
            string Msg = "";

            Answer = cf.InitString(Answer);
            AnswerOld = cf.InitString(AnswerOld);

            //数据检查
            if (cf.IsNullOrEmpty(ID))
            {
                IsVal = false;
                Msg = "ID错误";
            }
            else if (!cf.IsNumeric(ID))
            {
                IsVal = false;
                Msg = "ID错误";
            }

            if (IsVal == true && Question == "")
            {
                IsVal = false;
                Msg = "请选择问题";
            }

            if (IsVal == true)
            {
                if (Answer == "")
                {
                    IsVal = false;
                    Msg = "请输入答案";
                }
                else if (Answer.Length > 50)
                {
                    IsVal = false;
                    Msg = "答案不得大于50字";
                }
            }

            if (IsVal == true)
            {
                // The stored answer is read first. ISNULL turns a missing answer into an empty
                // string, which skips the old-answer requirement.
                string strCheck = " select isnull(Answer,'') as Answer from BS_Admin where ID=" + ID + " ";
                SqlDataReader dr = db.ExcuteReader(strCheck);
                // The finally block closes the reader even if reading throws.
                try
                {
                    while (dr.Read())
                    {
                        // When an answer is stored, the old answer must be typed, and its
                        // md5(…,32) value must equal the stored text exactly.
                        if (dr[0].ToString() != "")
                        {
                            if (AnswerOld == "")
                            {
                                IsVal = false;
                                Msg = "请输入旧答案";
                            }
                            else
                            {
                                if (cf.md5(AnswerOld,32) != dr[0].ToString())
                                {
                                    IsVal = false;
                                    Msg = "输入旧答案错误";
                                }
                            }
                        }
                    }
                }
                finally
                {
                    dr.Close();
                }
            }

            //数据更新
            if (IsVal == true)
            {
                try
                {
                    string EditDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
                    StringBuilder strSql = new StringBuilder();
                    strSql.Append(" Update BS_Admin set ");
                    strSql.AppendFormat(" Question='{0}'", Question.ToString());
                    // The answer is stored only as its md5(…,32) value, which is the form the
                    // check above compares against.
                    strSql.AppendFormat(" ,Answer='{0}'", cf.md5(Answer, 32));
                    strSql.AppendFormat(" ,EditDate='{0}'", EditDate);
                    strSql.AppendFormat(" where ID='{0}'",ID);

                    db.ExcuteCommandSql(strSql.ToString());

                    ShowData();
                    LabMsg.Text = "设置重设密码答案成功";
                    // The answer boxes are cleared only after success. On failure, they keep the
                    // text that was typed.
                    TxtAnswerOld.Text = "";
                    TxtAnswer.Text = "";
                }
                catch (Exception ex)
                {
                    LabMsg.Text = "设置重设密码答案失败" + ex.Message.ToString();
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
                }
            }
            else
            {
                LabMsg.Text = Msg;
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "", "ChangeMsgClass('Danger')", true);
            }
        }

    }
}
