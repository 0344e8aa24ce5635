/*
 * Receives records from a per-user RabbitMQ queue, stores the new ones in the local database and
 * exports them to an Excel workbook built from a template, on demand or from daily Quartz jobs. On
 * load the window registers itself in GlobalData, starts the queue listener and schedules one job
 * per stored time. Each delivery is acked only after its database writes, or nacked with requeue
 * if they fail. The connection and channel fields are shared by the listener, its retry path and
 * the shutdown handler, and each of them replaces these fields. SaveExcel reads rows from the
 * database, appends them to one sheet per record type, saves the file and then writes the export
 * flags back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ExcelSync.Common;
using ExcelSync.Control;
using ExcelSync.Models;
using FlaUI.Core.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using Quartz;
using Quartz.Impl;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using RabbitMQ.Client.Exceptions;

namespace ExcelSync
{
	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Read only by the Closed handler; while false, closing the window ends the whole
		/// application.
		/// </summary>
		private bool isChangeAccount = false;
		public IConnection rabbitmqConnection = null;
		public IModel rabbitmqchannel = null;
		/// <summary>
		/// Holds the most recent delivery from either consumer and is overwritten on each message.
		/// </summary>
		public BasicDeliverEventArgs basicDeliverEventArgs = null;
		ConnectionFactory Confactory = null;
		/// <summary>
		/// Tag returned by BasicConsume for the consumer started most recently, whether by the
		/// listener or by the shutdown handler.
		/// </summary>
		private string consumerTag = null;
		public MainWindow()
		{
			InitializeComponent();
			WindowState = WindowState.Maximized;
			Closed += MainWindow_Closed;
			Loaded += MainWindow_Loaded;
			StateChanged += MainWindow_StateChanged;
		}

		/// <summary>
		/// A minimized window leaves the taskbar; the tray double-click and the second menu item
		/// bring it back maximized.
		/// </summary>
		private void MainWindow_StateChanged(object sender, EventArgs e)
		{
			if (WindowState == WindowState.Minimized)
			{
				ShowInTaskbar = false;
			}
		}

		/// <summary>
		/// Any exception that escapes the listener or the three schedule loops is swallowed here,
		/// so the window still opens.
		/// </summary>
		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Must be set before any job fires, because CustomJob reaches SaveExcel through
				// this global.
				GlobalData.mainWindow = this;
				//检测消息队列
				listenRabbitMQ();

				// 一个时间排程失败不影响其余时间的排程
				List<TimeValModel> listTimes = SqlHelper.Db.Queryable<TimeValModel>().ToList();
				// The three time tables map to job types: TimeValModel to 1 (CustomJob),
				// TimeVal2Model to 0 (CustomJob2) and TimeVal3Model to 2 (CustomJob3).
				foreach (var item in listTimes)
				{
					try { ScheduleJob(item.jobName, item.time, 1); } catch (Exception ex) { Logger.Error(ex); }
				}

				var listTimes2 = SqlHelper.Db.Queryable<TimeVal2Model>().ToList();
				foreach (var item in listTimes2)
				{
					try { ScheduleJob(item.jobName, item.time, 0); } catch (Exception ex) { Logger.Error(ex); }
				}

				var listTimes3 = SqlHelper.Db.Queryable<TimeVal3Model>().ToList();
				foreach (var item in listTimes3)
				{
					try { ScheduleJob(item.jobName, item.time, 2); } catch (Exception ex) { Logger.Error(ex); }
				}
			}
			catch (Exception ex)
			{

			}

		}

		/// <summary>
		/// Closing the window shuts the application down unless an account change is in progress.
		/// </summary>
		private void MainWindow_Closed(object sender, EventArgs e)
		{
			if (!isChangeAccount)
			{
				Application.Current.Shutdown();
			}
		}

		/// <summary>
		/// 切换账号
		/// </summary>
		public void ChangeAccount()
		{
			//启动新实例
			string fileName = Environment.ProcessPath;
			// The new instance is started from the current executable before this one shuts down,
			// so the app comes back and can log in again.
			Process.Start(fileName);
			//关闭当前实例
			Application.Current.Shutdown();
		}


		/// <summary>
		/// The queue name is the logged-in user's queuename plus ".private", so loginUser must be
		/// set before the window loads.
		/// </summary>
		public void listenRabbitMQ()
		{
			try
			{
				var queueName = GlobalData.loginUser.queuename + ".private";
				ConnectionFactory factory = new ConnectionFactory();
				factory.UserName = "<RABBITMQ_USERNAME>";
				factory.Port = 5672;
				factory.Password = "<RABBITMQ_PASSWORD>";
				factory.VirtualHost = "comsync";
				factory.HostName = "mq.sync-service.example";
				// With automatic recovery on, the client reconnects by itself every 10 seconds
				// after a network failure, and a 10-second heartbeat detects a dead link.
				factory.AutomaticRecoveryEnabled = true; // 设置自动重连
				factory.RequestedHeartbeat = TimeSpan.FromSeconds(10);
				factory.NetworkRecoveryInterval = TimeSpan.FromSeconds(10);
				Confactory = factory;
				rabbitmqConnection = factory.CreateConnection();
				var channel = rabbitmqConnection.CreateModel();

				rabbitmqchannel = channel;
				// A prefetch count of 1 means the broker sends the next message only after the
				// current one is acked or nacked, so messages are handled one at a time.
				channel.BasicQos(0, 1, false);
				EventingBasicConsumer consumer = new EventingBasicConsumer(channel);

				consumer.Shutdown += (object model, ShutdownEventArgs ea) =>
				{
				};
				// Runs on the client's consumer thread rather than the UI thread, which is why
				// every tip is marshalled through Dispatcher.Invoke.
				consumer.Received += (object sender, BasicDeliverEventArgs ea) =>
				{
					var tempbody = ea.Body.ToArray(); // copy or deserialise the data here
					basicDeliverEventArgs = ea;
					var mssage = Encoding.UTF8.GetString(tempbody);
					TbModel Tmodel = System.Text.Json.JsonSerializer.Deserialize<TbModel>(mssage);
					// The mark field selects the case: "0" shows a no-new-data tip, "2" a
					// daily-limit tip, and "1" carries a record to store. Any other value is only
					// acked.
					bool isNoNewData = Tmodel.mark == "0";
					bool isLimitReached = Tmodel.mark == "2";
					if (isLimitReached)
					{
						this.Dispatcher.Invoke(() =>
						{
							TipWindow.Show2Seconds("当前已到达账号今日限额，为避免重要信息遗漏，请您适当修改订阅器规则或更换其他账号继续同步");
						});
					}
					if (isNoNewData)
					{
						this.Dispatcher.Invoke(() =>
						{
							TipWindow.Show2Seconds("当前项目数据没有新增");
						});
					}
					bool isData = Tmodel.mark == "1";
					if (isData)
					{
						Tmodel.CreateTime = DateTime.Now;
						Tmodel.isExpred = false;
						Tmodel.url = "";
						try
						{
							// Deduplication is by id: a record whose id is already stored is
							// skipped, but it is still acked below.
							TbModel model = SqlHelper.Db.Queryable<TbModel>().Where(p => p.id == Tmodel.id).First();
							if (model == null)
							{
								SqlHelper.Db.Insertable(Tmodel).ExecuteCommand();
								// SyncModel keeps one row per taskId, counting stored records. For
								// example, the first record of a task inserts nums = 1, and the
								// third one raises it from 2 to 3.
								SyncModel dataModel = SqlHelper.Db.Queryable<SyncModel>().Where(p => p.taskId == Tmodel.taskId).First();
								if (dataModel != null)
								{
									dataModel.nums += 1;
									SqlHelper.Db.Updateable(dataModel).ExecuteCommand();
									LogWin.addLog(dataModel);
								}
								else
								{
									SyncModel syncModel = new SyncModel();
									syncModel.nums = 1;
									syncModel.SyncTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
									syncModel.taskId = Tmodel.taskId;
									SqlHelper.Db.Insertable(syncModel).ExecuteCommand();
									LogWin.addLog(syncModel);
								}
							}
							// The ack comes only after the database writes have succeeded; a record
							// that is already stored is acked too, so it does not hold the queue.
							channel.BasicAck(ea.DeliveryTag, multiple: false);
						}
						catch (Exception ex)
						{
							if (channel.IsOpen)
							{
								// A failed write returns the message to the queue with requeue set
								// to true, so it is delivered again later. If the channel is
								// already closed, no nack is sent.
								channel.BasicNack(ea.DeliveryTag, false, true);
							}
						}
					}
					else
					{
						// Messages with marks "0", "2" or any other value are acked at once,
						// because there is nothing to store.
						channel.BasicAck(ea.DeliveryTag, multiple: false);
					}
				};
				// With autoAck off, each message stays on the broker until BasicAck is called for
				// it above. Consuming starts only once Received is attached, so no delivery that is
				// already waiting goes unhandled.
				consumerTag = channel.BasicConsume(queueName, autoAck: false, consumer: consumer);
				rabbitmqConnection.ConnectionShutdown += MyOnConnectionShutdown;
			}
			catch (Exception ex)
			{
				// Only connection failures (unreachable broker or IO error) are retried. Any other
				// exception leaves the window without a listener.
				if (ex is BrokerUnreachableException || ex is IOException)
				{
					if (rabbitmqchannel != null && Confactory != null)
					{
						if (!rabbitmqchannel.IsClosed)
						{
							rabbitmqConnection = Confactory.CreateConnection();
							rabbitmqchannel = rabbitmqConnection.CreateModel();
						}
					}
					// 没有连上消息队列：提示用户，并在恢复间隔后重新监听
					if (rabbitmqchannel == null || rabbitmqchannel.IsClosed)
					{
						// The retry calls listenRabbitMQ again after the factory's 10-second
						// recovery interval, so it repeats for as long as the broker stays
						// unreachable.
						TipWindow.Show2Seconds("消息队列连接失败，稍后自动重试");
						Task.Delay(Confactory.NetworkRecoveryInterval).ContinueWith(t => listenRabbitMQ());
					}
				}
			}
		}

		// 事件处理程序
		private void MyOnConnectionShutdown(object sender, ShutdownEventArgs reason)
		{
			try
			{

				Console.WriteLine("连接已关闭");
				// Runs whenever the connection shuts down. It rebuilds the connection, channel and
				// consumer from scratch, then subscribes itself to the new connection so later
				// shutdowns are handled as well.
				if (reason.ReplyText != null)
				{
					Console.WriteLine("关闭原因: " + reason.ReplyText);
				}


				// 程序自己关闭的连接（同步后重新监听）由调用方重建，这里不再另建一个
				if (reason.Initiator == ShutdownInitiator.Application)
				{
					return;
				}
				// The rebuild repeats the listener's factory settings and Received handler. The
				// handler here dedupes, counts and acks records in the same way but leaves url as
				// received.
				var queueName = GlobalData.loginUser.queuename + ".private";
				ConnectionFactory factory = new ConnectionFactory();
				factory.UserName = "<RABBITMQ_USERNAME>";
				factory.Port = 5672;
				factory.Password = "<RABBITMQ_PASSWORD>";
				factory.VirtualHost = "comsync";
				factory.HostName = "mq.sync-service.example";
				factory.AutomaticRecoveryEnabled = true; // 设置自动重连
				factory.RequestedHeartbeat = TimeSpan.FromSeconds(10);
				factory.NetworkRecoveryInterval = TimeSpan.FromSeconds(10);


				// Any failure while rebuilding closes the partly built channel and connection in
				// the catch below; the old connection then keeps recovering by itself.
				var oldConnection = rabbitmqConnection;
				// The old connection is kept in a local variable until the new consumer is
				// running, and only then disposed.
				rabbitmqConnection = factory.CreateConnection();
				var channel = rabbitmqConnection.CreateModel();

				rabbitmqchannel = channel;
				channel.BasicQos(0, 1, false);
				EventingBasicConsumer consumer = new EventingBasicConsumer(channel);
				consumer.Shutdown += (object model, ShutdownEventArgs ea) =>
				{
				};
				consumer.Received += (object sender, BasicDeliverEventArgs ea) =>
				{
					var tempbody = ea.Body.ToArray(); // copy or deserialise the data here
					basicDeliverEventArgs = ea;
					var mssage = Encoding.UTF8.GetString(tempbody);
					TbModel Tmodel = System.Text.Json.JsonSerializer.Deserialize<TbModel>(mssage);
					bool isNoNewData = Tmodel.mark == "0";
					bool isLimitReached = Tmodel.mark == "2";
					if (isLimitReached)
					{
						this.Dispatcher.Invoke(() =>
						{
							TipWindow.Show2Seconds("当前已到达账号今日限额，为避免重要信息遗漏，请您适当修改订阅器规则或更换其他账号继续同步");
						});
					}
					if (isNoNewData)
					{
						this.Dispatcher.Invoke(() =>
						{
							TipWindow.Show2Seconds("当前项目数据没有新增");
						});
					}
					bool isData = Tmodel.mark == "1";
					if (isData)
					{
						Tmodel.CreateTime = DateTime.Now;
						Tmodel.isExpred = false;
						try
						{
							TbModel model = SqlHelper.Db.Queryable<TbModel>().Where(p => p.id == Tmodel.id).First();
							if (model == null)
							{
								SqlHelper.Db.Insertable(Tmodel).ExecuteCommand();
								SyncModel dataModel = SqlHelper.Db.Queryable<SyncModel>().Where(p => p.taskId == Tmodel.taskId).First();
								if (dataModel != null)
								{
									dataModel.nums += 1;
									SqlHelper.Db.Updateable(dataModel).ExecuteCommand();
									LogWin.addLog(dataModel);
								}
								else
								{
									SyncModel syncModel = new SyncModel();
									syncModel.nums = 1;
									syncModel.SyncTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
									syncModel.taskId = Tmodel.taskId;
									SqlHelper.Db.Insertable(syncModel).ExecuteCommand();
									LogWin.addLog(syncModel);
								}
							}
							channel.BasicAck(ea.DeliveryTag, multiple: false);
						}
						catch (Exception ex)
						{
							if (channel.IsOpen)
							{
								channel.BasicNack(ea.DeliveryTag, false, true);
							}
						}
					}
					else
					{
						channel.BasicAck(ea.DeliveryTag, multiple: false);
					}
				};
				consumerTag = channel.BasicConsume(queueName, autoAck: false, consumer: consumer);
				// Subscribing on the new connection is what keeps this handler working after the
				// first rebuild.
				rabbitmqConnection.ConnectionShutdown += MyOnConnectionShutdown;
				// 新连接已建好：关闭旧连接，停止它的自动重连，免得两个连接各带一个消费者
				oldConnection.Dispose();
			}
			catch (Exception ex)
			{
				// Only the channel left in the field is checked; if it is still open, it is closed
				// together with the current connection.
				if (rabbitmqchannel != null)
				{
					if(!rabbitmqchannel.IsClosed)
					{
						rabbitmqchannel.Close();
						rabbitmqConnection.Close();
					}
				}
			}
		}

		/// <summary>
		/// Opening the file with FileShare.None fails while any other process holds it open. Every
		/// IOException, including one for a missing file, counts as in use.
		/// </summary>
		private bool IsFileInUse(string filePath)
		{
			try
			{
				using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
				{
					// 文件成功打开，不被其他程序占用
					return false;
				}
			}
			catch (IOException)
			{
				// 文件被占用或发生其他 IO 异常
				return true;
			}
		}

		/// <summary>
		/// Returns at once after queuing the work on the thread pool, so callers never see
		/// exceptions thrown inside the task.
		/// </summary>
		public void SaveExcel(ExportType exportType, DateTime? start = null, DateTime? end = null)
		{
			// The export runs off the UI thread, so every tip goes through the Dispatcher.
			Task.Run(() =>
			{
				ExcelPackage.LicenseContext = OfficeOpenXml.LicenseContext.Commercial;
				// This template is copied to create the day's file if it does not exist yet, and
				// it supplies the sheets added for each record type.
				string templatePath = GlobalData.ExecutionDirectory + "/ExcelTemlp/vba模板.xlsm";
				var path = "";
				var name = "";
				// The export folder is read from the SysSetModel row with key "ExclePath". Without
				// that row nothing is exported.
				SysSetModel setModel = SqlHelper.Db.Queryable<SysSetModel>().Where(p => p.SetKey == "ExclePath").First();
				if (setModel == null)
				{
					TipWindow.Show("请先设置Excel导出路径");
					return;
				}
				else
				{
					path = setModel.SetVal;
					if (exportType == ExportType.NormalExcel || exportType == ExportType.INSTANTExcel || exportType == ExportType.TasklExcel)
					{
						// Normal, instant and timed exports share one file per day, named yyyyMMdd.xlsm.
						// Rows are appended to it on every run instead of replacing them.
						name = DateTime.Now.ToString("yyyyMMdd") + ".xlsm";
					}
					else if (exportType == ExportType.AllExcel)
					{
						// The all-records and date-range exports delete any existing file with the
						// same name, so they rebuild from the template each time instead of
						// appending.
						name = DateTime.Now.ToString("yyyyMMdd") + "all.xlsm";
						try
						{
							if (File.Exists(setModel.SetVal +"//"+ name))
							{
								File.Delete(setModel.SetVal +"//"+ name);
							}
						}
						catch (Exception ex)
						{
							// If the delete fails because the file is open, the user is told; the
							// export then continues, and the in-use check further down stops it.
							if (exportType != ExportType.TasklExcel)
							{
								if (ex.Message.Contains("正由另一进程使用"))
								{
									this.Dispatcher.Invoke(() =>
									{
										TipWindow.Show2Seconds("导出文件被占用，请关闭文件后重试");
									});
								}
							}
						}
					}
					else
					{
						// The range export needs both start and end. A missing value throws inside
						// the task and ends the export. The name has the form start_end.xlsm, with
						// each date as yyyyMMdd.
						name = start.Value.ToString("yyyyMMdd") + "_" + end.Value.ToString("yyyyMMdd") + ".xlsm";
						try
						{
							if (File.Exists(setModel.SetVal +"//"+ name))
							{
								File.Delete(setModel.SetVal +"//"+ name);
							}
						}
						catch (Exception ex)
						{
							if (exportType != ExportType.TasklExcel)
							{
								if (ex.Message.Contains("正由另一进程使用"))
								{
									this.Dispatcher.Invoke(() =>
									{
										TipWindow.Show2Seconds("导出文件被占用，请关闭文件后重试");
									});
								}
							}
						}
					}
				}

				bool canUpdate = false;
				if (setModel != null)
				{
					path = setModel.SetVal + "//" + name;
					canUpdate = true;
				}
				else
				{
					if (exportType != ExportType.TasklExcel)
					{
						TipWindow.Show("请先设置Excel导出路径");
						return;
					}
				}


				// A missing target file is created as a copy of the template, even when no rows
				// turn out to be exported.
				if (!File.Exists(path))
				{
					File.Copy(templatePath, path);
				}
				// A file held open by another program is left untouched, and timed exports fail
				// silently.
				if (IsFileInUse(path))
				{
					if (exportType != ExportType.TasklExcel)
					{
						this.Dispatcher.Invoke(() =>
						{
							TipWindow.Show2Seconds("导出文件被占用，请关闭文件后重试");
						});
					}
				}
				else
				{
					List<TbModel> updatelist = new List<TbModel>();
					FileInfo file = new FileInfo(templatePath);
					// The template's sheet 0 seeds the "全部" sheet, and its sheet 1 seeds each
					// category sheet.
					using (ExcelPackage templatePackage = new ExcelPackage(file))
					{
						FileInfo newFile = new FileInfo(path);
						using (ExcelPackage package = new ExcelPackage(newFile))
						{
							// A sheet named "temp", if present, is removed before rows are added.
							var temp = GetSheetByName(package, "temp");
							if (temp != null)
							{
								package.Workbook.Worksheets.Delete("temp");
							}
							var worksheet = GetSheetByName(package, "全部");
							if (worksheet == null)
							{
								// The 全部 sheet is created from template sheet 0 only when the
								// workbook lacks it.
								worksheet = package.Workbook.Worksheets.Add("全部", templatePackage.Workbook.Worksheets[0]);
							}
							try
							{
								//处理数据

								List<TbModel> list = new List<TbModel>();
								// Normal, timed and instant exports take only rows whose isExpred
								// is false or null. The all-records export takes every row, and
								// the range export filters by CreateTime.
								if (exportType == ExportType.NormalExcel || exportType == ExportType.TasklExcel || exportType == ExportType.INSTANTExcel)
								{
									list = SqlHelper.Db.Queryable<TbModel>().Where(p => p.isExpred == false || p.isExpred == null).ToList();
								}
								else if (exportType == ExportType.AllExcel)
								{
									list = SqlHelper.Db.Queryable<TbModel>().ToList();
								}
								else
								{
									// The upper bound is midnight after the end day, so for a
									// one-day range (start equal to end) a row created at 23:59 on
									// that day is included.
									list = SqlHelper.Db.Queryable<TbModel>().Where(p => p.CreateTime >= start && p.CreateTime < end.Value.AddDays(1)).ToList();
								}
								if (canUpdate)
								{
									// An empty selection returns before saving, so the file and
									// the flags stay as they were.
									if (list == null || list.Count <= 0)
									{
										return;
									}
								}
								int maxRow = 0;
								foreach (var item in list)
								{
									if (item != null)
									{
										string type = item.type;

										// Rows go to the sheet named after the record's type,
										// which is created from template sheet 1 on first use. A
										// record with no type, and no sheet by that name, is
										// skipped.
										var sheet = GetSheetByName(package, type);
										if (sheet == null && !string.IsNullOrEmpty(type))
										{
											sheet = package.Workbook.Worksheets.Add(type, templatePackage.Workbook.Worksheets[1]);
										}
										if (sheet != null)
										{
											// Each row is appended below the last used row. For
											// example, a sheet with 5 used rows gets the next
											// record in row 6.
											int row = sheet.Dimension.Rows + 1;
											sheet.Cells[row, 1].Value = item.PriId;
											sheet.Cells[row, 1].Style.Font.SetFromFont("", 11, false, false, false, false);
											sheet.Cells[row, 2].Value = item.info_title;
											sheet.Cells[row, 2].Style.Font.SetFromFont("", 11, false, false, false, false);
											// Only an absolute link becomes a hyperlink; a relative one stays plain text.
											if (Uri.TryCreate(item.info_url, UriKind.Absolute, out _))
											{
												sheet.Cells[row, 2].Hyperlink = new ExcelHyperLink(item.info_url, UriKind.Absolute);
												sheet.Cells[row, 2].Style.Font.Color.SetColor(1, 0, 0, 153);
											}
											sheet.Cells[row, 3].Value = item.info_time;
											sheet.Cells[row, 3].Style.Font.SetFromFont("", 11, false, false, false, false);
											sheet.Cells[row, 4].Value = item.remark;
											sheet.Cells[row, 4].Style.Font.SetFromFont("", 11, false, false, false, false);
											sheet.Cells[row, 5].Value = item.type;
											sheet.Cells[row, 6].Value = item.CreateTime.ToString();
											sheet.Cells[row, 7].Value = item.info_area;

											// Only timed and normal exports mark rows as exported.
											// Instant exports leave the flag unchanged, so the
											// same rows appear in later instant exports again.
											if (exportType == ExportType.TasklExcel || exportType == ExportType.NormalExcel)
											{
												item.isExpred = true;
											}
										}
									}
								}
								updatelist = list;

							}
							catch (Exception ex)
							{
								// 写入失败：不保存只写了一部分的文件，不改导出标记，并告知导出失败
								Logger.Error(ex);
								if (exportType != ExportType.TasklExcel)
								{
									this.Dispatcher.Invoke(() =>
									{
										TipWindow.Show2Seconds("导出失败：" + ex.Message);
									});
								}
								return;
							}

							try
							{
								package.SaveAs(new FileInfo(path));
							}
							catch (Exception ex)
							{
								if (exportType != ExportType.TasklExcel)
								{
									if (ex.Message.Contains("正由另一进程使用"))
									{
										this.Dispatcher.Invoke(() =>
										{
											TipWindow.Show2Seconds("导出文件被占用，请关闭文件后重试");
										});
									}
								}
								// 没有保存成功：不改导出标记，也不提示导出完成
								return;
							}


							// The isExpred flags are written back for every export; only exports
							// that are not timed show the completion tip.
							SqlHelper.Db.Fastest<TbModel>().BulkUpdate(updatelist);
							// The completion tip appears only after both the save and the flag
							// update have succeeded, and never for timed exports.
							if (exportType != ExportType.TasklExcel)
							{
								this.Dispatcher.Invoke(() =>
								{
									TipWindow.Show2Seconds("导出完成");
								});
							}

						}
					}
				}
			});


		}


		/// <summary>
		/// Looks the sheet up by name in the workbook; callers treat a null result as "sheet not
		/// present".
		/// </summary>
		private ExcelWorksheet GetSheetByName(ExcelPackage package, string name)
		{
			return package.Workbook.Worksheets[name];
		}

		/// <summary>
		/// 排程任务
		/// </summary>
		/// <param name="jobName"></param>
		/// <param name="time"></param>
		/// <param name="jobType"></param>
		/// <returns></returns>
		public IScheduler ScheduleJob(string jobName, string time, int jobType)
		{
			// The time must be "H:m:s" with three numeric parts. For example, "08:30:00" gives
			// hour 8, minute 30 and second 0. Any other shape throws, and the caller in Loaded
			// logs the error.
			int hour = int.Parse(time.Split(':')[0]);
			int min = int.Parse(time.Split(':')[1]);
			int sec = int.Parse(time.Split(':')[2]);
			ISchedulerFactory factory = new StdSchedulerFactory();
			IScheduler sched = factory.GetScheduler().Result;
			IJobDetail job = null;
			// jobType selects the job class: 0 gives CustomJob2, 1 gives CustomJob and any other
			// value gives CustomJob3.
			if (jobType == 0)
			{
				job = JobBuilder.Create<CustomJob2>()
				.WithIdentity(jobName, "group1")
				.Build();
			}
			else if (jobType == 1)
			{
				job = JobBuilder.Create<CustomJob>()
			.WithIdentity(jobName, "group1")
			.Build();
			}
			else
			{
				job = JobBuilder.Create<CustomJob3>()
			.WithIdentity(jobName, "group1")
			.Build();
			}
			// The job and its trigger both use jobName as their key in "group1".
			ITrigger trigger = TriggerBuilder.Create()
			 .WithIdentity(jobName, "group1")
			 .StartNow()
			 .WithDailyTimeIntervalSchedule(s =>
			 {
				 // The daily interval schedule starts at the given time and ends after one firing,
				 // so the job runs once a day at that time.
				 s.OnEveryDay().StartingDailyAt(TimeOfDay.HourMinuteAndSecondOfDay(hour, min, sec))
				 .WithIntervalInSeconds(1)
				 .EndingDailyAfterCount(1)
				 ;
			 }).Build();
			sched.ScheduleJob(job, trigger);
			sched.Start();
			// The scheduler is stored under jobName, which needs one entry per job name.
			GlobalData.schedulerDic.Add(jobName, sched);
			return sched;
		}


		/// <summary>
		/// The tray icon's double-click restores the window hidden by minimizing: back on the
		/// taskbar, maximized and focused.
		/// </summary>
		private void NotifyIcon_MouseDoubleClick(object sender, RoutedEventArgs e)
		{
			this.ShowInTaskbar = true;
			WindowState = WindowState.Maximized;
			Activate();
		}

		/// <summary>
		/// Exits the application from the menu without going through the window's Closed handler.
		/// </summary>
		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Application.Current.Shutdown();
		}

		private void MenuItem_Click_1(object sender, RoutedEventArgs e)
		{
			this.ShowInTaskbar = true;
			WindowState = WindowState.Maximized;
			Activate();
		}
	}

	/// <summary>
	/// The type-1 scheduled job. It runs the timed Excel export through the window registered in
	/// GlobalData.
	/// </summary>
	public class CustomJob : Quartz.IJob
	{
		Task IJob.Execute(IJobExecutionContext context)
		{
			try
			{
				// Timed exports suppress every tip. Because SaveExcel only queues its work, this
				// catch handles only errors raised before the task starts.
				GlobalData.mainWindow.SaveExcel(ExportType.TasklExcel, null, null);
			}
			catch (Exception e)
			{
			}

			return Task.CompletedTask;
		}
	}
}
