namespace ExcelSync.Models
{
    /// <summary>
    /// 导出类型
    /// </summary>
    public enum ExportType
    {
        NormalExcel,  // 导出未导出的数据
        AllExcel,     // 导出全部
        DateExcel,    // 按时间段导出
        TasklExcel,   // 定时导出
        INSTANTExcel  // 即时导出
    }
}
