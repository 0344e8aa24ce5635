/*
 * Key/value settings table with an auto-increment Id. The keys used here are "ExclePath" and
 * "WxName". Keys are not unique, and readers take the first match.
 */
using SqlSugar;
using System;

namespace ExcelSync.Models
{
 public   class SysSetModel
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public DateTime CreateTime { get; set; }

        [SugarColumn(IsNullable = true)]
        public string SetKey { get; set; }
        [SugarColumn(IsNullable = true)]
        public string SetVal { get; set; }
    }
}
