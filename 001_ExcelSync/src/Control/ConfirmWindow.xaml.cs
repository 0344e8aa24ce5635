using System.Windows;

namespace ExcelSync.Control
{
    /// <summary>
    /// ConfirmWindow.xaml 的交互逻辑：确认对话框，ShowDialog() 仅在点击确定时为 true
    /// </summary>
    public partial class ConfirmWindow : Window
    {
        public ConfirmWindow(string message)
        {
            InitializeComponent();
            msgText.Text = message;
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog. Closing it any other way leaves it unset,
            // and ShowDialog then gives false.
            DialogResult = true;
        }
    }
}
