/*
 * Same shape as TimeVal2Model and TimeVal3Model: an auto-increment Id, a creation time, time text
 * and a job name, kept in its own SqlSugar table.
 */
using SqlSugar;
using System;

namespace ExcelSync.Models
{
 public   class TimeValModel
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
