using ExcelSync.Common;
using System.Windows;

namespace ExcelSync
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The local tables are created here, before any window or timed job can query them.
            base.OnStartup(e);
            //创建本地数据表
            SqlHelper.InitTables();
        }
    }
}
