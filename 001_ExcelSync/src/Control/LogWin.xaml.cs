/*
 * Shows the stored SyncModel records with the newest id first, and lets other threads raise the
 * count of matching entries in an open log window.
 */
using System.Windows;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows.Controls;
using ExcelSync.Common;
using ExcelSync.Models;
using System.Linq;

namespace ExcelSync.Control
{
    /// <summary>
    /// LogWin.xaml 的交互逻辑
    /// </summary>
    public partial class LogWin : Window
    {
        public List<SyncModel> DataList
        {
            get { return (List<SyncModel>)GetValue(DataListProperty); }
            set { SetValue(DataListProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DataList.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataListProperty =
            DependencyProperty.Register("DataList", typeof(List<SyncModel>), typeof(LogWin), new PropertyMetadata(null));

        public LogWin()
        {
            InitializeComponent();
            // The list is loaded once at construction, and later addLog calls change these
            // in-memory entries rather than querying again.
            DataList = SqlHelper.Db.Queryable<SyncModel>().OrderByDescending(p => p.Id).ToList();
        }
        
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="syncModel"></param>
        public static void addLog(SyncModel syncModel)
        {
            //函数 考虑到不同线程之间操作控件，如果线程不是创建界面的线程需要使用此种方法
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // If no LogWin is open, the call does nothing and the record is not shown
                // anywhere.
                LogWin log = Application.Current.Windows.OfType<LogWin>().FirstOrDefault();
                if (log!=null)
                {
                    // Every entry with the same task id has nums raised by one; for example, two
                    // entries sharing a taskId both go from 3 to 4. Nothing is written to the
                    // database here.
                    log.DataList?.ForEach(p =>
                    {
                        if(syncModel.taskId== p.taskId)
                        {
                            p.nums = p.nums + 1;
                        }
                    });
                }
            }));
        }
    }
}
