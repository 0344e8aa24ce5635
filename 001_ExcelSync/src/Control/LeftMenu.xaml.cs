/*
 * Code-behind for the side menu. Most click handlers open a tool window modelessly, with the main
 * window as owner. The account and exit handlers first ask for confirmation in a modal
 * ConfirmWindow, then switch account or close the main window. Every handler reaches the windows
 * through GlobalData, so GlobalData.mainWindow, and for account switching also
 * GlobalData.loginWindow, must be set before the menu is used.
 */
using ExcelSync.Control;
using HandyControl.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ExcelSync.Control
{
    /// <summary>
    /// LeftMenu.xaml 的交互逻辑
    /// </summary>
    public partial class LeftMenu : UserControl
    {
        public LeftMenu()
        {
            InitializeComponent();
        }

        private void SideMenu_SelectionChanged(object sender, FunctionEventArgs<object> e)
        {
            e.Handled = true; // 设置为true，阻止默认的页面跳转行为

            // Info carries the selected entry; the cast assumes every entry is a SideMenuItem, and
            // its Header text is the key for the switch.
            string header = ((HandyControl.Controls.SideMenuItem)e.Info).Header.ToString();

            switch (header)
            {
                case "切换账号11":

                    break;

                default:
                    break;
            }
        }

        //切换账号
        private void changeAccount_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ConfirmWindow cfwin = new ConfirmWindow("确定切换账号?");
            // ShowDialog blocks until the confirm window closes, and only a true result goes on.
            if (cfwin.ShowDialog().Value)
            {
                // The main window's ChangeAccount runs before the login window is shown again.
                GlobalData.mainWindow.ChangeAccount();
                GlobalData.loginWindow.Show();
            }
        }

        //退出
        private void exitBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ConfirmWindow cfwin = new ConfirmWindow("确定退出?");
            if (cfwin.ShowDialog().Value)
            {
                // Closing the main window also closes the windows it owns, such as those opened by
                // the handlers below.
                GlobalData.mainWindow.Close();
            }
        }

        //excel设置
        private void SideMenuItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ExcelWin excelWin = new ExcelWin();
            // As owner, the main window keeps this window above it and minimizes it along with
            // itself; Show leaves both windows usable.
            excelWin.Owner = GlobalData.mainWindow;
            excelWin.Show();
        }

        //企业微信信息设置
        private void SideMenuItem_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {

        }

        //日志
        private void item6_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LogWin win = new LogWin();
            win.Owner = GlobalData.mainWindow;
            win.Show();
        }

        //添加执行时间
        private void item11_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AddTime win = new AddTime();
            win.Owner = GlobalData.mainWindow;
            win.Show();
        }

        //关于
        private void item12_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AboutWin win = new AboutWin();
            // A new AboutWinModel is bound each time the window opens, so it carries no state from
            // an earlier one.
            win.DataContext = new AboutWinModel();
            win.Owner = GlobalData.mainWindow;
            win.Show();
        }

        //添加吉客印执行时间
        private void SideMenuItem_MouseLeftButtonDown_2(object sender, MouseButtonEventArgs e)
        {
            AddSyncTime win = new AddSyncTime();
            win.Owner = GlobalData.mainWindow;
            win.Show();
        }

        //添加企业微信信息
        private void SideMenuItem_MouseLeftButtonDown_3(object sender, MouseButtonEventArgs e)
        {
            AddWXTime win = new AddWXTime();
            win.Owner = GlobalData.mainWindow;
            win.Show();
        }
    }
}
