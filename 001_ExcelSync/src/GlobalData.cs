using Quartz;
using System.Collections.Generic;

namespace ExcelSync
{
    // 共用部分（domainUrl、loginUser、InitModel、SaveSeting 等）在 Update.GlobalData
    public class GlobalData : Update.GlobalData
    {
        public static MainWindow mainWindow;
        /// <summary>
        /// The LoginWindow constructor sets this. After login the window is hidden, not closed, so
        /// the reference stays valid.
        /// </summary>
        public static LoginWindow loginWindow;
        // 定时任务，键为任务名
        public static Dictionary<string, IScheduler> schedulerDic = new Dictionary<string, IScheduler>();
    }
}
