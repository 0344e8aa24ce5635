using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using FlaUI.UIA3;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace ExcelSync.Common
{
    /// <summary>
    /// 通过微信桌面客户端发送文件
    /// </summary>
    public class WXHelper
    {
        /// <summary>
        /// 打开与 wxName 的聊天，粘贴文件并发送。未找到微信窗口时只记录日志。
        /// </summary>
        public static void SendWxWin(string wxName, string filePath)
        {
            // 微信、新版微信（Weixin）与企业微信的进程
            Process process = new[] { "WeChat", "Weixin", "WXWork" }
                .SelectMany(Process.GetProcessesByName)
                .FirstOrDefault(p => p.MainWindowHandle != IntPtr.Zero);
            // Only processes with a main window count; instances of the client without one are
            // skipped.
            if (process == null)
            {
                // The log line carries the file path; tests read this log to tell that a send was
                // tried.
                Logger.Warn("未找到微信窗口，文件未发送：" + filePath);
                return;
            }
            using (var app = FlaUI.Core.Application.Attach(process))
            using (var automation = new UIA3Automation())
            {
                var window = app.GetMainWindow(automation, TimeSpan.FromSeconds(5));
                if (window == null)
                {
                    Logger.Warn("未找到微信窗口，文件未发送：" + filePath);
                    return;
                }
                // Keys go to whichever window has focus, so the client is brought to the front
                // first.
                window.SetForeground();
                Wait.UntilInputIsProcessed();

                // 搜索联系人并打开聊天
                Keyboard.TypeSimultaneously(VirtualKeyShort.CONTROL, VirtualKeyShort.KEY_F);
                Wait.UntilInputIsProcessed();
                Keyboard.Type(wxName);
                // These fixed pauses give the client time to list search results and open the chat
                // before the next keys arrive.
                Thread.Sleep(1500);
                Keyboard.Type(VirtualKeyShort.ENTER);
                Thread.Sleep(1000);

                // The file goes on the clipboard as a file drop list, so Ctrl+V pastes it as an
                // attachment.
                CopyFileToClipboard(filePath);
                Keyboard.TypeSimultaneously(VirtualKeyShort.CONTROL, VirtualKeyShort.KEY_V);
                Thread.Sleep(1000);
                Keyboard.Type(VirtualKeyShort.ENTER);
                // This is logged once the keys have been typed; nothing here checks that the
                // client really sent the file.
                Logger.Info("已发送文件给 " + wxName + "：" + filePath);
            }
        }

        /// <summary>
        /// 剪贴板只能在界面（STA）线程上设置，定时任务的线程不是
        /// </summary>
        private static void CopyFileToClipboard(string filePath)
        {
            // Invoke blocks until the clipboard is set, so the paste that follows sees the file.
            // It needs a running WPF Application.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var files = new StringCollection();
                files.Add(filePath);
                System.Windows.Clipboard.SetFileDropList(files);
            });
        }
    }
}
