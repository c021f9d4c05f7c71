/*
 * Extension methods that run a raw SQL string against the SQLite file behind an EF Core context
 * and convert the rows, either into a JSON string result or into a list of strings.
 */
using System.Threading.Tasks;
using AppUtils.Extensions;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace OfflineAccessDataLayer.Database.ContextExtension
{
    public static class DbContextExtension
    {
        public static JsonStringQueryResult ExecuteQueryToJsonString(this DbContext context, string query)
        {
            JsonStringQueryResult jsonStringQueryResult = null;
            // Only the file name is taken from the context's connection; the query runs on a newly
            // opened SqliteConnection, not on the context's own connection.
            var dataSource = context.Database.GetDbConnection().DataSource;
            using (var sqliteConnection = new SqliteConnection("Filename=" + dataSource))
            {
                SqliteCommand sqliteCommand = new SqliteCommand(query, sqliteConnection);
                sqliteConnection.Open();
                jsonStringQueryResult = sqliteCommand.ExecuteReader().ToStringAsDataTable();
            }

            return jsonStringQueryResult;
        }

        public static async Task<ListQueryResult> ExecuteQueryToList(this DbContext context, string query)
        {
            ListQueryResult resultList = null;

            var dataSource = context.Database.GetDbConnection().DataSource;
            using (var sqliteConnection = new SqliteConnection("Filename=" + dataSource))
            {
                SqliteCommand sqliteCommand = new SqliteCommand(query, sqliteConnection);
                sqliteConnection.Open();
                // The rows are converted inside the using block because the reader needs its
                // connection to stay open.
                resultList =  (await sqliteCommand.ExecuteReaderAsync()).ToListOfStrings();
            }
            return resultList;
        }
    }
}
