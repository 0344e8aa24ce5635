using SqlSugar;

using System;

namespace ExcelSync.Common
{
    public class SqlHelper
    {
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
    }
}
