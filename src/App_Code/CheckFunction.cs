/*
 * Stateless string helpers: a digit-only test, a decimal test, a blank test that treats whitespace
 * as empty, and quote stripping for values placed in SQL text. It also provides MD5 hex digests, a
 * salted PBKDF2 password format with a checker that still accepts 32-character MD5 hashes, date
 * parsing and a substring test. InitString and InitStringExcel build on IsNullOrEmpty, and
 * PasswordCheck builds on md5 and the private PasswordHash overload.
 */
using System;
using System.Data.SqlClient;
using System.Web;

namespace Elrorex.App_Code
{
    public class CheckFunction
    {
        /// <summary>
        /// Only ASCII '0' to '9' pass, so a sign, decimal point or space fails; length is not
        /// limited, so a passing value may still exceed int range.
        /// </summary>
        public bool IsNumeric(string str)
        {
            if (str == null || str == "")
            {
                return false;
            }
            char[] cValue = new char[str.Length];
            cValue = str.ToCharArray();
            for (int i = 0; i < cValue.Length; i++)
            {
                if (cValue[i] < '0' || cValue[i] > '9')
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 是否为数字决测
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public bool IsDecimal(string str)
        {
            if (str == null || str == "")
            {
                return false;
            }
            try
            {
                // decimal.Parse uses the current culture and accepts a sign, separators and
                // surrounding whitespace; values outside decimal range throw and give false.
                decimal d = decimal.Parse(str);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 是否为空
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public bool IsNullOrEmpty(string str)
        {
            if (str == null)
            {
                return true;
            }
            // Whitespace-only strings count as empty.
            if (str.Trim() == "")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 过滤掉单引号
        /// </summary>
        /// <param name="str"></param>
        /// <returns>如果传入字符串为空，返回空值</returns>
        public string InitString(string str)
        {
            if (!IsNullOrEmpty(str))
            {
                // Quotes are removed before trimming; blank input comes back as "" rather than
                // null.
                str = str.Replace("'", "").Trim();
            }
            else
            {
                str = "";
            }
            return str;
        }
        /// <summary>
        /// 针对从Excel粘贴过来多余出的html后缀进行替换
        /// </summary>
        /// <param name="str"></param>
        /// <returns>过滤掉单引号及&nbsp的后缀</returns>
        public string InitStringExcel(string str)
        {
            if (!IsNullOrEmpty(str))
            {
                // Like InitString, but also removes every "&nbsp;".
                str = str.Replace("'", "").Replace("&nbsp;", "").Trim();
            }
            else
            {
                str = "";
            }
            return str;
        }
        /// <summary>
        /// MD5 是用于16位的
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string md5(string str, int code)
        {
            if (code == 16)
            {
                // The lowercase hex digest has 32 characters; code 16 keeps characters 8 to 23,
                // and any other code returns all 32.
                return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").ToLower().Substring(8, 16);
            }
            else
            {
                return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").ToLower();;
            }
        }
        /// <summary>
        /// 密码加盐散列(PBKDF2)：16位盐 + 32位散列，共48字
        /// </summary>
        /// <param name="str">密码</param>
        /// <returns></returns>
        public string PasswordHash(string str)
        {
            // 12 random bytes Base64-encode to exactly 16 characters with no padding, and the 24
            // derived bytes encode to 32, giving the 48-character stored form that PasswordCheck
            // splits at 16.
            byte[] salt = new byte[12];
            using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            return Convert.ToBase64String(salt) + PasswordHash(str, salt);
        }
        private string PasswordHash(string str, byte[] salt)
        {
            // This constructor uses HMAC-SHA1 with 10000 iterations; changing the salt size,
            // iteration count or output length makes existing 48-character values fail
            // verification.
            using (System.Security.Cryptography.Rfc2898DeriveBytes pbkdf2 = new System.Security.Cryptography.Rfc2898DeriveBytes(str, salt, 10000))
            {
                return Convert.ToBase64String(pbkdf2.GetBytes(24));
            }
        }
        /// <summary>
        /// 核对密码；旧账号的32位MD5密码照旧核对
        /// </summary>
        /// <param name="str">输入的密码</param>
        /// <param name="stored">存储的密码</param>
        /// <returns></returns>
        public bool PasswordCheck(string str, string stored)
        {
            // The stored length selects the format. At 32 it is an unsalted lowercase MD5 compared
            // exactly; at 48 the first 16 characters are decoded as the salt and the last 32 must
            // match the rederived hash; any other length is false. A null stored value throws.
            if (stored.Length == 32)
            {
                return md5(str, 32) == stored;
            }
            return stored.Length == 48 && PasswordHash(str, Convert.FromBase64String(stored.Substring(0, 16))) == stored.Substring(16);
        }
        /// <summary>
        /// 是否为格式化后的 日期
        /// </summary>
        /// <param name="strDate"></param>
        /// <returns></returns>
        public bool IsDate(string strDate)
        {
            if (IsNullOrEmpty(strDate))
            {
                return false;
            }
            else
            {
                try
                {
                    // Parsing follows the current culture; any format it rejects returns false.
                    DateTime.Parse(strDate);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// 判断 StrB 字符串中是否包含 StrA
        /// </summary>
        /// <param name="StrB"></param>
        /// <param name="StrA"></param>
        /// <returns>默认返回成功</returns>
        public bool CheckStrAInStrB(string StrB, string StrA)
        {
            // Blank StrB counts as a match. Otherwise, an empty StrA always matches because
            // IndexOf returns 0, while a null StrA throws.
            if (IsNullOrEmpty(StrB))
            {
                return true;
            }
            if (StrB.IndexOf(StrA) >= 0)
            {
                return true;
            }
            return false;
        }

    }
}
