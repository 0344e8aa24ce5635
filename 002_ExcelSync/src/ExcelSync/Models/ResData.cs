/*
 * Generic reply envelope carrying a message, a time value, a payload of type T, a code, a mark and
 * a task id.
 */
using System;

namespace ExcelSync.Models
{
    public class ResData<T> 
    {
        public string msg { get; set; }

        public long  currentTime { get; set; }

        public T data { get; set; }
        /// <summary>
        /// 错误码
        /// </summary>
        public int code { get; set; }

        public int mark { get; set; }
        /// <summary>
        /// 执行ID
        /// </summary>
        public string taskId { get; set; }

        /// <summary>
        /// 成功标志
        /// </summary>
        public Boolean IsSuccess
        {
            // Only code decides success: 0 is success, and any other value, negatives included, is
            // failure.
            get { return code == 0; }
        }
    }
}
