/*
 * Shared connection string naming database file da.db with a 5000 ms busy timeout.
 */
namespace ExcelSync.Common
{
    public class SqlHelper
    {
        public static  string ConnectionString = "DataSource=da.db;BusyTimeout=5000";

    }
}
