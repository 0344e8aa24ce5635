/*
 * One entry per pushed tag sent to HttpApi.SyncAction. CustomJob2 fills only tagName and
 * pushEndTime.
 */
namespace ExcelSync.Models
{
  public  class SyncParm
    {
        public string infoSetId { get;set; }
        public string tagName { get; set; }
        public long pushEndTime { get; set; }
    }
}
