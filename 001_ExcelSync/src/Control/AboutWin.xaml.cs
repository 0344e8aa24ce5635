/*
 * Shows the About window, whose bound NewVersion text is built from ClientVersion in settings.json
 * in the current directory.
 */
using Newtonsoft.Json;

using System.IO;
using System.Windows;

namespace ExcelSync.Control
{
    /// <summary>
    /// AboutWin.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWin : Window
    {
        public AboutWin()
        {
            InitializeComponent();
            this.DataContext = new AboutWinModel();
        }
    }

    public class AboutWinModel
    {
        public string NewVersion { get; set; }
        public AboutWinModel()
        {
            // This is read in the constructor, so a missing or malformed settings.json throws
            // while the window is being created.
            string json = File.ReadAllText("./settings.json");
            vesionModel conf = JsonConvert.DeserializeObject<vesionModel>(json);
            this.NewVersion = "为人民服务版 " + conf.ClientVersion;
        }
    }

    public class vesionModel
    {
        public string ClientVersion { get; set; }
    }
}
