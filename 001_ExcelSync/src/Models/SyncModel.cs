/*
 * SqlSugar table of sync runs written by CustomJob2: the run time as "yyyy-MM-dd HH:mm:ss" text,
 * nums, and the server taskId, which is empty when nothing was pushed.
 */
using SqlSugar;

namespace ExcelSync.Models
{
 public  class SyncModel
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }

        [SugarColumn(IsNullable = true)]
        public string SyncTime { get; set; }
        [SugarColumn(IsNullable = true)]
        public long nums { get; set; }
        [SugarColumn(IsNullable = true)]
        public string taskId { get; set; }
        [SugarColumn(IsNullable = true)]
        public string url { get; set; }
    }
}
