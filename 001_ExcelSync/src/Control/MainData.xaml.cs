/*
 * Shows locally stored TbModel rows in a paged, filterable grid and lets the user request server
 * syncs, delete rows, edit remarks, clear the local table and open export windows. Filter changes,
 * searches, page changes and deletions all end in loadData. loadData reads the combo boxes and the
 * keyword box, queries SqlHelper.Db for one page, publishes it through DataList, and updates the
 * pager and the count label. After each load, and whenever the sort choice changes, a one-shot
 * DispatcherTimer re-sorts the grid's default view on the client. The sync handlers send a resume
 * point per tag to HttpApi.SyncAction; on success they rebuild the main window's RabbitMQ consumer
 * and insert a SyncModel row.
 */
using ExcelSync.Common;
using ExcelSync.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ExcelSync.Control
{
    /// <summary>
    /// MainData.xaml 的交互逻辑
    /// </summary>
    public partial class MainData : UserControl
    {
        private SortDescription curSortDescription; // 当前的排序规则
        /// <summary>
        /// Rows of the current page; loadData assigns a new list from each query instead of
        /// changing the old one, so every load is a fresh value for the dependency property.
        /// </summary>
        public List<TbModel> DataList
        {
            get { return (List<TbModel>)GetValue(DataListProperty); }
            set { SetValue(DataListProperty, value); }
        }
        private SyncActionInfo syncActionInfo = SyncActionInfo.SyncNone; // 同步的动作

        public static readonly DependencyProperty DataListProperty =
        DependencyProperty.Register("DataList", typeof(List<TbModel>), typeof(MainData), new PropertyMetadata(null));
        private int pagenumber = 1;//默认获取的是第一页       
        private int pageSize = 100;   //每页显示行数   
        /// <summary>
        /// Chooses the query in loadData: 0 adds info_create_time as a second descending key after
        /// PriId, any other value orders by PriId alone.
        /// </summary>
        private int type = 0;

        public MainData()
        {
            InitializeComponent();
            Loaded += MainData_Loaded;
        }

        private void MainData_Loaded(object sender, RoutedEventArgs e)
        {
            // Starting sort record; each later client sort overwrites it with PriId, info_time or
            // info_create_time.
            curSortDescription = new SortDescription("info_timeStr", ListSortDirection.Descending);

            var result = new List<string>();
            result.Add("全部");
            result.Add("招标");
            result.Add("中标");
            result.Add("公告");
            CategoryCom.ItemsSource = result;

            // The tag filter lists only push-enabled tag names, with "全部" (all) placed first;
            // List.Remove drops the first empty name only.
            var resultcom = GlobalData.tagsInfo.Where(p => p.ispush).Select(p => p.tagname).ToList();
            resultcom.Remove("");
            resultcom.Insert(0, "全部");
            dyqCom.ItemsSource = resultcom;
            // Initial selections are made before the SelectionChanged handlers are attached below,
            // so they trigger no load; the explicit loadData call does the first query.
            comallj.SelectedIndex = 0;
            fycom.SelectedIndex = 0;

            dyqCom.SelectionChanged += dyqCom_SelectionChanged;
            comallj.SelectionChanged += ComboBox_SelectionChanged;
            fycom.SelectionChanged += fycom_SelectionChanged;
            loadData();

            // compx is selected after the first load, and loadData schedules a client sort only
            // when compx already has a value.
            compx.SelectedIndex = 0;
        }

        private void dyqCom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 条件变了，回到第一页，旧页码可能超出新的页数
            pagenumber = 1;
            pageFen.PageIndex = 1;
            loadData();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            pagenumber = 1;
            pageFen.PageIndex = 1;
            loadData();
        }

        private void fycom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            pagenumber = 1;
            pageFen.PageIndex = 1;
            loadData();
        }
        //加载数据
        private void loadData()
        {
            // Filters come from the current UI state: "全部" or no selection in either combo box
            // means no filter, and an empty keyword adds no title condition.
            int totalNum = 0;
            string glSearch = "";
            var categoryV = CategoryCom.SelectedValue;
            if (categoryV != null && categoryV.ToString() != "全部")
            {
                glSearch = categoryV.ToString();
            }
            var keySearch = keyTxt.Text;
            var dyqv = dyqCom.SelectedValue;
            string dySearch = "";
            if (dyqv != null && dyqv.ToString() != "全部")
            {
                dySearch = dyqv.ToString();
            }

            var comallindex = comallj.SelectedIndex;
            // Rows per page are a multiple of pageSize chosen by fycom: index 0 gives 100 rows,
            // index 2 gives 300. The same value is passed to the pager as its divisor, so page
            // counts and page contents agree.
            var fysl = (fycom.SelectedIndex + 1) * pageSize;
            if (type == 0)
            {
                // WhereIF adds each condition only when its flag is true; comallj index 0 means
                // all dates, any other index keeps only rows created since today's midnight.
                // ToPageList returns page pagenumber (counting from 1) and fills totalNum with the
                // count over all filtered rows.
                DataList = SqlHelper.Db.Queryable<TbModel>()
                .WhereIF(!string.IsNullOrEmpty(glSearch), p => p.info_top_classify == glSearch)
                .WhereIF(!string.IsNullOrEmpty(keySearch), p => p.info_title.Contains(keySearch))
                .WhereIF(!string.IsNullOrEmpty(dySearch), p => p.type == dySearch)
                .WhereIF(comallindex != 0, p => p.CreateTime >= DateTime.Now.Date)
                .OrderByDescending(p => p.PriId)
                .OrderByDescending(p => p.info_create_time)
                .ToPageList(pagenumber, fysl, ref totalNum);
            }
            else
            {
                DataList = SqlHelper.Db.Queryable<TbModel>()
                .WhereIF(!string.IsNullOrEmpty(glSearch), p => p.info_top_classify == glSearch)
                .WhereIF(!string.IsNullOrEmpty(keySearch), p => p.info_title.Contains(keySearch))
                .WhereIF(!string.IsNullOrEmpty(dySearch), p => p.type == dySearch)
                .WhereIF(comallindex != 0, p => p.CreateTime >= DateTime.Now.Date)
                .OrderByDescending(p => p.PriId)
                .ToPageList(pagenumber, fysl, ref totalNum);
            }

            // Multiplying by 1.0 forces floating division before rounding up: 250 rows at 100 per
            // page gives 2.5, so 3 pages; 0 rows gives 0 pages.
            pageFen.MaxPageCount = Convert.ToInt32(Math.Ceiling(totalNum / (fysl * 1.0)));
            pageFen.DataCountPerPage = fysl;
            xhhh.Text = string.Format("共{0}条数据", totalNum);

            // The server order is re-sorted on the client by compx's choice; the choice text is
            // captured now, so the pending tick uses the value current at load time.
            if (compx.SelectedValue != null)
            {
                var selectedItem = compx.SelectedValue.ToString();
                // One-shot timer: one second later it runs on the UI dispatcher and fetches the
                // default view of whatever gridList.ItemsSource holds at that moment. It applies a
                // single descending sort and then stops itself. Only the rows of the current page
                // are reordered.
                var timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Tick += (sender2, e2) =>
                {
                    var dataview = CollectionViewSource.GetDefaultView(gridList.ItemsSource);
                    if (dataview.CanSort)
                    {
                        // Matching uses Contains on the item text: "按ID倒序" sorts by PriId, "按发布日期"
                        // by info_time, and any other text by info_create_time.
                        if (selectedItem.Contains("按ID倒序"))
                        {
                            dataview.SortDescriptions.Clear();
                            var sd = new SortDescription("PriId", ListSortDirection.Descending);
                            dataview.SortDescriptions.Add(sd);
                            curSortDescription = sd;
                            dataview.Refresh();
                        }
                        else if (selectedItem.Contains("按发布日期"))
                        {
                            dataview.SortDescriptions.Clear();
                            var sd = new SortDescription("info_time", ListSortDirection.Descending);
                            dataview.SortDescriptions.Add(sd);
                            curSortDescription = sd;
                            dataview.Refresh();
                        }
                        else
                        {
                            dataview.SortDescriptions.Clear();
                            var sd = new SortDescription("info_create_time", ListSortDirection.Descending);
                            dataview.SortDescriptions.Add(sd);
                            curSortDescription = sd;
                            dataview.Refresh();
                        }
                    }
                    timer.Stop();
                };
                timer.Start();
            }
        }

        /// <summary>
        /// Asks the server to sync the selected tag, or every push-enabled tag when "全部" is chosen,
        /// then restarts the queue listener and logs a sync record. Any exception is logged and
        /// shown as a failed sync.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no tag selected, the sync stops before any query or request is made.
                if (dyqCom.SelectedValue == null)
                {
                    TipWindow.Show("请选择标签后再同步", 3, null);
                    return;
                }
                var tags = dyqCom.SelectedValue.ToString().Trim();
                // "全部" expands to a comma-joined list of every push-enabled tag; a single tag must
                // itself be push-enabled, or the sync is refused.
                if (tags == "全部")
                {
                    tags = string.Join(",", GlobalData.tagsInfo.Where(p => p.ispush).Select(p => p.tagname).ToArray());
                }
                else
                {
                    var it = GlobalData.tagsInfo.Where(p => p.tagname == tags && p.ispush).FirstOrDefault();
                    if (it == null)
                    {
                        TipWindow.Show("选择的标签不能同步", 3, null);
                        return;
                    }
                }

                // The string is empty when no tag is push-enabled, because string.Join over an
                // empty sequence returns an empty string.
                if (string.IsNullOrEmpty(tags))
                {
                    TipWindow.Show("没有可以同步的标签", 3, null);
                    return;
                }
                else
                {
                    var smp = new List<SyncParm>();
                    // Splitting undoes the join, so each tag gets its own SyncParm entry.
                    var tagsArr = tags.Split(',');
                    for (int i = 0; i < tagsArr.Length; i++)
                    {
                        var tag = tagsArr[i];
                        // Each tag resumes from the info_create_time of its newest local row; when
                        // the query yields no row (model is null), the fixed fallback value is
                        // sent instead.
                        var model = SqlHelper.Db.Queryable<TbModel>().Where(p => p.type.Equals(tag)).OrderByDescending(p => p.info_create_time).First();
                        var pushEndTime = model == null ? 31507200000L : model.info_create_time;
                        smp.Add(new SyncParm()
                        {
                            tagName = tag,
                            pushEndTime = pushEndTime
                        });
                    }
                    // mark 0 is treated as success; any other mark shows a failure tip followed by
                    // the server's msg.
                    var res = HttpApi.SyncAction(smp);
                    if (res.mark == 0)
                    {
                        //关闭RabbitMQ
                        var mainWindow = Window.GetWindow(this) as MainWindow;
                        // The consumer is rebuilt only when a connection exists. An open channel
                        // first hands back its held delivery with BasicNack (multiple false,
                        // requeue true) so the broker redelivers it. Channel and connection are
                        // then closed and disposed before listenRabbitMQ starts a new listener. A
                        // channel that is already closed is only disposed with its connection; a
                        // null channel leaves everything as is.
                        if (mainWindow != null && mainWindow.rabbitmqConnection != null)
                        {
                            if (mainWindow.rabbitmqchannel != null && !mainWindow.rabbitmqchannel.IsClosed)
                            {
                                if (mainWindow.basicDeliverEventArgs != null)
                                {
                                    mainWindow.rabbitmqchannel.BasicNack(mainWindow.basicDeliverEventArgs.DeliveryTag, false, true); // 恢复消息，发送给其他消费者
                                }
                                mainWindow.rabbitmqchannel.Close();
                                mainWindow.rabbitmqchannel.Dispose();
                                mainWindow.rabbitmqConnection.Dispose();
                                mainWindow.listenRabbitMQ();
                            }
                            else
                            {
                                if (mainWindow.rabbitmqchannel != null && mainWindow.rabbitmqchannel.IsClosed)
                                {
                                    mainWindow.rabbitmqchannel.Dispose();
                                    mainWindow.rabbitmqConnection.Dispose();
                                    mainWindow.listenRabbitMQ();
                                }
                            }
                        }

                        // Set only after a successful request and the consumer restart above.
                        syncActionInfo = SyncActionInfo.SyncCurry; // 执行同步动作 正在同步当前数据

                        // Records the request locally with nums 0, the taskId returned by the
                        // server, and SyncTime as local-time text.
                        var sync = new SyncModel();
                        sync.nums = 0;
                        sync.SyncTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        sync.taskId = res.taskId;
                        SqlHelper.Db.Insertable(sync).ExecuteCommand();
                        TipWindow.Show2Seconds("同步请求已发送，请稍后刷新查看", null);
                    }
                    else
                    {
                        TipWindow.Show2Seconds("同步失败！", null);
                        TipWindow.Show2Seconds(res.msg, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the queries, the HTTP call, the consumer restart or the
                // insert lands here, so a SyncModel row is written only when every earlier step
                // succeeded.
                Common.Logger.Error(ex);
                TipWindow.Show2Seconds("同步失败！", null);
            }
        }

        /// <summary>
        /// Same flow as MenuItem_Click, but it ignores the tag combo box and always sends every
        /// push-enabled tag, marks the action as SyncAll, and shows a progress tip instead of the
        /// refresh hint.
        /// </summary>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                var tags = string.Join(",", GlobalData.tagsInfo.Where(p => p.ispush).Select(p => p.tagname).ToArray());
                if (string.IsNullOrEmpty(tags))
                {
                    TipWindow.Show("没有可以同步的标签", 3, null);
                    return;
                }
                else
                {
                    var smp = new List<SyncParm>();
                    var tagsArr = tags.Split(',');
                    for (int i = 0; i < tagsArr.Length; i++)
                    {
                        var tag = tagsArr[i];
                        var model = SqlHelper.Db.Queryable<TbModel>().Where(p => p.type.Equals(tag)).OrderByDescending(p => p.info_create_time).First();
                        var pushEndTime = model == null ? 31507200000L : model.info_create_time;
                        smp.Add(new SyncParm()
                        {
                            tagName = tag,
                            pushEndTime = pushEndTime
                        });
                    }
                    var res = HttpApi.SyncAction(smp);
                    if (res.mark == 0)
                    {
                        //关闭RabbitMQ
                        var mainWindow = Window.GetWindow(this) as MainWindow;
                        // No null check on mainWindow or rabbitmqConnection here, so a missing
                        // window or connection raises an exception that the catch logs and shows.
                        if (mainWindow.rabbitmqchannel != null && !mainWindow.rabbitmqchannel.IsClosed)
                        {
                            if (mainWindow.basicDeliverEventArgs != null)
                            {
                                mainWindow.rabbitmqchannel.BasicNack(mainWindow.basicDeliverEventArgs.DeliveryTag, false, true); // 恢复消息，发送给其他消费者
                            }
                            mainWindow.rabbitmqchannel.Close();
                            mainWindow.rabbitmqchannel.Dispose();
                            mainWindow.rabbitmqConnection.Dispose();
                            mainWindow.listenRabbitMQ();
                        }
                        else
                        {
                            if (mainWindow.rabbitmqchannel != null && mainWindow.rabbitmqchannel.IsClosed)
                            {
                                mainWindow.rabbitmqchannel.Dispose();
                                mainWindow.rabbitmqConnection.Dispose();
                                mainWindow.listenRabbitMQ();
                            }
                        }

                        syncActionInfo = SyncActionInfo.SyncAll;  // 获取同步的动作

                        var sync = new SyncModel();
                        sync.nums = 0;
                        sync.SyncTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        sync.taskId = res.taskId;
                        SqlHelper.Db.Insertable(sync).ExecuteCommand();
                        TipWindow.Show2Seconds("正在同步...", null);
                    }
                    else
                    {
                        TipWindow.Show2Seconds("同步失败！", null);
                        TipWindow.Show2Seconds(res.msg, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Logger.Error(ex);
                TipWindow.Show2Seconds("同步失败！", null);
            }
        }
        //查找
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            pagenumber = 1;
            pageFen.PageIndex = 1;
            loadData();
        }

        private void pageFen_PageUpdated(object sender, HandyControl.Data.FunctionEventArgs<int> e)
        {
            // e.Info carries the page the pager moved to; filters and page size stay unchanged.
            pagenumber = e.Info;
            loadData();
        }
        //导出
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Export is handled by the main window; this button asks for the normal export and the
            // next one for the full export.
            GlobalData.mainWindow.SaveExcel(ExportType.NormalExcel);
        }
        //导出全部
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            GlobalData.mainWindow.SaveExcel(ExportType.AllExcel);
        }
        //清空数据
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // Clearing deletes every row, drops the TbModel table and recreates it from the model
            // through CodeFirst. VACUUM then rebuilds the database to release the freed space. The
            // reload from page 1 yields an empty list and 0 pages.
            ConfirmWindow win = new ConfirmWindow("确定清空本地数据？");
            if (win.ShowDialog().Value)
            {
                //删除
                SqlHelper.Db.Deleteable<TbModel>().ExecuteCommand();
                SqlHelper.Db.DbMaintenance.DropTable<TbModel>();
                SqlHelper.Db.CodeFirst.InitTables<TbModel>();
                //压缩数据库
                SqlHelper.Db.Ado.ExecuteCommand("vacuum;");
                pagenumber = 1;
                pageFen.PageIndex = 1;
                loadData();
            }
        }

        private void DataGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {

        }
        //刷新当前
        private void RearshMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Reloads with the current page, page size and filters unchanged.
            loadData();
        }
        //删除此条记录
        private void DelMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Several rows can be selected; after one confirmation each row is deleted by id with
            // its own command, and the page is reloaded once at the end.
            IList rows = gridList.SelectedItems;
            if (rows.Count <= 0)
            {
                TipWindow.Show2Seconds("当前未选中任何行");
                return;
            }
            ConfirmWindow win = new ConfirmWindow(string.Format("确定删除选中的记录，共{0}条", rows.Count));
            if (win.ShowDialog().Value)
            {
                //执行
                foreach (TbModel model in rows)
                {
                    SqlHelper.Db.Deleteable<TbModel>()
                        .Where(p => p.id == model.id)
                        .ExecuteCommand();
                }
                loadData();
            }
        }

        private void gridList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The click source is usually an element inside a cell, so the row is found by walking
            // up the visual tree; a click outside any row gives null and is ignored.
            var selectedItem = VisualTreeHelpers.FindAncestor<DataGridRow>((DependencyObject)e.OriginalSource);
            if (selectedItem != null)
            {
                var infomodel = (TbModel)selectedItem.DataContext;
                if (!string.IsNullOrEmpty(infomodel.info_url))
                {
                    Uri infoUri;
                    // Only an absolute http or https address, after trimming, is opened; any other
                    // value is silently ignored. UseShellExecute passes the URL to the shell,
                    // which opens it in the default browser.
                    if (Uri.TryCreate(infomodel.info_url.Trim(), UriKind.Absolute, out infoUri)
                        && (infoUri.Scheme == Uri.UriSchemeHttp || infoUri.Scheme == Uri.UriSchemeHttps))
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(infoUri.AbsoluteUri) { UseShellExecute = true });
                    }
                }
            }
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            // The export window is modeless and owned by the main window, so it stays above that
            // window and closes with it.
            DataExport de = new DataExport();
            de.Owner = GlobalData.mainWindow;

            de.Show();
        }
        //界面跳转
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            // Opened without an owner, so it does not follow the main window.
            SyInfo de = new SyInfo();
            de.Show();
        }

        /// <summary>
        /// Milliseconds since the Unix epoch, truncated toward zero by the cast; an input 1.5
        /// seconds after the epoch gives 1500. DateTime subtraction compares ticks without
        /// converting Kind, so a local inputTime is measured as if it were UTC.
        /// </summary>
        private long Get13DigitTimestamp(DateTime inputTime)
        {
            // 创建一个表示 1970年1月1日 的 DateTime 对象
            DateTime timestampStartTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // 计算输入时间与 1970年1月1日 之间的毫秒数
            TimeSpan timeSpan = inputTime - timestampStartTime;

            // 将毫秒数取整为整数，并返回
            return (long)timeSpan.TotalMilliseconds;
        }

        private void DelMenuItem_Click2(object sender, RoutedEventArgs e)
        {
            // Editing a remark needs at least one selected row; the grid reloads only when
            // RemarkWin reports success through DialogResult true.
            IList rows = gridList.SelectedItems;
            if (rows.Count <= 0)
            {
                TipWindow.Show2Seconds("当前未选中任何行");
                return;
            }
            RemarkWin remarkWin = new RemarkWin(rows);
            remarkWin.Owner = GlobalData.mainWindow;
            if (remarkWin.ShowDialog().Value)
            {
                loadData();
            }
        }

        private void compx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same one-second deferred client sort as at the end of loadData, run when the user
            // picks a sort choice.
            var selectedItem = compx.SelectedValue.ToString();
            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += (sender2, e2) =>
            {
                var dataview = CollectionViewSource.GetDefaultView(gridList.ItemsSource);
                if (dataview.CanSort)
                {
                    if (selectedItem.Contains("按ID倒序"))
                    {
                        dataview.SortDescriptions.Clear();
                        var sd = new SortDescription("PriId", ListSortDirection.Descending);
                        dataview.SortDescriptions.Add(sd);
                        curSortDescription = sd;
                        dataview.Refresh();
                    }
                    else if (selectedItem.Contains("按发布日期"))
                    {
                        dataview.SortDescriptions.Clear();
                        var sd = new SortDescription("info_time", ListSortDirection.Descending);
                        dataview.SortDescriptions.Add(sd);
                        curSortDescription = sd;
                        dataview.Refresh();
                    }
                    else
                    {
                        dataview.SortDescriptions.Clear();
                        var sd = new SortDescription("info_create_time", ListSortDirection.Descending);
                        dataview.SortDescriptions.Add(sd);
                        curSortDescription = sd;
                        dataview.Refresh();
                    }
                }
                timer.Stop();
            };
            timer.Start();
        }
    }

    public static class VisualTreeHelpers
    {
        public static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            // The search starts at the parent, so current itself is never returned even when it is
            // a T. Reaching the root returns null, and casting that null to T is valid because the
            // constraint makes T a reference type.
            current = VisualTreeHelper.GetParent(current);

            while (current != null && !(current is T))
            {
                current = VisualTreeHelper.GetParent(current);
            }

            return (T)current;
        }
    }
}
