/*
 * SqlSugar table of synced records. PriId is the local auto-increment key and is separate from the
 * record's own string id. The type column holds the tag name, and the newest info_create_time for
 * each type becomes that tag's pushEndTime in the next sync.
 */
using SqlSugar;
using System;

namespace ExcelSync.Models
{
  public  class TbModel
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int PriId { get; set; }
        public DateTime CreateTime { get; set; }

        [SugarColumn(IsNullable = true)]
        public string id { get; set; }
        [SugarColumn(IsNullable = true)]
        public string info_title { get; set; }
        [SugarColumn(IsNullable = true)]
        public string info_time { get; set; }
        [SugarColumn(IsIgnore = true)]
        public string info_timeStr
        {
            get
            {
               // This value is not stored; info_time is parsed on every read, and the parse throws
               // on null or unreadable text. DateTime keeps the clock time as written, so an
               // offset such as +08:00 is dropped, not converted.
               return DateTimeOffset.Parse(info_time).DateTime.ToString("yyyy-MM-dd");
            }
        }
        [SugarColumn(IsNullable = true)]
        public string info_area { get; set; }
        [SugarColumn(IsNullable = true)]
        public string info_top_classify { get; set; }
        [SugarColumn(IsNullable = true)]
        public string info_leaf_classify { get; set; }
        [SugarColumn(IsNullable =true)]
        public long info_create_time { get; set; }
        [SugarColumn(IsNullable = true)]
        public string mark { get; set; }

        [SugarColumn(IsNullable = true)]
        public string remark { get; set; }
         [SugarColumn(IsNullable = true)]
        public string type { get; set; }
         [SugarColumn(IsNullable = true)]
        public string info_url { get; set; }
         [SugarColumn(IsNullable = true)]
        public bool? isExpred { get; set; }
         [SugarColumn(IsNullable = true)]
        public string taskId { get; set; }
         [SugarColumn(IsNullable = true)]
        public string url { get; set; }
    }
}
