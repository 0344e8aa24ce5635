/*
 * Dialog for two lists: the daily send times and the single contact name that files go to. Send
 * times follow the sync dialog's pattern: TimeVal3Model rows, a cap of two, and scheduler jobs
 * named by a GUID, so closing a time tag deletes both the row and its job. The contact name is a
 * SysSetModel row under the key "WxName", capped at one. Closing its tag deletes only that row.
 * Each tag's Tag property holds its row identity.
 */
using HandyControl.Controls;
using ExcelSync.Common;
using ExcelSync.Models;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;
using UserControl = System.Windows.Controls.UserControl;
using Window = System.Windows.Window;
namespace ExcelSync.Control
{
    /// <summary>
    /// AddWXTime.xaml 的交互逻辑
    /// </summary>
    public partial class AddWXTime : Window
    {
        public AddWXTime()
        {
            // The controls exist only after InitializeComponent, so the picker preset and the
            // loading come after it.
            InitializeComponent();
            datetimeControl.SelectedTime = DateTime.Now;
            loadData();
        }

        /// <summary>
        /// The click is refused once two send times are stored; with one stored, the second is
        /// added. Only the 24-hour time of day is kept, for example "09:30:00".
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var datas =   SqlHelper.Db.Queryable<TimeVal3Model>().ToList();
            if (datas.Count() >= 2 )
            {
                TipWindow.Show2Seconds("定时发送最多设置2个时间节点");
                return;
            }
          var time =  datetimeControl.SelectedTime;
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
            TimeVal3Model model = new TimeVal3Model();
            model.time = time.Value.ToString("HH:mm:ss");
            model.CreateTime = DateTime.Now;
            model.jobName = Guid.NewGuid().ToString();
            // The job is scheduled under the same GUID that is saved in the row, so Tag_Closed can
            // find the job from the row.
            GlobalData.mainWindow.ScheduleJob(model.jobName, model.time,2);
            int primaryKey = SqlHelper.Db.Insertable(model).ExecuteReturnIdentity();
            _tag.Tag = primaryKey;
        }

        private void Tag_Closed(object sender, EventArgs e)
        {
           var tag = (Tag)sender;
            int primaryKey = (int)tag.Tag;
            // The row is read before it is deleted because its jobName is needed afterwards to
            // find the job.
            var timeModel = SqlHelper.Db.Queryable<TimeVal3Model>().Where(p =>p.Id == primaryKey).First();
            SqlHelper.Db.Deleteable<TimeVal3Model>().Where(p => p.Id == primaryKey).ExecuteCommand();
            //更新任务
            if (GlobalData.schedulerDic.ContainsKey(timeModel.jobName))
            {
                GlobalData.schedulerDic[timeModel.jobName].DeleteJob(new Quartz.JobKey(timeModel.jobName, "group1"));
            }
        }
        /// <summary>
        /// 加载数据
        /// </summary>
        private void loadData()
        {
            var datas = SqlHelper.Db.Queryable<TimeVal3Model >().ToList();
            foreach (var item in datas)
            {
                Tag _tag = new Tag();
                _tag.Content = item.time;
                _tag.Margin = new Thickness(5, 5, 0, 0);
                _tag.Closed += Tag_Closed;
                _tag.Tag = item.Id;
                xcontion.Items.Add(_tag);
            }


            // Contact tags get WxNameTag_Closed, which deletes only the setting row. No job is tied to
            // a contact.
            var wxModels = SqlHelper.Db.Queryable<SysSetModel>().Where(p=>p.SetKey == "WxName").ToList();
            foreach (var item in wxModels)
            {
                Tag _tag = new Tag();
                _tag.Content = item.SetVal;
                _tag.Margin = new Thickness(5, 5, 0, 0);
                _tag.Closed += WxNameTag_Closed;
                _tag.Tag = item.Id;
                xcontion2.Items.Add(_tag);
            }
        }

        /// <summary>
        /// Only one contact row may exist, so the click is refused when one is already stored.
        /// Empty text is refused, but text of only spaces passes IsNullOrEmpty and is saved.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var wxModels =  SqlHelper.Db.Queryable<SysSetModel>().Where(p => p.SetKey == "WxName").ToList();
            if (wxModels.Count() >= 1)
            {
                TipWindow.Show2Seconds("只允许转发一个微信");
                return;
            }
            string wxName = userName.Text;
            if (string.IsNullOrEmpty(wxName))
            {
                TipWindow.Show2Seconds("微信名不能为空");
                return;
            }

            Tag _tag = new Tag();
            _tag.Content = userName.Text;
            _tag.Margin = new Thickness(5, 5, 0, 0);
            _tag.Closed += WxNameTag_Closed;
            xcontion2.Items.Add(_tag);
            SysSetModel model = new SysSetModel();
            model.SetVal = userName.Text;
            model.SetKey = "WxName";
            model.CreateTime = DateTime.Now;
            int primaryKey = SqlHelper.Db.Insertable(model).ExecuteReturnIdentity();
            // WxNameTag_Closed needs this identity to find the row to delete.
            _tag.Tag = primaryKey;
        }

        private void WxNameTag_Closed(object sender, EventArgs e)
        {
            var tag = (Tag)sender;
            int primaryKey = (int)tag.Tag;
            // The delete is by Id, so any other rows with the key "WxName" stay.
            SqlHelper.Db.Deleteable<SysSetModel>().Where(p => p.Id == primaryKey).ExecuteCommand();
        }
    }
}
