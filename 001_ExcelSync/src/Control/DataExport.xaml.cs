/*
 * Date-range export dialog: checks the two picked dates and passes the range to the main window's
 * Excel save as a date export.
 */
using ExcelSync.Models;
using System.Windows;
using System.Windows.Controls;

namespace ExcelSync.Control
{
    /// <summary>
    /// DataExport.xaml 的交互逻辑
    /// </summary>
    public partial class DataExport : Window
    {
        public DataExport()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var startDate = this.startDate.SelectedDate;
            var endDate = this.endDate.SelectedDate;
            // SelectedDate is null until a date is picked, so an empty picker stops the export
            // with a two-second tip.
            if(startDate == null || endDate ==null)
            {
                TipWindow.Show2Seconds("开始时间或结束时间不能为空", null);
                return;
            }
            // Only a start strictly after the end is rejected, so equal dates pass as a one-day
            // range.
            if(startDate > endDate)
            {
                TipWindow.Show2Seconds("结束时间必须大于开始时间", null);
                return;
            }
            GlobalData.mainWindow.SaveExcel(ExportType.DateExcel, startDate, endDate);

        }
    }
}
