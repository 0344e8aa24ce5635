/*
 * Holds what the update window shows: the current and latest versions, the download URL, a
 * description and a message.
 */
namespace ExcelSync.Models
{
    public class updateWinModel
    {
        public string updateMsg { get; set; }
        public string curVersion { get; set; }
        public string lasterVersion { get; set; }
        public string DownLoadUrl { get; set; }

        public string desc { get; set; }
    }
}
