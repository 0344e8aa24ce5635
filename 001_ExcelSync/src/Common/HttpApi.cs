/*
 * Wraps each server endpoint used by the sync client, with its path and parameters. Login posts
 * the account and password as form fields and returns the parsed user. The later calls read the
 * session token from GlobalData.loginUser, so a logged-in user must be stored there before they
 * run. Most calls go through HttpHelper.Post with form fields, and SyncAction alone uses the JSON
 * path.
 */
using ExcelSync.Models;

using System.Collections.Generic;

namespace ExcelSync.Common
{
    public class HttpApi
    {
        public static UserInfo Login(string account, string password)
        {
            KeyValuePair<string, string>[] parms = new KeyValuePair<string, string>[]
            {
               new KeyValuePair<string, string>("account", account),
               new KeyValuePair<string, string>("password", password)
            };
            return HttpHelper.Post<UserInfo>("/service/client/login/clientlogin", parms);
        }
        public static ResData<object> SyncAction(List<SyncParm> list)
        {
            // The token goes both in the JSON body and, through PostAsync, in a Satoken header; a
            // failed request returns null instead of throwing.
            return HttpHelper.PostAsync<object>("/service/client/sync/action", new Dictionary<string, object>() { { "tags", list }, { "satoken",  GlobalData.loginUser.token } });
        }
        public static object GetVersion()
        {
            return HttpHelper.Post<object>("/service/client/getVersion");
        }
        public static object GetClientUserInfo()
        {
            KeyValuePair<string, string>[] parms = new KeyValuePair<string, string>[]
            {
               new KeyValuePair<string, string>("satoken", GlobalData.loginUser.token)
            };
            return HttpHelper.Post<object>("/service/client/getClientUserInfo", parms);
        }

        public static object FilterSet()
        {
            KeyValuePair<string, string>[] parms = new KeyValuePair<string, string>[]
            {
               new KeyValuePair<string, string>("satoken", GlobalData.loginUser.token)
            };
            return HttpHelper.Post<object>("/service/client/getfilterset", parms);
        }
    }
}
