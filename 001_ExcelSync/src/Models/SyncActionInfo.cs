namespace ExcelSync.Models
{
    public enum SyncActionInfo
    {
        SyncNone = 0, //当前项目无当前品类任务数据
        SyncCurry = 1, //当前项目当前品类任务
        SyncAll = 2,//当前品类所有项目任务
        /// <summary>
        /// The stop values mirror 1 and 2: the current project versus all projects.
        /// </summary>
        SyncStopCurry = 3,//当前品类任务停止
        SyncStopAll = 4//当前品类内所有项目停止
    }
}
