using ExcelSync.Common;
using ExcelSync.Control;
using ExcelSync.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace ExcelSync
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
            GlobalData.loginWindow = this;

            // 读取上次保存的设置，记住密码时填入账号和密码
            string path = GlobalData.ExecutionDirectory + "/Init.json";
            if (File.Exists(path))
            {
                // If the file deserializes to null, for example when it is empty, defaults are
                // used.
                GlobalData.InitModel = JsonConvert.DeserializeObject<InitModel>(File.ReadAllText(path)) ?? new InitModel();
            }
            // utfd holds the encrypted JSON array [account, password] that login_Click writes.
            if (GlobalData.InitModel.isRemberMe && !string.IsNullOrEmpty(GlobalData.InitModel.utfd))
            {
                string[] saved = JsonConvert.DeserializeObject<string[]>(EncryptionDecryption.DecryptString(GlobalData.InitModel.utfd));
                account.Text = saved[0];
                password.Password = saved[1];
                rememberMe.IsChecked = true;
            }
        }

        private async void login_Click(object sender, RoutedEventArgs e)
        {
            string user = account.Text.Trim();
            string pwd = password.Password;
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pwd))
            {
                TipWindow.Show2Seconds("账号或密码不能为空", this);
                return;
            }
            bool remember = rememberMe.IsChecked == true;
            // The button is disabled while the requests run so that a second click cannot start
            // another login. The finally block re-enables it on every path.
            login.IsEnabled = false;
            try
            {
                // The HTTP calls run off the UI thread so the window stays responsive.
                UserInfo userInfo = await Task.Run(() => HttpApi.Login(user, pwd));
                // Any code other than 0 counts as a refused login.
                if (userInfo == null || userInfo.code != 0)
                {
                    TipWindow.Show2Seconds("登录失败，请检查账号和密码", this);
                    return;
                }
                GlobalData.loginUser = userInfo;

                // 获取标签设置
                dynamic filter = await Task.Run(() => HttpApi.FilterSet());
                // The dynamic data is round-tripped through JSON to get typed tags. Missing data
                // deserializes to null, which becomes an empty list.
                List<TagsInfo> tags = JsonConvert.DeserializeObject<List<TagsInfo>>(JsonConvert.SerializeObject(filter.data));
                GlobalData.tagsInfo = tags ?? new List<TagsInfo>();

                // 记住密码：账号和密码加密后保存到 Init.json
                if (remember)
                {
                    string utfd = EncryptionDecryption.EncryptString(JsonConvert.SerializeObject(new[] { user, pwd }));
                    GlobalData.SaveSeting(new InitModel { utfd = utfd, isRemberMe = true });
                }
                else
                {
                    // When the box is unchecked, a blank InitModel is saved, which drops any
                    // stored account.
                    GlobalData.SaveSeting(new InitModel());
                }

                // The login window is hidden rather than closed; GlobalData.loginWindow still
                // refers to it.
                new MainWindow().Show();
                Hide();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                TipWindow.Show2Seconds("登录失败，无法连接服务器", this);
            }
            finally
            {
                login.IsEnabled = true;
            }
        }
    }
}
