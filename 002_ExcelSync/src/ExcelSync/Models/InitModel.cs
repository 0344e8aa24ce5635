/*
 * Holds two settings, utfd and isRemberMe, which GlobalData saves as JSON.
 */
namespace ExcelSync.Models
{
    public class InitModel
    {
        /// <summary>
        /// 口令
        /// </summary>
        public string utfd { get; set; }

        public bool isRemberMe { get; set; }
    }
}
