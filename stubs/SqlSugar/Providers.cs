// Stand-in for the SqlSugar package (not served by the registry here): the query, insert, update
// and delete builders that ExcelSync calls. Queries load the table and apply the compiled
// expressions in memory; a predicate that meets a null does not match, as in SQL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SqlSugar
{
    public class QueryableProvider<T> where T : class, new()
    {
        private readonly SqlSugarClient db;
        private readonly List<Func<T, bool>> wheres = new List<Func<T, bool>>();
        private readonly List<Func<T, object>> orders = new List<Func<T, object>>();

        internal QueryableProvider(SqlSugarClient db) { this.db = db; }

        public QueryableProvider<T> Where(Expression<Func<T, bool>> expression)
        {
            wheres.Add(expression.Compile());
            return this;
        }

        public QueryableProvider<T> WhereIF(bool isWhere, Expression<Func<T, bool>> expression)
        {
            return isWhere ? Where(expression) : this;
        }

        /// <summary>A later call orders within the earlier ones.</summary>
        public QueryableProvider<T> OrderByDescending(Expression<Func<T, object>> expression)
        {
            orders.Add(expression.Compile());
            return this;
        }

        public T First() => Rows().FirstOrDefault();

        public List<T> ToList() => Rows().ToList();

        public List<T> ToPageList(int pageIndex, int pageSize, ref int totalNumber)
        {
            var rows = ToList();
            totalNumber = rows.Count;
            return rows.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
        }

        private IEnumerable<T> Rows()
        {
            IEnumerable<T> rows = db.Read<T>().Where(row => wheres.All(w => Matches(w, row)));
            IOrderedEnumerable<T> ordered = null;
            foreach (var order in orders)
                ordered = ordered == null ? rows.OrderByDescending(order) : ordered.ThenByDescending(order);
            return ordered ?? rows;
        }

        private static bool Matches(Func<T, bool> where, T row)
        {
            try { return where(row); }
            catch (NullReferenceException) { return false; }
        }
    }

    public class InsertableProvider<T> where T : class, new()
    {
        private readonly SqlSugarClient db;
        private readonly T entity;

        internal InsertableProvider(SqlSugarClient db, T entity) { this.db = db; this.entity = entity; }

        public int ExecuteCommand() => (int)Insert(false);

        /// <summary>Inserts the row and gives the identity it got.</summary>
        public int ExecuteReturnIdentity() => (int)Insert(true);

        private long Insert(bool identity)
        {
            var columns = SqlSugarClient.Table<T>.Columns.Where(p => !SqlSugarClient.Table<T>.IsIdentity(p)).ToList();
            string sql = "INSERT INTO " + SqlSugarClient.Table<T>.Name + " (" + string.Join(", ", columns.Select(p => "\"" + p.Name + "\""))
                + ") VALUES (" + string.Join(", ", columns.Select((p, i) => "@p" + i)) + ")" + (identity ? "; SELECT last_insert_rowid()" : "");
            return db.Execute(sql, new[] { columns.Select(p => p.GetValue(entity)).ToArray() }, identity);
        }
    }

    public class UpdateableProvider<T> where T : class, new()
    {
        private readonly SqlSugarClient db;
        private readonly List<T> entities;

        internal UpdateableProvider(SqlSugarClient db, List<T> entities) { this.db = db; this.entities = entities; }

        /// <summary>Writes every column of each entity to the row with its primary key.</summary>
        public int ExecuteCommand()
        {
            if (entities.Count == 0)
                return 0;
            var key = SqlSugarClient.Table<T>.Key;
            var columns = SqlSugarClient.Table<T>.Columns.Where(p => p != key).ToList();
            string sql = "UPDATE " + SqlSugarClient.Table<T>.Name + " SET " + string.Join(", ", columns.Select((p, i) => "\"" + p.Name + "\" = @p" + i))
                + " WHERE \"" + key.Name + "\" = @p" + columns.Count;
            return (int)db.Execute(sql, entities.Select(e => columns.Select(p => p.GetValue(e)).Append(key.GetValue(e)).ToArray()).ToList());
        }
    }

    public class DeleteableProvider<T> where T : class, new()
    {
        private readonly SqlSugarClient db;
        private QueryableProvider<T> query;

        internal DeleteableProvider(SqlSugarClient db) { this.db = db; }

        public DeleteableProvider<T> Where(Expression<Func<T, bool>> expression)
        {
            query = (query ?? db.Queryable<T>()).Where(expression);
            return this;
        }

        /// <summary>Deletes the rows that match, or every row when no Where was given.</summary>
        public int ExecuteCommand()
        {
            if (query == null)
                return (int)db.Execute("DELETE FROM " + SqlSugarClient.Table<T>.Name, new[] { new object[0] });
            var key = SqlSugarClient.Table<T>.Key;
            var keys = query.ToList().Select(row => new[] { key.GetValue(row) }).ToList();
            return keys.Count == 0 ? 0 : (int)db.Execute("DELETE FROM " + SqlSugarClient.Table<T>.Name + " WHERE \"" + key.Name + "\" = @p0", keys);
        }
    }

    /// <summary>
    /// BulkUpdate here sends one UPDATE per entity through UpdateableProvider, whereas SqlSugar's
    /// Fastest stages the rows in a bulk-copied temporary table and updates from it.
    /// </summary>
    public class FastestProvider<T> where T : class, new()
    {
        private readonly SqlSugarClient db;

        internal FastestProvider(SqlSugarClient db) { this.db = db; }

        /// <summary>Updates all the entities by primary key in one transaction.</summary>
        public int BulkUpdate(List<T> datas) => new UpdateableProvider<T>(db, datas).ExecuteCommand();
    }
}
