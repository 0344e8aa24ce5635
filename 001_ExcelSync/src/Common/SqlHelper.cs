/*
 * Holds the single SqlSugar database scope over the SQLite file da.db, which is found relative to
 * the working directory, and creates its tables. InitTables must run before any query on these
 * models, and every executed SQL statement is printed to the console.
 */
using ExcelSync.Models;
using SqlSugar;

using System;

namespace ExcelSync.Common
{
    public class SqlHelper
    {
        /// <summary>
        /// BusyTimeout makes SQLite wait up to 5000 ms for a lock held by another connection before
        /// it fails.
        /// </summary>
        public static string ConnectionString = "DataSource=da.db;BusyTimeout=5000";
        public static SqlSugarScope Db = new SqlSugarScope(new ConnectionConfig()
        {
            ConnectionString = ConnectionString,
            DbType = DbType.Sqlite,
            IsAutoCloseConnection = true,
            InitKeyType = InitKeyType.Attribute
        }, db =>
        {
            //通过AOP处理
            db.Aop.OnLogExecuting = (sql, pars) =>//SQL执行中事件
            {
                Console.WriteLine(sql);
            };
        });

        /// <summary>
        /// 创建本地数据表（启动时调用）
        /// </summary>
        public static void InitTables()
        {
            Db.CodeFirst.InitTables<TbModel>();
            Db.CodeFirst.InitTables<SyncModel>();
            Db.CodeFirst.InitTables<SysSetModel>();
            Db.CodeFirst.InitTables<TimeValModel>();
            Db.CodeFirst.InitTables<TimeVal2Model>();
            Db.CodeFirst.InitTables<TimeVal3Model>();
        }
    }
}
