// Stand-in for part of Umbraco.Cms.Infrastructure 13 (the Sql<ISqlContext> extensions), which the
// registry does not serve: table and column names come from the model's NPoco attributes.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using NPoco;
using Umbraco.Cms.Infrastructure.Persistence;

namespace Umbraco.Extensions
{
    public static class SqlExtensions
    {
        public static Sql<ISqlContext> Select<T>(this Sql<ISqlContext> sql) =>
            sql.Select(string.Join(", ", typeof(T).GetProperties().Select(ColumnName).OfType<string>().Select(Quote)));

        public static Sql<ISqlContext> From<T>(this Sql<ISqlContext> sql) =>
            sql.From(Quote(typeof(T).GetCustomAttribute<TableNameAttribute>()!.Value));

        public static Sql<ISqlContext> Where<T>(this Sql<ISqlContext> sql, Expression<Func<T, bool>> predicate)
        {
            // Only an equality with a property on the left works here, and other predicates fail
            // these casts, unlike Umbraco, which translates general expressions.
            var equal = (BinaryExpression)predicate.Body;
            var column = ColumnName(((MemberExpression)equal.Left).Member);
            var value = Expression.Lambda(equal.Right).Compile().DynamicInvoke();
            return sql.Where(Quote(column!) + " = @0", value);
        }

        internal static string? ColumnName(MemberInfo member) => member.GetCustomAttribute<ColumnAttribute>()?.Name;

        internal static string Quote(string name) => "\"" + name + "\"";
    }
}
