/*
 * Sync commands: none, start or stop, for the current item or for all items.
 */
namespace ExcelSync.Models
{
    public enum SyncActionInfo
    {
        SyncNone = 0,
        SyncCurry = 1,  // 当前数据项同步
        SyncAll = 2,    // 全部数据项同步
        SyncStopCurry =3,   // 停止当前数据项同步
        SyncStopAll =4      // 停止全部数据项同步
    }
}
