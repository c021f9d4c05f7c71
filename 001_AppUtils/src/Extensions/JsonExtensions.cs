/*
 * Streams the remaining rows of a data reader into a JSON writer. It also defines the result
 * holders that pair a row count with either JSON text or a list of string rows.
 */
using System;
using System.Data;
using Newtonsoft.Json;

namespace AppUtils.Extensions
{
    public static class JsonExtensions
    {
        public static int WriteDataTable(this JsonWriter writer, IDataReader reader, JsonSerializer serializer)
        {
            if (writer == null || reader == null || serializer == null)
            {
                throw new ArgumentNullException();
            }

            // Each row becomes one object with column names as property names and values passed
            // through the serializer. Two rows with columns Id and Name give
            // [{"Id":…,"Name":…},{…}] and a return of 2. An empty reader still writes [] and
            // returns 0.
            var counter = 0;
            writer.WriteStartArray();

            while (reader.Read())
            {
                counter++;
                writer.WriteStartObject();
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    writer.WritePropertyName(reader.GetName(i));
                    serializer.Serialize(writer, reader[i]);
                }

                writer.WriteEndObject();
            }
            writer.WriteEndArray();

            return counter;
        }
    }

    public class QueryResult
    {
        public QueryResult(int resultSetCount)
        {
            this.ResultSetCount = resultSetCount;
        }

        /// <summary>
        /// Holds the row count supplied by the converters, for example the number of JSON objects
        /// written.
        /// </summary>
        public int ResultSetCount { get; set; }
    }

    public class JsonStringQueryResult : QueryResult
    {
        public JsonStringQueryResult(int resultSetCount, string queryResult) : base(resultSetCount)
        {
            this.ResultString = queryResult;
        }

        public string ResultString { get; set; }
    }

    public class ListQueryResult : QueryResult

    {
        public ListQueryResult(int resultSetCount, System.Collections.Generic.List<string[]> resultList) : base(resultSetCount)
        {
            this.ResultList = resultList;
        }

        public System.Collections.Generic.List<string[]> ResultList { get; set; }
    }
}
