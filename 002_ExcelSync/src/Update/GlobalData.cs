/*
 * Keeps process-wide updater state: the service base address, the logged-in user, the base
 * directory, the current settings and the tag list. SaveSeting writes the settings to Init.json in
 * the base directory and only then makes them the current InitModel.
 */
using ExcelSync.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Update
{
    public class GlobalData
    {
        public static string domainUrl = "https://www.update-service.example";
        public static UserInfo loginUser = null;
        public static string ExecutionDirectory = AppDomain.CurrentDomain.BaseDirectory;

        // 静态字段初始化为空对象以确保非空
        public static InitModel InitModel = new InitModel();
        public static List<TagsInfo> tagsInfo = new List<TagsInfo>();

        public static void SaveSeting(InitModel init)
        {
            string path = ExecutionDirectory + "/Init.json";
            File.WriteAllText(path, JsonConvert.SerializeObject(init));
            InitModel = init;
        }
    }
}
