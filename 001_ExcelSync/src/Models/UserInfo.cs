/*
 * Plain holder for a numeric code, a queuename, a token and a tags string.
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
