using ExcelSync.Common;
using ExcelSync.Control;
using ExcelSync.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Xunit;

namespace ExcelSync.Tests
{
    public class JobTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with empty tables and
        /// the token tk-1.
        /// </summary>
        public JobTests()
        {
            // The tables that App creates at start, emptied for each test.
            SqlHelper.InitTables();
            SqlHelper.Db.Deleteable<TbModel>().ExecuteCommand();
            SqlHelper.Db.Deleteable<SyncModel>().ExecuteCommand();
            SqlHelper.Db.Deleteable<SysSetModel>().ExecuteCommand();
            GlobalData.loginUser = new UserInfo { token = "tk-1" };
        }

        /// <summary>
        /// This fails unless exactly one request hit the path, so it also catches a request that
        /// was sent twice.
        /// </summary>
        private static FakeService.Request Only(string path) =>
            Assert.Single(FakeService.Requests.Where(r => r.Path == path));

        [Fact]
        public void Login_SendsTheAccountAsFormFields_AndFilterSetGivesTheTags()
        {
            // The login path gets the user answer; every other path gets the filter set.
            FakeService.Reset(r => r.Path.EndsWith("clientlogin")
                ? (200, "{\"code\":0,\"queuename\":\"q-7\",\"token\":\"tk-9\",\"tags\":\"\"}")
                : (200, "{\"code\":0,\"data\":[{\"tagname\":\"招标\",\"ispush\":true,\"endtime\":\"\"},{\"tagname\":\"公告\",\"ispush\":false}]}"));

            UserInfo user = HttpApi.Login("张三", "密码123");
            GlobalData.loginUser = user;
            dynamic filter = HttpApi.FilterSet();
            List<TagsInfo> tags = JsonConvert.DeserializeObject<List<TagsInfo>>(JsonConvert.SerializeObject(filter.data));

            // Login posts form fields, not JSON, so its body is parsed as a query string.
            var login = HttpUtility.ParseQueryString(Only("/service/client/login/clientlogin").Body);
            Assert.Equal("张三", login["account"]);
            Assert.Equal("密码123", login["password"]);
            Assert.Equal(0, user.code);
            Assert.Equal("tk-9", user.token);
            Assert.Equal("q-7", user.queuename);
            // FilterSet sends the token from the login answer, tk-9, not the tk-1 set in the
            // constructor.
            Assert.Equal("tk-9", HttpUtility.ParseQueryString(Only("/service/client/getfilterset").Body)["satoken"]);
            Assert.Equal(new[] { "招标", "公告" }, tags.Select(t => t.tagname));
            Assert.Equal(new[] { true, false }, tags.Select(t => t.ispush));
        }

        [Fact]
        public void RememberPassword_EncryptsTheAccount_AndInitJsonReadsBack()
        {
            // The file is deleted first so that the text read back is the one this test wrote.
            File.Delete(GlobalData.ExecutionDirectory + "/Init.json");
            string utfd = EncryptionDecryption.EncryptString(JsonConvert.SerializeObject(new[] { "张三", "密码123" }));
            GlobalData.SaveSeting(new InitModel { utfd = utfd, isRemberMe = true });

            var read = JsonConvert.DeserializeObject<InitModel>(File.ReadAllText(GlobalData.ExecutionDirectory + "/Init.json"));
            // The saved text must not contain the account or the password in plain form.
            Assert.DoesNotContain("张三", utfd);
            Assert.DoesNotContain("密码", utfd);
            Assert.True(read.isRemberMe);
            Assert.Equal(utfd, read.utfd);
            Assert.Equal(new[] { "张三", "密码123" }, JsonConvert.DeserializeObject<string[]>(EncryptionDecryption.DecryptString(read.utfd)));
        }

        [Fact]
        public void SyncAction_SendsTheTagsAsJsonWithTheToken_AndGivesMarkAndTaskId()
        {
            FakeService.Reset(r => (200, "{\"code\":0,\"mark\":0,\"taskId\":\"task-1\"}"));

            var res = HttpApi.SyncAction(new List<SyncParm> { new SyncParm { tagName = "招标", pushEndTime = 1700000000000 } });

            var request = Only("/service/client/sync/action");
            var body = JObject.Parse(request.Body);
            Assert.Equal("POST", request.Method);
            // The token travels twice: as the Satoken header and as satoken in the JSON body.
            Assert.Equal("tk-1", request.Headers["Satoken"]);
            Assert.Equal("tk-1", (string)body["satoken"]);
            Assert.Equal("招标", (string)body["tags"][0]["tagName"]);
            // The value reaches the body unchanged, as a long.
            Assert.Equal(1700000000000, (long)body["tags"][0]["pushEndTime"]);
            Assert.Equal(0, res.mark);
            Assert.Equal("task-1", res.taskId);
        }

        [Fact]
        public void SyncAction_GivesNull_OnAServerError()
        {
            // A 500 answer makes SyncAction return null instead of throwing.
            FakeService.Reset(r => (500, "{\"msg\":\"error\"}"));

            Assert.Null(HttpApi.SyncAction(new List<SyncParm>()));
        }

        /// <summary>
        /// The job runs with a null context, so CustomJob2 must not read that context.
        /// </summary>
        private static void RunTimedSync() => ((IJob)new CustomJob2()).Execute(null).Wait();

        private static void AddRecord(string type, long infoCreateTime) =>
            SqlHelper.Db.Insertable(new TbModel { id = Guid.NewGuid().ToString(), type = type, info_create_time = infoCreateTime, CreateTime = DateTime.Now }).ExecuteCommand();

        [Fact]
        public void TimedSync_SendsPushTagsFromTheirNewestRecord_AndLogsTheTaskOnMarkZero()
        {
            GlobalData.tagsInfo = new List<TagsInfo>
            {
                new TagsInfo { tagname = "招标", ispush = true },
                new TagsInfo { tagname = "中标", ispush = true },
                new TagsInfo { tagname = "公告", ispush = false },
            };
            // Worked example: 招标 has records at 100 and 300, so 300, its newest, is sent. 中标 has
            // no records and gets the value asserted below. The record with a null type (900) and
            // 公告 (500, not a push tag) are ignored.
            AddRecord("招标", 100);
            AddRecord("招标", 300);
            AddRecord(null, 900);
            AddRecord("公告", 500);
            // An answer with mark 0 is what makes the run get logged.
            FakeService.Reset(r => (200, "{\"code\":0,\"mark\":0,\"taskId\":\"task-2\"}"));

            RunTimedSync();

            var tags = (JArray)JObject.Parse(Only("/service/client/sync/action").Body)["tags"];
            Assert.Equal(new[] { "招标", "中标" }, tags.Select(t => (string)t["tagName"]));
            Assert.Equal(new[] { 300L, 31507200000L }, tags.Select(t => (long)t["pushEndTime"]));
            // A single log row is written, with the task id from the answer and nums 0.
            var log = Assert.Single(SqlHelper.Db.Queryable<SyncModel>().ToList());
            Assert.Equal("task-2", log.taskId);
            Assert.Equal(0, log.nums);
        }

        [Fact]
        public void TimedSync_LogsNothing_WhenTheServerAnswersAnotherMark()
        {
            GlobalData.tagsInfo = new List<TagsInfo> { new TagsInfo { tagname = "招标", ispush = true } };
            // With mark 1 the request is still sent, but no run is logged.
            FakeService.Reset(r => (200, "{\"code\":0,\"mark\":1,\"taskId\":\"task-3\"}"));

            RunTimedSync();

            Only("/service/client/sync/action");
            Assert.Empty(SqlHelper.Db.Queryable<SyncModel>().ToList());
        }

        [Fact]
        public void TimedSync_WithoutPushTags_LogsAnEmptyRunAndSendsNothing()
        {
            // With no push tag, no request is sent, yet a run is still logged with an empty taskId
            // and nums 0.
            GlobalData.tagsInfo = new List<TagsInfo> { new TagsInfo { tagname = "公告", ispush = false } };
            FakeService.Reset(r => (200, "{\"code\":0,\"mark\":0,\"taskId\":\"task-4\"}"));

            RunTimedSync();

            Assert.Empty(FakeService.Requests);
            var log = Assert.Single(SqlHelper.Db.Queryable<SyncModel>().ToList());
            Assert.Equal(0, log.nums);
            Assert.Equal("", log.taskId);
        }

        [Fact]
        public void SyncInfo_SendsTheToken_AndItsDataReadsIntoSyInfoModel()
        {
            FakeService.Reset(r => (200, "{\"code\":0,\"data\":{\"leftProjectCount\":\"12\",\"leftArticleCount\":\"34\",\"leftListCount\":\"56\",\"leftSyncCount\":\"78\"}}"));

            dynamic data = HttpApi.GetClientUserInfo();
            // The data is round-tripped through JSON; the counts arrive as strings and stay
            // strings.
            SyInfoModel m = JsonConvert.DeserializeObject<SyInfoModel>(JsonConvert.SerializeObject(data.data));

            Assert.Equal("tk-1", HttpUtility.ParseQueryString(Only("/service/client/getClientUserInfo").Body)["satoken"]);
            Assert.Equal("12", m.leftProjectCount);
            Assert.Equal("34", m.leftArticleCount);
            Assert.Equal("56", m.leftListCount);
            Assert.Equal("78", m.leftSyncCount);
        }

        [Fact]
        public void TimedSend_HandsOnlyTodaysWorkbookInTheExportFolderToWeChat()
        {
            // A fresh folder keeps leftover files from other runs from matching.
            string folder = Path.Combine(Path.GetTempPath(), "excelsync-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The workbook is named by today's date, yyyyMMdd.xlsm. The log is searched for this
            // exact text, so the separator in the path matters.
            string workbook = folder + "//" + DateTime.Now.ToString("yyyyMMdd") + ".xlsm";
            // The log is never cleared, but the unique folder in the path keeps lines from earlier
            // runs from matching.
            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "application.log");
            Func<bool> sendTried = () => File.Exists(logFile) && File.ReadAllText(logFile).Contains(workbook);
            IJob job = new CustomJob3();
            // WxName is set before any step, so only the folder setting and the file change from
            // step to step.
            SqlHelper.Db.Insertable(new SysSetModel { SetKey = "WxName", SetVal = "文件传输助手", CreateTime = DateTime.Now }).ExecuteCommand();

            // No export folder set: nothing is sent.
            File.WriteAllText(workbook, "");
            job.Execute(null).Wait();
            Assert.False(sendTried());

            // The folder is set but holds no workbook for today: nothing is sent.
            SqlHelper.Db.Insertable(new SysSetModel { SetKey = "ExclePath", SetVal = folder, CreateTime = DateTime.Now }).ExecuteCommand();
            // The file is removed only after the folder is set, so this step tests a missing
            // workbook on its own.
            File.Delete(workbook);
            job.Execute(null).Wait();
            Assert.False(sendTried());

            // Today's workbook is there: it goes to WeChat (no WeChat window here, which is logged).
            File.WriteAllText(workbook, "");
            job.Execute(null).Wait();
            // The test machine has no WeChat window, so SendWxWin logs the path and returns.
            Assert.True(sendTried());
        }
    }
}
