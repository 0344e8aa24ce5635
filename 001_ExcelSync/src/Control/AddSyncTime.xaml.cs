/*
 * Dialog that lists the stored daily sync times as closable tags and lets the user add or remove
 * them. Each time is a TimeVal2Model row plus a scheduler job named by a fresh GUID. Adding
 * schedules the job and inserts the row. Closing a tag deletes the row and then the job. The tag's
 * Tag property carries the row's identity, and that identity is the only link between a tag and
 * its row.
 */
using HandyControl.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ExcelSync.Common;
using ExcelSync.Models;
using Button = System.Windows.Controls.Button;
using UserControl = System.Windows.Controls.UserControl;
using Window = System.Windows.Window;

namespace ExcelSync.Control
{
    /// <summary>
    /// AddSyncTime.xaml 的交互逻辑
    /// </summary>
    public partial class AddSyncTime : Window
    {
        public AddSyncTime()
        {
            // InitializeComponent must run first so that datetimeControl and xcontion exist before
            // the picker is set to now and the saved times are loaded.
            InitializeComponent();
            datetimeControl.SelectedTime = DateTime.Now;
            loadData();
        }

        /// <summary>
        /// The guards run in this order: an export path must be set, fewer than ten times may be
        /// stored, and a time must be chosen. With ten rows stored the click is refused; with nine,
        /// the tenth is added. Only the time of day is kept, in 24-hour form, so 2:05:09 PM becomes
        /// "14:05:09".
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var pathModel = SqlHelper.Db.Queryable<SysSetModel>().Where(p => p.SetKey == "ExclePath").First();
            if (pathModel == null)
            {
                TipWindow.Show2Seconds("请先设置Excel导出路径");
                return;
            }

            var data = SqlHelper.Db.Queryable<TimeVal2Model>().ToList();
            if (data.Count() >= 10)
            {
                TipWindow.Show2Seconds("定时同步最多设置10个时间节点");
                return;
            }
            var time = datetimeControl.SelectedTime;
            if (!time.HasValue)
            {
                TipWindow.Show2Seconds("请选择时间");
                return;
            }
            Tag _tag = new Tag();
            _tag.Content = time.Value.ToString("HH:mm:ss");
            _tag.Margin = new Thickness(5, 5, 0, 0);
            _tag.Closed += Tag_Closed;
            xcontion.Items.Add(_tag);
            TimeVal2Model model = new TimeVal2Model();
            model.time = time.Value.ToString("HH:mm:ss");
            model.CreateTime = DateTime.Now;
            model.jobName = Guid.NewGuid().ToString();
            GlobalData.mainWindow.ScheduleJob(model.jobName, model.time,0);
            int primaryKey = SqlHelper.Db.Insertable(model).ExecuteReturnIdentity();
            // The row identity is stored here so that Tag_Closed can find the row again.
            _tag.Tag = primaryKey;
        }
        private void Tag_Closed(object sender, EventArgs e)
        {
            var tag = (Tag)sender;
            // Both loadData and Button_Click store the row identity here as an int.
            int primaryKey =(int)tag.Tag;
            var timeModel = SqlHelper.Db.Queryable<TimeVal2Model>().Where(p =>p.Id == primaryKey).First();
            SqlHelper.Db.Deleteable<TimeVal2Model>().Where(p => p.Id == primaryKey).ExecuteCommand();
            //更新任务
            if (GlobalData.schedulerDic.ContainsKey(timeModel.jobName))
            {
                // Only a scheduler registered under this job name is touched, and the job key uses
                // the group "group1".
                GlobalData.schedulerDic[timeModel.jobName].DeleteJob(new Quartz.JobKey(timeModel.jobName, "group1"));
            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        private void loadData()
        {
            var datas = SqlHelper.Db.Queryable<TimeVal2Model >().ToList();
            foreach (var item in datas)
            {
                Tag _tag = new Tag();
                _tag.Content = item.time;
                _tag.Margin = new Thickness(5, 5, 0, 0);
                _tag.Closed += Tag_Closed;

                _tag.Tag = item.Id;
                xcontion.Items.Add(_tag);
            }
        }
    }
}
