/*
 * Picks and saves the export folder as the SysSetModel row keyed ExclePath, the setting AddTime
 * requires before any time can be added. The constructor shows any saved path, and the button
 * opens a folder dialog and updates or inserts that row.
 */
using System.Windows;
using Newtonsoft.Json;
using HandyControl.Controls;
using System.Windows.Forms;
using ExcelSync.Models;
using ExcelSync.Common;

namespace ExcelSync.Control
{
    /// <summary>
    /// ExcelWin.xaml 的交互逻辑
    /// </summary>
    public partial class ExcelWin : System.Windows.Window
    {
        public ExcelWin()
        {
            InitializeComponent();
            var first = SqlHelper.Db.Queryable<SysSetModel>().Where(p => p.SetKey == "ExclePath").First();
            if (first != null)
            {
                userName.Text = first.SetVal;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The using block disposes the WinForms dialog once the choice has been handled.
            using (var dialog = new FolderBrowserDialog())
            {
                DialogResult result = dialog.ShowDialog();
                // Cancelling, or choosing an empty path, leaves both the text box and the stored
                // setting unchanged.
                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
                {
                    userName.Text = dialog.SelectedPath;
                    var first = SqlHelper.Db.Queryable<SysSetModel>().Where(p=>p.SetKey== "ExclePath").First();
                    // Updating the found row instead of inserting avoids adding a second ExclePath
                    // row, and its CreateTime is refreshed to the save time.
                    if(first != null)
                    {
                        first.CreateTime = System.DateTime.Now;
                        first.SetVal = dialog.SelectedPath;
                        SqlHelper.Db.Updateable(first).ExecuteCommand();
                    }
                    else
                    {
                        SysSetModel setModel = new SysSetModel();
                        setModel.SetVal = dialog.SelectedPath;
                        setModel.SetKey = "ExclePath";
                        setModel.CreateTime = System.DateTime.Now;
                        SqlHelper.Db.Insertable(setModel).ExecuteCommand();
                    }
                    TipWindow.Show("存储位置保存成功");
                }
            }

        }
    }
}
