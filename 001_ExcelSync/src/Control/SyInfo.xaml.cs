/*
 * Fills the SyInfo window with the user's remaining counts, fetched from the server once the
 * window has loaded.
 */
using ExcelSync.Common;

using Newtonsoft.Json;

using System.Threading.Tasks;
using System.Windows;

namespace ExcelSync.Control
{
    /// <summary>
    /// SyInfo.xaml 的交互逻辑
    /// </summary>
    public partial class SyInfo : Window
    {
        public SyInfo()
        {
            InitializeComponent();
            this.Loaded += SyInfo_Loaded;
        }

        private void SyInfo_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs off the UI thread so the blocking HTTP call does not freeze the window; an
            // exception inside this task is not observed here, so the fields are left as they
            // were.
            Task.Run(() =>
            {
                dynamic data = HttpApi.GetClientUserInfo();
                // Serializing data.data and parsing it again maps the dynamic JSON object onto
                // SyInfoModel by property name.
                SyInfoModel m = JsonConvert.DeserializeObject<SyInfoModel>(JsonConvert.SerializeObject(data.data));
                if (m != null)
                {
                    // The controls belong to the UI thread, so the assignments go through the
                    // Dispatcher.
                    this.Dispatcher.Invoke(() =>
                    {

                        xmcs.Text = m.leftProjectCount;
                        ywcs.Text = m.leftArticleCount;
                        tbcs.Text = m.leftSyncCount;
                        lbcs.Text = m.leftListCount;
                    });
                }
            });
        }
    }
    public class SyInfoModel
    {
        public string leftProjectCount { get; set; }
        public string leftArticleCount { get; set; }
        public string leftListCount { get; set; }
        public string leftSyncCount { get; set; }
    }
}
