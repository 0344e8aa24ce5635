/*
 * Plain holder pairing the utfd string with the isRemberMe flag.
 */
namespace ExcelSync.Models
{
    public class InitModel
    {
        public string utfd { get; set; }
        public bool isRemberMe { get; set; }
    }
}
