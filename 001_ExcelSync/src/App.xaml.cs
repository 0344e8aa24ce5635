using ExcelSync.Common;
using ExcelSync.Models;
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
            base.OnStartup(e);
            //创建本地数据表
            SqlHelper.Db.CodeFirst.InitTables<TbModel>();
            SqlHelper.Db.CodeFirst.InitTables<SyncModel>();
            SqlHelper.Db.CodeFirst.InitTables<SysSetModel>();
            SqlHelper.Db.CodeFirst.InitTables<TimeValModel>();
            SqlHelper.Db.CodeFirst.InitTables<TimeVal2Model>();
            SqlHelper.Db.CodeFirst.InitTables<TimeVal3Model>();
        }
    }
}
