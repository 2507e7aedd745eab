// SqlSugar ORM 的替身（stand-in）：真正的 SqlSugar 不在包源中。这里只有本项目调用到的成员：
// 按实体类名读取 SQLite 的同名表（Microsoft.Data.Sqlite），按列名映射属性，
// 条件、连接、投影都在内存中对表达式求值。遇到 null 的条件与 SQL 一样不匹配该行。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SqlSugar
{
    public enum DbType
    {
        Sqlite
    }

    public enum JoinType
    {
        Inner,
        Left
    }

    /// <summary>
    /// 替身只支持 In：字段值在 FieldValue 的逗号分隔列表中
    /// </summary>
    public enum ConditionalType
    {
        In
    }

    public interface IConditionalModel
    {
    }

    public class ConditionalModel : IConditionalModel
    {
        public string FieldName { get; set; }
        public ConditionalType ConditionalType { get; set; }
        public string FieldValue { get; set; }
    }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        public DbType DbType { get; set; }
        public bool IsAutoCloseConnection { get; set; }
    }

    /// <summary>
    /// 只在连接表达式中使用，替身从表达式树中读出连接类型和连接条件
    /// </summary>
    public class JoinQueryInfos
    {
        public JoinQueryInfos(JoinType joinType, bool joinWhere)
        {
        }
    }

    public static class SqlFunc
    {
        public static DateTime ToDate(object value)
        {
            return Convert.ToDateTime(value.ToString(), CultureInfo.InvariantCulture);
        }

        public static string MergeString(string value1, string value2)
        {
            return value1 + value2;
        }
    }

    public class SqlSugarClient
    {
        /// <summary>
        /// The config's DbType and IsAutoCloseConnection are not read. This client always uses
        /// SQLite and opens and closes a connection for each read, whereas SqlSugar picks its
        /// database provider from DbType.
        /// </summary>
        public SqlSugarClient(ConnectionConfig config)
        {
            Ado = new AdoProvider(config.ConnectionString);
        }

        public AdoProvider Ado { get; }

        /// <summary>
        /// Unlike SqlSugar, which turns Where and Select into SQL for the database, this query
        /// reads the whole table with SELECT * on every ToList, Count or First, then filters and
        /// projects in memory.
        /// </summary>
        public SugarQueryable<T> Queryable<T>() where T : new()
        {
            return new SugarQueryable<T>(() => Ado.ReadTable<T>());
        }

        public SugarQueryable<T1, T2> Queryable<T1, T2>(Expression<Func<T1, T2, bool>> joinExpression) where T1 : new() where T2 : new()
        {
            return Join<T1, T2>(joinExpression.Parameters, JoinType.Inner, joinExpression.Body);
        }

        public SugarQueryable<T1, T2> Queryable<T1, T2>(Expression<Func<T1, T2, JoinQueryInfos>> joinExpression) where T1 : new() where T2 : new()
        {
            var arguments = ((NewExpression)joinExpression.Body).Arguments;
            return Join<T1, T2>(joinExpression.Parameters, (JoinType)Evaluate(arguments[0]), arguments[1]);
        }

        public SugarQueryable<T1, T2> Queryable<T1, T2>(Expression<Func<T1, T2, object[]>> joinExpression) where T1 : new() where T2 : new()
        {
            var items = ((NewArrayExpression)joinExpression.Body).Expressions;
            return Join<T1, T2>(joinExpression.Parameters, (JoinType)Evaluate(items[0]), items[1]);
        }

        public SugarQueryable<T1, T2, T3> Queryable<T1, T2, T3>(Expression<Func<T1, T2, T3, bool>> joinExpression) where T1 : new() where T2 : new() where T3 : new()
        {
            var on = joinExpression.Compile();
            return new SugarQueryable<T1, T2, T3>(new SugarQueryable<Tuple<T1, T2, T3>>(() =>
            {
                var second = Ado.ReadTable<T2>();
                var third = Ado.ReadTable<T3>();
                return Ado.ReadTable<T1>().SelectMany(a => second.SelectMany(b => third
                    .Where(c => Condition.Test(() => on(a, b, c)))
                    .Select(c => Tuple.Create(a, b, c))));
            }));
        }

        private SugarQueryable<T1, T2> Join<T1, T2>(IEnumerable<ParameterExpression> parameters, JoinType joinType, Expression joinWhere) where T1 : new() where T2 : new()
        {
            if (joinWhere.NodeType == ExpressionType.Convert)
            {
                joinWhere = ((UnaryExpression)joinWhere).Operand;
            }
            var on = Expression.Lambda<Func<T1, T2, bool>>(joinWhere, parameters).Compile();
            return new SugarQueryable<T1, T2>(new SugarQueryable<Tuple<T1, T2>>(() =>
            {
                var second = Ado.ReadTable<T2>();
                return Ado.ReadTable<T1>().SelectMany(a =>
                {
                    var matches = second.Where(b => Condition.Test(() => on(a, b))).ToList();
                    if (matches.Count == 0 && joinType == JoinType.Left)
                    {
                        matches.Add(new T2());
                    }
                    return matches.Select(b => Tuple.Create(a, b));
                });
            }));
        }

        private static object Evaluate(Expression expression)
        {
            return Expression.Lambda(expression).Compile().DynamicInvoke();
        }
    }

    public class AdoProvider
    {
        private readonly string _connectionString;

        internal AdoProvider(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// 原样执行 SQL，参数对象的属性作为 @参数，返回每行第一列
        /// </summary>
        public List<T> SqlQuery<T>(string sql, object parameters)
        {
            return Read(sql, parameters, reader => (T)ToType(reader.GetValue(0), typeof(T)));
        }

        internal List<T> ReadTable<T>() where T : new()
        {
            var properties = typeof(T).GetProperties();
            return Read("SELECT * FROM " + typeof(T).Name, null, reader =>
            {
                var entity = new T();
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    var property = properties.FirstOrDefault(p => string.Equals(p.Name, reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                    property?.SetValue(entity, ToType(reader.GetValue(i), property.PropertyType));
                }
                return entity;
            });
        }

        private List<T> Read<T>(string sql, object parameters, Func<SqliteDataReader, T> map)
        {
            using (var connection = new SqliteConnection(_connectionString))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                foreach (var property in parameters?.GetType().GetProperties() ?? new PropertyInfo[0])
                {
                    command.Parameters.AddWithValue("@" + property.Name, property.GetValue(parameters) ?? DBNull.Value);
                }
                var list = new List<T>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(map(reader));
                    }
                }
                return list;
            }
        }

        private static object ToType(object value, Type type)
        {
            if (value == DBNull.Value)
            {
                return null;
            }
            return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }
    }

    internal static class Condition
    {
        /// <summary>
        /// 条件遇到 null（空列表、缺失行的成员）时与 SQL 一样视为不匹配
        /// </summary>
        public static bool Test(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (NullReferenceException)
            {
                return false;
            }
            catch (ArgumentNullException)
            {
                return false;
            }
        }
    }

    public class SugarQueryable<T>
    {
        private readonly Func<IEnumerable<T>> _source;
        private readonly List<Func<T, bool>> _conditions = new List<Func<T, bool>>();
        private bool _distinct;

        internal SugarQueryable(Func<IEnumerable<T>> source)
        {
            _source = source;
        }

        public SugarQueryable<T> Where(Expression<Func<T, bool>> expression)
        {
            return Filter(expression.Compile());
        }

        public SugarQueryable<T> WhereIF(bool isWhere, Expression<Func<T, bool>> expression)
        {
            return isWhere ? Where(expression) : this;
        }

        /// <summary>
        /// ConditionalType is not read, so every model acts as In: the property's invariant-culture
        /// text must equal one of the comma-separated FieldValue items. SqlSugar also honours other
        /// types such as Equal and Like.
        /// </summary>
        public SugarQueryable<T> Where(List<IConditionalModel> conditionalModels)
        {
            foreach (ConditionalModel model in conditionalModels)
            {
                var property = typeof(T).GetProperty(model.FieldName);
                var values = model.FieldValue.Split(',');
                Filter(row => values.Contains(Convert.ToString(property.GetValue(row), CultureInfo.InvariantCulture)));
            }
            return this;
        }

        public SugarQueryable<T> Distinct()
        {
            _distinct = true;
            return this;
        }

        public SugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression)
        {
            return Project(expression.Compile());
        }

        public List<T> ToList()
        {
            return (_distinct ? Rows().Distinct() : Rows()).ToList();
        }

        /// <summary>
        /// Counts by loading every matching row, where SqlSugar sends a COUNT query to the
        /// database.
        /// </summary>
        public int Count()
        {
            return ToList().Count;
        }

        public T First()
        {
            return ToList().FirstOrDefault();
        }

        public T First(Expression<Func<T, bool>> expression)
        {
            var condition = expression.Compile();
            return ToList().FirstOrDefault(row => Condition.Test(() => condition(row)));
        }

        internal SugarQueryable<T> Filter(Func<T, bool> condition)
        {
            _conditions.Add(condition);
            return this;
        }

        /// <summary>
        /// Distinct() 作用于投影后的值
        /// </summary>
        internal SugarQueryable<TResult> Project<TResult>(Func<T, TResult> selector)
        {
            return new SugarQueryable<TResult>(() => Rows().Select(selector)) { _distinct = _distinct };
        }

        private IEnumerable<T> Rows()
        {
            return _source().Where(row => _conditions.All(condition => Condition.Test(() => condition(row))));
        }
    }

    public class SugarQueryable<T1, T2>
    {
        private readonly SugarQueryable<Tuple<T1, T2>> _rows;

        internal SugarQueryable(SugarQueryable<Tuple<T1, T2>> rows)
        {
            _rows = rows;
        }

        public SugarQueryable<T1, T2> Where(Expression<Func<T1, T2, bool>> expression)
        {
            var condition = expression.Compile();
            _rows.Filter(row => condition(row.Item1, row.Item2));
            return this;
        }

        public SugarQueryable<T1, T2> Where(Expression<Func<T1, bool>> expression)
        {
            var condition = expression.Compile();
            _rows.Filter(row => condition(row.Item1));
            return this;
        }

        public SugarQueryable<TResult> Select<TResult>(Expression<Func<T1, T2, TResult>> expression)
        {
            var selector = expression.Compile();
            return _rows.Project(row => selector(row.Item1, row.Item2));
        }
    }

    public class SugarQueryable<T1, T2, T3>
    {
        private readonly SugarQueryable<Tuple<T1, T2, T3>> _rows;

        internal SugarQueryable(SugarQueryable<Tuple<T1, T2, T3>> rows)
        {
            _rows = rows;
        }

        public SugarQueryable<T1, T2, T3> Where(Expression<Func<T1, T2, T3, bool>> expression)
        {
            var condition = expression.Compile();
            _rows.Filter(row => condition(row.Item1, row.Item2, row.Item3));
            return this;
        }

        public SugarQueryable<TResult> Select<TResult>(Expression<Func<T1, T2, T3, TResult>> expression)
        {
            var selector = expression.Compile();
            return _rows.Project(row => selector(row.Item1, row.Item2, row.Item3));
        }
    }
}
