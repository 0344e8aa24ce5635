/*
 * Stored daily send time, written by AddWXTime: "HH:mm:ss" text plus jobName, the GUID string that
 * names its scheduler job.
 */
using SqlSugar;
using System;

namespace ExcelSync.Models
{
  public  class TimeVal3Model
    {

        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public DateTime CreateTime { get; set; }

        [SugarColumn(IsNullable = true)]
        public string time { get; set; }
        [SugarColumn(IsNullable = true)]
        public string jobName { get; set; }
    
    }
}
