/*
 * Dialog that writes one remark text onto a list of TbModel rows, saves each row through
 * SqlHelper.Db, and reports success to its caller through DialogResult.
 */
using ExcelSync.Common;
using ExcelSync.Models;
using Flurl.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ExcelSync.Control
{
    /// <summary>
    /// RemarkWin.xaml 的交互逻辑
    /// </summary>
    public partial class RemarkWin : Window
    {
        private IList list = new List<TbModel>();
        public RemarkWin(IList list)
        {
            InitializeComponent();
            if (list != null)
            {
                this.list = list;
                // The current remark is prefilled only when a single row is passed; with several
                // rows nothing is prefilled.
                if (list.Count == 1)
                {
                    userName.Text = ((TbModel)list[0]).remark;
                }
            }
            Loaded += RemarkWin_Loaded;
        }

        private void RemarkWin_Loaded(object sender, RoutedEventArgs e)
        {
            userName.Focus();
        }

        private void login_Click(object sender, RoutedEventArgs e)
        {
            var str = userName.Text.Trim();
            if (string.IsNullOrEmpty(str))
            {
                TipWindow.Show2Seconds("备注不能为空");
                return;
            }
            // Every row receives the same trimmed text and is saved by its own update;
            // DialogResult true then tells the caller to reload.
            foreach (TbModel model in list)
            {
                model.remark = str;
                SqlHelper.Db.Updateable(model).ExecuteCommand();
            }
            DialogResult = true;
            Close();
        }
    }
}
