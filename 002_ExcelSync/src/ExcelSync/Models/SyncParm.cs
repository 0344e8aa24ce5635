/*
 * Carries an info set id, a tag name and a push end time stored as long.
 */
namespace ExcelSync.Models
{
    public class SyncParm
    {
        public string infoSetId { get; set; }
        public string tagName { get; set; }
        public long pushEndTime { get; set; }
    }
}
