/*
 * Plain holder for update details: a message, the current and latest version strings, and a
 * download URL.
 */
namespace ExcelSync.Models
{
   public class updateWinModel
    {
        public string updateMsg { get; set; }
        public string curVersion { get; set; }
        public string lasterVersion { get; set; }
        public string DownLoadUrl { get; set; }
    }
}
