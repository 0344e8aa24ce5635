// Stand-in for the SqlSugar package (not served by the registry here): only the members that
// ExcelSync calls, storing the entities in the SQLite file of the connection string through
// Microsoft.Data.Sqlite. One connection per call; values always go in as SQL parameters.
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace SqlSugar
{
    public enum DbType { Sqlite }

    public enum InitKeyType { Attribute }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        /// <summary>
        /// Only ConnectionString is read from this config; DbType, IsAutoCloseConnection and
        /// InitKeyType are ignored, and every client opens SQLite, whereas SqlSugar picks its
        /// database provider by DbType.
        /// </summary>
        public DbType DbType { get; set; }
        public bool IsAutoCloseConnection { get; set; }
        public InitKeyType InitKeyType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsNullable { get; set; }
        public bool IsIgnore { get; set; }
    }

    public class AopProvider
    {
        /// <summary>Called with each statement and its parameters before it runs.</summary>
        public Action<string, DbParameter[]> OnLogExecuting { get; set; }
    }

    public class SqlSugarClient
    {
        private readonly string connectionString;

        public AopProvider Aop { get; } = new AopProvider();
        public AdoProvider Ado { get; }
        public CodeFirstProvider CodeFirst { get; }
        public DbMaintenanceProvider DbMaintenance { get; }

        public SqlSugarClient(ConnectionConfig config)
        {
            // Microsoft.Data.Sqlite has no BusyTimeout keyword: its milliseconds become the
            // connection's default timeout (seconds), which also bounds waiting on a locked file.
            var parts = new DbConnectionStringBuilder { ConnectionString = config.ConnectionString };
            var builder = new SqliteConnectionStringBuilder();
            foreach (string key in parts.Keys)
            {
                if (key.Equals("BusyTimeout", StringComparison.OrdinalIgnoreCase))
                    builder.DefaultTimeout = (int)Math.Ceiling(Convert.ToDouble(parts[key], CultureInfo.InvariantCulture) / 1000);
                else
                    builder[key] = parts[key];
            }
            connectionString = builder.ToString();
            Ado = new AdoProvider(this);
            CodeFirst = new CodeFirstProvider(this);
            DbMaintenance = new DbMaintenanceProvider(this);
        }

        public QueryableProvider<T> Queryable<T>() where T : class, new() => new QueryableProvider<T>(this);

        public InsertableProvider<T> Insertable<T>(T entity) where T : class, new() => new InsertableProvider<T>(this, entity);

        public UpdateableProvider<T> Updateable<T>(T entity) where T : class, new() => new UpdateableProvider<T>(this, new List<T> { entity });

        public DeleteableProvider<T> Deleteable<T>() where T : class, new() => new DeleteableProvider<T>(this);

        public FastestProvider<T> Fastest<T>() where T : class, new() => new FastestProvider<T>(this);

        /// <summary>Runs sql once for each list of values (@p0, @p1 ...); several runs share one transaction.</summary>
        internal long Execute(string sql, IList<object[]> runs, bool scalar = false)
        {
            using (var conn = new SqliteConnection(connectionString))
            {
                conn.Open();
                var tran = runs.Count > 1 ? conn.BeginTransaction() : null;
                long result = 0;
                foreach (var values in runs)
                {
                    using (var cmd = Command(conn, sql, values))
                    {
                        cmd.Transaction = tran;
                        result += scalar ? Convert.ToInt64(cmd.ExecuteScalar()) : cmd.ExecuteNonQuery();
                    }
                }
                tran?.Commit();
                return result;
            }
        }

        internal List<T> Read<T>() where T : new()
        {
            var list = new List<T>();
            using (var conn = new SqliteConnection(connectionString))
            {
                conn.Open();
                using (var cmd = Command(conn, "SELECT * FROM " + Table<T>.Name, new object[0]))
                using (var reader = cmd.ExecuteReader())
                {
                    // The property of each column, looked up once for all rows.
                    var props = Enumerable.Range(0, reader.FieldCount).Select(i => typeof(T).GetProperty(reader.GetName(i))).ToArray();
                    while (reader.Read())
                    {
                        var entity = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            var prop = props[i];
                            if (prop == null || !prop.CanWrite || reader.IsDBNull(i))
                                continue;
                            var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                            prop.SetValue(entity, Convert.ChangeType(reader.GetValue(i), type, CultureInfo.InvariantCulture));
                        }
                        list.Add(entity);
                    }
                }
            }
            return list;
        }

        private SqliteCommand Command(SqliteConnection conn, string sql, object[] values)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            Aop.OnLogExecuting?.Invoke(sql, cmd.Parameters.Cast<DbParameter>().ToArray());
            return cmd;
        }

        /// <summary>The table of T: its name and the columns of the properties not marked IsIgnore.</summary>
        internal static class Table<T>
        {
            public static readonly string Name = "\"" + typeof(T).Name + "\"";
            public static readonly PropertyInfo[] Columns = typeof(T).GetProperties()
                .Where(p => Attr(p)?.IsIgnore != true).ToArray();
            public static readonly PropertyInfo Key = Columns.FirstOrDefault(p => Attr(p)?.IsPrimaryKey == true);

            public static SugarColumn Attr(PropertyInfo p) => p.GetCustomAttribute<SugarColumn>();

            public static bool IsIdentity(PropertyInfo p) => Attr(p)?.IsIdentity == true;
        }
    }

    public class SqlSugarScope : SqlSugarClient
    {
        public SqlSugarScope(ConnectionConfig config, Action<SqlSugarClient> configAction) : base(config)
        {
            configAction?.Invoke(this);
        }
    }

    public class AdoProvider
    {
        private readonly SqlSugarClient db;
        internal AdoProvider(SqlSugarClient db) { this.db = db; }

        public int ExecuteCommand(string sql) => (int)db.Execute(sql, new[] { new object[0] });
    }

    public class CodeFirstProvider
    {
        private readonly SqlSugarClient db;
        internal CodeFirstProvider(SqlSugarClient db) { this.db = db; }

        /// <summary>Creates the table of T when it does not exist yet.</summary>
        public void InitTables<T>()
        {
            // Unlike SqlSugar, whose InitTables also adds the columns that an existing table
            // lacks, this stub creates the table only when it is absent and leaves an existing
            // table's columns as they are.
            var columns = SqlSugarClient.Table<T>.Columns.Select(p =>
            {
                var attr = SqlSugarClient.Table<T>.Attr(p);
                var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                string sqlType = type == typeof(string) || type == typeof(DateTime) ? "TEXT"
                    : type == typeof(double) || type == typeof(float) || type == typeof(decimal) ? "REAL" : "INTEGER";
                if (attr?.IsPrimaryKey == true)
                    return "\"" + p.Name + "\" " + sqlType + " PRIMARY KEY" + (attr.IsIdentity ? " AUTOINCREMENT" : "");
                return "\"" + p.Name + "\" " + sqlType + (attr?.IsNullable == true ? " NULL" : " NOT NULL");
            });
            db.Execute("CREATE TABLE IF NOT EXISTS " + SqlSugarClient.Table<T>.Name + " (" + string.Join(", ", columns) + ")", new[] { new object[0] });
        }
    }

    public class DbMaintenanceProvider
    {
        private readonly SqlSugarClient db;
        internal DbMaintenanceProvider(SqlSugarClient db) { this.db = db; }

        public bool DropTable<T>()
        {
            db.Execute("DROP TABLE IF EXISTS " + SqlSugarClient.Table<T>.Name, new[] { new object[0] });
            return true;
        }
    }
}
