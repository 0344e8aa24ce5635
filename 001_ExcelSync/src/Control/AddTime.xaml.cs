/*
 * Lets the user keep up to three daily times as closable tags, each backed by a TimeValModel row
 * and a job named by a fresh GUID. Adding checks the export-path setting, the row count and the
 * picked time, then shows the tag, schedules the job and stores the row. Closing a tag uses the
 * row id kept in the tag to delete the row and its job in group1. On open, saved rows become tags
 * again without scheduling anything.
 */
using Quartz;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Controls;
using ExcelSync.Common;
using ExcelSync.Models;

namespace ExcelSync.Control
{
    /// <summary>
    /// AddTime.xaml 的交互逻辑
    /// </summary>
    public partial class AddTime : System.Windows.Window
    {
        /// <summary>
        /// Window for managing the daily export times: each tag is one saved time, and closing a tag
        /// removes both its row and its scheduled job.
        /// </summary>
        public AddTime()
        {
            InitializeComponent();
            // Starts the picker at the current time so that adding without choosing a time still
            // has a value.
            datetimeControl.SelectedTime = DateTime.Now;
            loadData();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Adding a time requires an export folder, since a scheduled export would have nowhere
            // to write without the ExclePath setting.
            var exclePath = SqlHelper.Db.Queryable<SysSetModel>().Where(p => p.SetKey == "ExclePath").First();
            if (exclePath == null)
            {
                TipWindow.Show2Seconds("请先设置Excel导出路径");
                return;
            }
            var times = SqlHelper.Db.Queryable<TimeValModel>().ToList();
            // The limit counts stored rows, not tags: with three rows saved, the fourth add is
            // refused.
            if (times.Count() >= 3)
            {
                TipWindow.Show2Seconds("定时同步最多设置3个时间节点");
                return;
            }
            var time = datetimeControl.SelectedTime;
            if (!time.HasValue)
            {
                TipWindow.Show2Seconds("请选择时间");
                return;
            }
            Tag tag = new Tag
            {
                Content = time.Value.ToString("HH:mm:ss"),
                Margin = new Thickness(5, 5, 0, 0),
            };
            tag.Closed += Tag_Closed;
            xcontion.Items.Add(tag);
            //记录到本地缓存
            TimeValModel timeValModel = new TimeValModel();
            timeValModel.time = time.Value.ToString("HH:mm:ss");
            timeValModel.CreateTime = DateTime.Now;
            // The GUID job name links the row to its scheduled job, and Tag_Closed uses it to find
            // the job to delete.
            timeValModel.jobName = Guid.NewGuid().ToString();
            GlobalData.mainWindow.ScheduleJob(timeValModel.jobName, timeValModel.time, 1);
            int id= SqlHelper.Db.Insertable(timeValModel).ExecuteReturnIdentity();
            // The database identity becomes the tag's Tag so that closing the tag can find this
            // row.
            tag.Tag = id;
        }

        private void Tag_Closed(object sender, EventArgs e)
        {
            Tag tag = (Tag)sender;
            int id = (int)tag.Tag;
            // The row is read before it is deleted because its jobName is still needed to remove
            // the job.
            var timeModel=SqlHelper.Db.Queryable<TimeValModel>().Where(p=>p.Id== id).First();
            SqlHelper.Db.Deleteable<TimeValModel>().Where(p => p.Id == id).ExecuteCommand();
            if (GlobalData.schedulerDic.ContainsKey(timeModel.jobName))
            {
                GlobalData.schedulerDic[timeModel.jobName].DeleteJob(new JobKey(timeModel.jobName, "group1"));
            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        private void loadData()
        {
            var lst = SqlHelper.Db.Queryable<TimeValModel>().ToList();
            foreach (var item in lst)
            {
                Tag tag = new Tag
                {
                    Content = item.time,
                    Margin = new Thickness(5, 5, 0, 0),
                };
                tag.Closed += Tag_Closed;
                // Storing the id lets tags rebuilt from the database be closed through the same
                // handler.
                tag.Tag = item.Id;
                xcontion.Items.Add(tag);
            }
        }
    }
}
