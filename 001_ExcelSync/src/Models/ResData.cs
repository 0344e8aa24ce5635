/*
 * Generic server reply holding a message, the server time, a payload and a status code, plus the
 * mark and taskId that CustomJob2 reads.
 */
using Newtonsoft.Json;

namespace ExcelSync.Models
{
    public class ResData<T>
    {
        /// <summary>
        /// 错误提示
        /// </summary>
        public string msg { get; set; }
        public long currentTime { get; set; }
        /// <summary>
        /// 返回数据
        /// </summary>
        public T data { get; set; }
        /// <summary>
        /// 有请求结果为200就可以，服务器内部处理成功返回为0，Sign签名验证不通过为-1
        /// </summary>
        public int code { get; set; }
        public int mark { get; set; }
        public string taskId { get; set; }
        /// <summary>
        /// 是否请求成功
        /// </summary>
        public bool IsSuccess
        {
            // Only code 0 counts as success, so the signature error and every other value are
            // failures.
            get { return code == 0; }
        }
    }
}
