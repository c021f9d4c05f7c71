// Stand-in for Z.EntityFramework.Plus.EFCore (not served by any registry): the three members the offline store calls,
// IncludeFilter, batch Update(Expression<Func<T,T>>) and batch Delete(), done on EF Core 3.1.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;

namespace Z.EntityFramework.Plus
{
    public class BatchDelete
    {
        public int BatchSize { get; set; }
    }

    public static class QueryableExtensions
    {
        /// <summary>Includes the navigation; a plain include, since the callers pass no filter inside the path.</summary>
        public static IQueryable<T> IncludeFilter<T, TProperty>(this IQueryable<T> query, Expression<Func<T, TProperty>> path) where T : class
        {
            return query.Include(path);
        }

        /// <summary>
        /// Sets the members of the member-init expression on every row the query selects, straight in the database
        /// (key columns too), and returns the number of rows written. Tracked entities are not refreshed.
        /// </summary>
        public static int Update<T>(this IQueryable<T> query, Expression<Func<T, T>> updateFactory) where T : class
        {
            var assignments = ((MemberInitExpression)updateFactory.Body).Bindings.Cast<MemberAssignment>()
                .Select(b => (b.Member.Name, Value: Expression.Lambda<Func<T, object>>(Expression.Convert(b.Expression, typeof(object)), updateFactory.Parameters).Compile()))
                .ToList();
            return ForEachRow(query, 1, (entityType, rows, cmd) =>
            {
                var row = rows[0];
                var set = assignments.Select(a => (entityType.FindProperty(a.Name), a.Value(row)));
                return "UPDATE " + Table(entityType) + " SET " + string.Join(", ", set.Select(s => Column(s.Item1) + " = " + Parameter(cmd, s.Item1, s.Item2)))
                       + " WHERE " + KeyCondition(entityType, row, cmd);
            });
        }

        public static int Delete<T>(this IQueryable<T> query) where T : class
        {
            return Delete(query, null);
        }

        /// <summary>Deletes every row the query selects, BatchSize rows per statement (default 100).</summary>
        public static int Delete<T>(this IQueryable<T> query, Action<BatchDelete> batchDeleteBuilder) where T : class
        {
            var options = new BatchDelete { BatchSize = 100 };
            batchDeleteBuilder?.Invoke(options);
            return ForEachRow(query, Math.Max(1, options.BatchSize), (entityType, rows, cmd) =>
                "DELETE FROM " + Table(entityType) + " WHERE " + string.Join(" OR ", rows.Select(r => "(" + KeyCondition(entityType, r, cmd) + ")")));
        }

        private static int ForEachRow<T>(IQueryable<T> query, int batchSize, Func<IEntityType, List<T>, DbCommand, string> buildSql) where T : class
        {
            var context = GetContext(query);
            var entityType = context.Model.FindEntityType(typeof(T));
            var rows = query.AsNoTracking().ToList();
            var connection = context.Database.GetDbConnection();
            var openedHere = connection.State != System.Data.ConnectionState.Open;
            if (openedHere) connection.Open();
            try
            {
                var count = 0;
                for (var i = 0; i < rows.Count; i += batchSize)
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.Transaction = context.Database.CurrentTransaction?.GetDbTransaction();
                        cmd.CommandText = buildSql(entityType, rows.Skip(i).Take(batchSize).ToList(), cmd);
                        count += cmd.ExecuteNonQuery();
                    }
                }
                return count;
            }
            finally
            {
                if (openedHere) connection.Close();
            }
        }

        private static string Table(IEntityType entityType) => "\"" + entityType.GetTableName() + "\"";

        private static string Column(IProperty property) => "\"" + property.GetColumnName() + "\"";

        private static string KeyCondition(IEntityType entityType, object row, DbCommand cmd)
        {
            return string.Join(" AND ", entityType.FindPrimaryKey().Properties
                .Select(p => Column(p) + " = " + Parameter(cmd, p, p.PropertyInfo.GetValue(row))));
        }

        /// <summary>Adds the value as a parameter written the way EF writes that property (type mapping and converter).</summary>
        private static string Parameter(DbCommand cmd, IProperty property, object value)
        {
            var name = "@zp" + cmd.Parameters.Count;
            cmd.Parameters.Add(property.GetRelationalTypeMapping().CreateParameter(cmd, name, value, property.IsNullable));
            return name;
        }

        /// <summary>The DbContext behind an EF Core 3.1 query (the provider keeps it in its query context factory).</summary>
        private static DbContext GetContext(IQueryable query)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            var compiler = query.Provider.GetType().GetField("_queryCompiler", flags).GetValue(query.Provider);
            var factory = compiler.GetType().GetField("_queryContextFactory", flags).GetValue(compiler);
            var dependencies = (QueryContextDependencies)factory.GetType().GetField("_dependencies", flags).GetValue(factory);
            return dependencies.CurrentContext.Context;
        }
    }
}
