using System;
using System.Data;
using System.Data.SqlClient;
using Elrorex;
using Elrorex.App_Code;

namespace regsiter
{
    /// <summary>
    /// 授权客户端：向注册控制中心(AccessRight.RegServer)检查或申请本机的授权
    /// </summary>
    public class RegisterClient
    {
        private AccessRight ar = new AccessRight();
        private ServerFunction sf = new ServerFunction();
        private string SysType;
        private string MAC;
        private string MACCode;

        public RegisterClient(string SysType)
        {
            this.SysType = SysType;
            MAC = sf.GetMAC().Split('|')[0];
            MACCode = sf.GetMacCodeForKey(MAC);
        }

        //执行带参数的语句
        private SqlCommand Command(SqlConnection conn, string sql, params string[] values)
        {
            SqlCommand cmd = new SqlCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.Add("@P" + i, SqlDbType.VarChar).Value = values[i];
            }
            return cmd;
        }

        //本机的授权记录
        private DataTable RegisterRows()
        {
            DataTable dt = new DataTable();
            using (SqlConnection conn = new SqlConnection(ClassDatabase.ConnKeyStr))
            {
                new SqlDataAdapter(Command(conn, "select EndTime,HIDCode from BS_Register where MAC=@P0 and MACCode=@P1", MAC, MACCode)).Fill(dt);
            }
            return dt;
        }

        //向注册控制中心检查授权
        public bool CheckKeyOnline(out string ReturnValue)
        {
            ReturnValue = "本软件未授权";
            DataTable dt = RegisterRows();
            foreach (DataRow dr in dt.Rows)
            {
                string RegUrl = ar.RegServer + "/RegisterCheckServer.aspx?SysType=" + SysType + "&MAC=" + MAC + "&MACCode=" + MACCode + "&HIDCode=" + dr["HIDCode"];
                string strResult = sf.RequestPost("test", RegUrl, true);
                DateTime EndTime;
                switch (strResult)
                {
                    case "Err1":
                        ReturnValue = "提交的资料缺失";
                        break;
                    case "Err2":
                        ReturnValue = "本软件未授权";
                        break;
                    case "Err0":
                    case "Err3":
                        ReturnValue = "授权检查失败";
                        break;
                    default://  日期格式
                        if (!DateTime.TryParse(strResult, out EndTime))
                        {
                            ReturnValue = "授权检查失败";
                        }
                        else if (EndTime < DateTime.Now)
                        {
                            ReturnValue = "授权已到期";
                        }
                        else
                        {
                            using (SqlConnection conn = new SqlConnection(ClassDatabase.ConnKeyStr))
                            {
                                conn.Open();
                                Command(conn, "update BS_Register set EndTime=@P0 where MAC=@P1 and MACCode=@P2 and HIDCode=@P3", EndTime.ToString("yyyy-MM-dd HH:mm:ss"), MAC, MACCode, dr["HIDCode"].ToString()).ExecuteNonQuery();
                            }
                            ReturnValue = "";
                            return true;
                        }
                        break;
                }
            }
            return false;
        }

        //授权状态：1 未申请授权，2 授权无效(提示原因)，3 已授权
        public int CheckState(out string ReturnValue)
        {
            ReturnValue = "";
            if (RegisterRows().Rows.Count == 0)
                return 1;
            return CheckKeyOnline(out ReturnValue) ? 3 : 2;
        }

        //向注册控制中心申请授权，成功后记录到本机授权表
        public bool RegisterServer(string HIDCode, string MAC, string CustName, string Domain, string Contacts, string QQ, string TelePhone, string Email, out string ReturnID)
        {
            string MACCode = sf.GetMacCodeForKey(MAC);
            string RegUrl = ar.RegServer + "/RegisterServer.aspx?SysType=" + SysType + "&MAC=" + MAC + "&MACCode=" + MACCode + "&HIDCode=" + HIDCode;
            ReturnID = sf.RequestPost(string.Join("|", CustName, Domain, Contacts, QQ, TelePhone, Email), RegUrl, true);
            DateTime EndTime;
            if (!DateTime.TryParse(ReturnID, out EndTime))
                return false;
            using (SqlConnection conn = new SqlConnection(ClassDatabase.ConnKeyStr))
            {
                conn.Open();
                Command(conn, "insert into BS_Register(IPName,MACCode,AddTime,MAC,CustName,DomainName,EndTime,HIDCode,Contacts,QQ,TelePhone,Email) values(@P0,@P1,@P2,@P3,@P4,@P5,@P6,@P7,@P8,@P9,@P10,@P11)",
                    Environment.MachineName, MACCode, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), MAC, CustName, Domain, EndTime.ToString("yyyy-MM-dd HH:mm:ss"), HIDCode, Contacts, QQ, TelePhone, Email).ExecuteNonQuery();
            }
            return true;
        }
    }
}
