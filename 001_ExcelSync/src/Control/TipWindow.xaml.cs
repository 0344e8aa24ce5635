using System;
using System.Windows;
using System.Windows.Threading;

namespace ExcelSync.Control
{
    /// <summary>
    /// TipWindow.xaml 的交互逻辑：提示消息，数秒后自动关闭
    /// </summary>
    public partial class TipWindow : Window
    {
        public TipWindow(string msg, int seconds)
        {
            InitializeComponent();
            msgText.Text = msg;
            // The timer starts only on Loaded, so the seconds count from when the tip appears.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
            timer.Tick += (s, e) =>
            {
                // The timer is stopped first so it cannot tick again against a closed window.
                timer.Stop();
                Close();
            };
            Loaded += (s, e) => timer.Start();
        }

        public static void Show(string msg)
        {
            Show(msg, 3, null);
        }

        public static void Show2Seconds(string msg)
        {
            Show(msg, 2, null);
        }

        public static void Show2Seconds(string msg, Window owner)
        {
            Show(msg, 2, owner);
        }

        /// <summary>
        /// 可在任意线程调用，窗口在界面线程上显示
        /// </summary>
        public static void Show(string msg, int seconds, Window owner)
        {
            // BeginInvoke returns at once; the caller does not wait for the tip to show.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                TipWindow win = new TipWindow(msg, seconds);
                // WPF refuses an owner that has not been shown yet, so such an owner is skipped
                // and the tip is centred on the screen instead.
                if (owner != null && owner.IsLoaded)
                {
                    win.Owner = owner;
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                win.Show();
            }));
        }
    }
}
