/*
 * Plain string holder for the four admin columns that GetUserInfo copies from a BS_Admin row.
 */
using System.Web;

namespace Elrorex.App_Code
{
    public class UserInfo
    {
        public string UserID { get; set; }

        public string ID { get; set; }

        public string UserName { get; set; }

        public string AdminType { get; set; }
    }
}
