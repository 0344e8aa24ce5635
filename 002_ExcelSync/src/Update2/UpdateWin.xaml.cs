/*
 * Updates the client when the window loads. On a worker task it asks the service for the latest
 * version and shows it, then downloads the zip next to the program's folder. It extracts the zip
 * into an update folder, copies the files over the parent folder, deletes the temporary files,
 * starts ExcelSync.exe and shuts down. Every control change goes through Dispatcher.Invoke because
 * all of this runs off the UI thread. Any exception ends in the Loaded handler, which writes it
 * into the speed box; DownloadFile first shows it in a message box.
 */
using ExcelSync.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using Update;
using Update.Common;

namespace Update2
{
    /// <summary>
    /// UpdateWin.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateWin : Window
    {

        public updateWinModel model = new updateWinModel();
        private int downTotal = 0;
        /// <summary>
        /// The elapsed-time values and oldDownTotal live in fields, so the speed sample (time and
        /// byte count) persists across loop passes in DownloadFile.
        /// </summary>
        private float TotalMilliseconds = 0f;
        private float LastMilliseconds = 0f;
        private float oldDownTotal = 0f;

        public UpdateWin()
        {
            InitializeComponent();

             Loaded += updateWin_Loaded;
        }

        /// <summary>
        /// Reads url, version and desc from the reply's data object through dynamic binding. Any
        /// failure in the lookup, the display or the download propagates to the catch in
        /// updateWin_Loaded.
        /// </summary>
        private void getVerision()
        {
            dynamic data = HttpApi.GetVersion();

            model.curVersion = "";
            model.DownLoadUrl = data.data.url;
            model.lasterVersion = data.data.version;
            model.desc = data.data.desc;



            this.Dispatcher.Invoke(new Action(() =>
            {
                DataContext = model;

                txtCurVersion.Text = this.model.curVersion;
                txtLasterVersion.Text = this.model.lasterVersion;
                updateDesc.Text = this.model.desc;
            }));

            // Substring drops the trailing backslash of the base directory, for example
            // C:\App\Update2\ becomes C:\App\Update2. A missing folder only prints a console line;
            // the download still goes ahead.
            if (!System.IO.Directory.Exists(AppDomain.CurrentDomain.BaseDirectory.Substring(0, AppDomain.CurrentDomain.BaseDirectory.Length - 1)))
            {
                Console.WriteLine("目录不存在，请检查路径是否正确。");
            }
            DownloadFile(model.DownLoadUrl, AppDomain.CurrentDomain.BaseDirectory.Substring(0, AppDomain.CurrentDomain.BaseDirectory.Length - 1), proDownLoadBar, txtDownLoadSpeed);
        }

        private void updateWin_Loaded(object sender, RoutedEventArgs e)
        {
            // The work runs on a pool thread so the window stays responsive. The try/catch inside
            // the task is the only place its exceptions are seen.
            Task.Run(()=> {

                try
                {
                    getVerision();
                }
                catch (Exception ex)
                {
                    // 检查或下载失败时在窗口里给出结果
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        txtDownLoadSpeed.Text = "更新失败：" + ex.Message;
                    }));
                }
                 
            });
        }


        ///<summary>
        /// 从指定目录获取其文件及其子目录
        /// </summary>
        private void GetFilesAndDirs(string srcDir, string destDir)
        {
            try
            {
                if (!System.IO.Directory.Exists(destDir))
                {
                    System.IO.Directory.CreateDirectory(destDir);
                }
                // Runs after CreateDirectory, so a destination whose path contains update2 in any
                // letter case exists but gets neither files nor subfolders copied into it.
                if(destDir.ToLower().Contains("update2"))
                    return;

                string[] files = System.IO.Directory.GetFiles(srcDir);
                foreach (string file in files)
                {

                    System.IO.FileInfo fi = new System.IO.FileInfo(file);
                    string tempdestDir = destDir + fi.Name;

                    var ext = System.IO.Path.GetExtension(tempdestDir);
                    // The && terms bind before ||, so a file is copied when its extension contains
                    // none of db, config or settings, or contains json. For example, .dll and
                    // .json are copied, while .db and .config are left untouched.
                    if (!ext.ToLower().Contains("db") && !ext.ToLower().Contains("config") && !ext.ToLower().Contains("settings") || ext.ToLower().Contains("json"))
                    {
                        if (System.IO.File.Exists(tempdestDir))
                        {
                            System.IO.File.Delete(tempdestDir);
                        }
                        System.IO.File.Copy(file, tempdestDir, true);

                    }


                }

                string[] dirs = System.IO.Directory.GetDirectories(srcDir);
                foreach (string dir in dirs)
                {

                    System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(dir);

                    // destDir must end in a backslash because names are appended by plain
                    // concatenation. The recursive call keeps this by adding one to both paths.
                    string tempdestDir = destDir + di.Name;

                    GetFilesAndDirs(dir + "\\", tempdestDir + "\\");

                }

            }
            catch (Exception)
            {
                // 替换中途失败时交给调用方提示，不再删除更新包、启动只替换了一半的程序
                throw;
            }
        }


        public  void DownloadFile(string URL, string savePath, System.Windows.Controls.ProgressBar prog, System.Windows.Controls.TextBox progress)
        {
            // pos is the last backslash in the folder path, so Substring(0, pos) is the parent
            // folder: for C:\App\Update2 it gives C:\App. Later lines reuse this index on other
            // strings that share the same prefix. A path with no backslash gives -1, and the
            // Substring below throws.
            int pos = savePath.LastIndexOf("\\");
            float percent = 0;

            string _updatePath = "";

            try
            {
                //_updatePath为解压目录
                _updatePath = savePath.Substring(0, pos) + "\\update";
                savePath = savePath.Substring(0, pos) + "\\ExcelSync.zip";



                HttpWebRequest myrequest = (HttpWebRequest)WebRequest.Create(URL);
                using HttpWebResponse myresponse = (HttpWebResponse)myrequest.GetResponse();
                // ContentLength is -1 when the server sends no length, which the loop condition
                // below handles.
                long totalBytes = myresponse.ContentLength;  //文件大小 

                if (prog != null)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        prog.Maximum = (int)totalBytes;
                    }));
                }
                using Stream st = myresponse.GetResponseStream();  //读取文件流

                using FileStream so = new FileStream(savePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
                long totalDownloadedByte = 0;   //已下载大小
                byte[] by = new byte[1024];
                // The first chunk is read before the loop. For example, a 3000-byte file arrives
                // as 1024, 1024 and 952 bytes, and the loop stops once the total reaches 3000.
                int osize = st.Read(by, 0, by.Length);
                string last = "0 KB/s";
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                // 没有给出长度（-1）时读到流末尾为止
                while (osize > 0 && (totalBytes < 0 || totalBytes > totalDownloadedByte))
                {
                    totalDownloadedByte = osize + totalDownloadedByte;   //已下载大小
                    so.Write(by, 0, osize);

                    if (prog != null)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            prog.Value = downTotal = (int)totalDownloadedByte;
                        }));
                    }

                    osize = st.Read(by, 0, by.Length);
                    // Uses the total before the chunk just read is counted: 1536 of 3000 bytes
                    // gives 51.2.
                    percent = (float)totalDownloadedByte / totalBytes * 100;
                    percent = (float)Math.Round(percent, 2);

                    //接受1s更新一次下载速度
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        progress.Text = percent.ToString() + "% " + last;
                    }));

                    if (percent >= 99.99)
                    {
                        //避免马上下载完成，速度算的不对
                        System.Threading.Thread.Sleep(600);
                    }

                    // TotalMilliseconds is only updated at the end of a pass, so this tests the
                    // time measured after the previous chunk. Once a second has passed, the bytes
                    // since the last sample divided by 1024 become the shown speed. For example,
                    // 2,621,440 bytes gives 2560 KB, which is shown as 2.5 M/s. The new text
                    // appears with the next progress update.
                    if (TotalMilliseconds - LastMilliseconds >= 1000)
                    {
                        var speedKb = (((int)totalDownloadedByte - oldDownTotal) / 1024f);


                        if (speedKb >= 1024)
                        {
                            last = (float)Math.Round(speedKb / 1024, 2) + " M/s";
                        }
                        else
                        {
                            last = speedKb + " KB/s";
                        }

                        this.Dispatcher.Invoke(new Action(() =>
                        {
                        }));

                        oldDownTotal = (int)totalDownloadedByte;
                        LastMilliseconds = TotalMilliseconds;

                    }

                    TotalMilliseconds = (float)stopwatch.Elapsed.TotalMilliseconds;
                }


                // Closing here flushes the file and releases its handle before the zip is read
                // below. The using declarations would otherwise keep both streams open until the
                // method returns.
                so.Close();
                st.Close();

                // 没有给出长度时读完即下载完成；给出了长度而没有收全则是下载失败
                if (totalBytes < 0)
                {
                    percent = 100;
                }
                else if (totalDownloadedByte < totalBytes)
                {
                    throw new IOException("下载未完成");
                }

                //百分比达到100时，认为是下载成功了，解压文件
                if (percent >= 100)
                {
                    System.Threading.Thread.Sleep(1000);
                    if (!String.IsNullOrWhiteSpace(_updatePath))
                    {
                        // Overwrite is on, so files left in the update folder by an earlier run
                        // are replaced.
                        ZipFile.ExtractToDirectory(savePath, _updatePath + "\\", true);


                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            txtDownLoadSpeed.Text = "下载完成，正在替换文件";
                        }));
                        // 替换文件
                        GetFilesAndDirs(_updatePath, _updatePath.Substring(0, pos) + "\\");

                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            txtDownLoadSpeed.Text = "文件替换完成，准备启动程序";
                        }));
                    }

                    // 删除下载的压缩包
                    if (System.IO.File.Exists(savePath))
                    {
                        System.IO.File.Delete(savePath);
                    }

                    // 删除可能存在的更新文件
                    if (System.IO.Directory.Exists(_updatePath))
                    {
                        // 递归删除目录及其所有内容
                        System.IO.Directory.Delete(_updatePath, true);
                    }

                    // 指定要访问的文件路径
                    string startPath = AppDomain.CurrentDomain.BaseDirectory.Substring(0, pos) + "\\ExcelSync.exe";


                    if (System.IO.File.Exists(startPath))
                    {

                        // Start and Shutdown run through Invoke because the Application object
                        // belongs to the UI thread.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // 文件存在，启动新的应用程序进程
                            Process.Start(startPath);

                            // 通过WPF的根窗口关闭整个应用程序
                            Application.Current.Shutdown();
                        }));

                    }
                    else
                    {
                        Console.WriteLine("文件不存在。");
                    }

                }

            }
            catch (System.Exception ex)
            {
                // After this message box the exception is rethrown, so updateWin_Loaded also
                // writes it into the speed box.
                MessageBox.Show(ex.Message);
                throw;
            }
        }


    }
}
