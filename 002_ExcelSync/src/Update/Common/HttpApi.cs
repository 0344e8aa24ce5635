/*
 * Posts to the version endpoint and returns the reply parsed as an untyped JSON object.
 */
using System;

namespace Update.Common
{
    public class HttpApi
    {    //客户端版本升级

        public static object GetVersion()
        {
            return HttpHelper.Post<Object>("/service/client/getVersion");
        }

    }
}
