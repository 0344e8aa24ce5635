/*
 * Two scheduled jobs. CustomJob2 asks the server to sync each tag marked for push, sending the
 * newest stored record time of that tag, and logs a SyncModel row when nothing is pushed or the
 * server answers with mark 0. CustomJob3 sends today's exported workbook to each stored contact.
 * Both do all their work synchronously and return an already finished task. Both read settings and
 * records through the shared SqlHelper.Db.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Documents;
using ExcelSync.Models;
using Newtonsoft.Json;
using ExcelSync.Common;
using SqlSugar;
using System.IO;

namespace ExcelSync
{
    /// <summary>
    /// 推送同步接口
    /// </summary>
    public class CustomJob2 : IJob
    {
        Task IJob.Execute(IJobExecutionContext context)
        {

            try
            {
                // Tag names flagged ispush are joined here and split on commas below. An empty
                // join means there is nothing to push.
                string tags = string.Join(",", GlobalData.tagsInfo.Where(p => p.ispush).Select(p => p.tagname).ToArray());
                if (string.IsNullOrEmpty(tags))
                {
                    // A run with nothing to push still leaves a row, with nums 0 and an empty
                    // taskId.
                    SyncModel noSyncModel = new SyncModel();
                    noSyncModel.nums = 0; noSyncModel.SyncTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    noSyncModel.taskId = "";
                    SqlHelper.Db.Insertable<SyncModel>(noSyncModel).ExecuteCommand();
                    return Task.CompletedTask;
                }
                List<SyncParm > syncParms = new List<SyncParm>();
                string[] tagSz = tags.Split(',');
                for (int i = 0; i < tagSz.Length; i++)
                {
                    string tag = tagSz[i];
                    // This takes the newest record of the tag by info_create_time. When none is
                    // stored, a fixed fallback value is sent instead, so the server gets one entry
                    // per tag.
                    var tbData = SqlHelper.Db.Queryable<TbModel>().Where(p=>p.type.Equals(tag)).OrderByDescending(p => p.info_create_time).First();
                    long pushEndTime;
                    if (tbData == null)
                    {
                        pushEndTime = 31507200000;
                    }
                    else {
                        pushEndTime = tbData.info_create_time;
                    }
                    syncParms.Add(new SyncParm { tagName = tag, pushEndTime = pushEndTime });

                }
                var data = HttpApi.SyncAction(syncParms);

                // Only mark 0 records a row with the server's taskId; any other mark leaves no
                // row.
                if (data.mark == 0)
                {
                    SyncModel syncModel = new SyncModel();
                    syncModel.nums = 0; syncModel.SyncTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    syncModel.taskId = data.taskId;
                    SqlHelper.Db.Insertable<SyncModel>(syncModel).ExecuteCommand();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }


            return Task.CompletedTask;
        }
    }
    public class CustomJob3 : IJob
    {
        Task IJob.Execute(IJobExecutionContext context)
        {


            try
            {
               var result = SqlHelper.Db.Queryable<SysSetModel>().Where(p =>p.SetKey == "WxName").ToList();
                foreach (var item in result)
                {
                    // The path setting is read inside the loop. If it is missing, the whole job
                    // ends, even for contacts not yet handled.
                    var pathModel = SqlHelper.Db.Queryable<SysSetModel>().Where(p => p.SetKey == "ExclePath").First();
                    if (pathModel ==null)
                    {
                        return Task.CompletedTask;
                    }
                    // Today's file is the path value, then "//", the date as yyyyMMdd and ".xlsm".
                    // A contact is skipped without a message when that file does not exist.
                    string pathStr = pathModel.SetVal+"//"+DateTime.Now.ToString("yyyyMMdd")+".xlsm";
                    if (File.Exists(pathStr))
                    {
                        // 发给一个联系人失败时记下错误，其余联系人照常发送
                        try
                        {
                            WXHelper.SendWxWin(item.SetVal, pathStr);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }
                }

               
            }
            catch (Exception ex)
            {

            }


            return Task.CompletedTask;
        }
    }
}
