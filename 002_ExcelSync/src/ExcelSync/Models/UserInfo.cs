/*
 * Holds a login reply: a code, a queue name, a token and tags as one string.
 */
namespace ExcelSync.Models
{
    public class UserInfo
    {
        public int code { get; set; }
        public string queuename { get; set; }
        public string token { get; set; }
        public string tags { get; set; }
    }
}
