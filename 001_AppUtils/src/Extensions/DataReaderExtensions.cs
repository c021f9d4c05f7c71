/*
 * Turns IDataReader rows into in-memory forms: the current row as values or name/value pairs, or
 * all remaining rows as indented JSON or as string arrays under a header row. The whole-result
 * methods call Read until the reader is exhausted, starting at its current position, and return
 * the row count with the data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace AppUtils.Extensions
{
    public static class DataReaderExtensions
    {
        public static object[] CurrentValues(this IDataReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException();
            }

            // Works on the row the reader currently points at, so Read must have returned true
            // before this call.
            var values = new object[reader.FieldCount];
            reader.GetValues(values);
            return values;
        }

        public static KeyValuePair<string, object>[] CurrentNamesAndValues(this IDataReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException();
            }

            return Enumerable.Range(0, reader.FieldCount).Select(i => new KeyValuePair<string, object>(reader.GetName(i), reader.GetValue(i)))
                .ToArray();
        }

        public static JsonStringQueryResult ToStringAsDataTable(this IDataReader reader)
        {
            if (reader == null){throw new ArgumentNullException();}

            var counter = 0;
            var sb = new StringBuilder();
            using (var sw = new StringWriter(sb))
            {
                using (JsonWriter writer = new JsonTextWriter(sw) { Formatting = Formatting.Indented })
                {
                    var serializer = JsonSerializer.CreateDefault();
                    // WriteDataTable drives the reader to its end and returns the rows written.
                    // Both writers are disposed before sb is read, so the JSON is complete.
                    counter = writer.WriteDataTable(reader, serializer);

                }
            }

            return new JsonStringQueryResult(counter, sb.ToString());
        }


        public static ListQueryResult ToListOfStrings(this IDataReader reader)
        {
            if (reader == null){throw new ArgumentNullException();}

            int ctr = 0;
            var results = new List<string[]>();
            bool columnNamesAdded = false;
            string[] columnNames = null;

            while (reader.Read())
            {
                ctr++;
                // Column names are taken from the first row only and become results[0]. An empty
                // reader gives an empty list and a count of 0, with no header row.
                if (!columnNamesAdded)
                {
                    columnNames = new string[reader.FieldCount];
                    results.Add(columnNames);
                }

                var fields = new string[reader.FieldCount];
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    if (!columnNamesAdded)
                    {
                        // ReSharper disable once PossibleNullReferenceException
                        columnNames[i] = reader.GetName(i);
                    }

                    // Binary columns are first read as a GUID. If GetGuid throws FormatException,
                    // the value falls back to GetString.
                    if (reader.GetFieldType(i).Name == "Byte[]")
                    {
                        // GUID?
                        try
                        {
                            var guid = reader.GetGuid(i);
                            fields[i] = guid.ToString();
                        }
                        catch (FormatException)
                        {
                            fields[i] = reader.GetString(i);
                        }
                    }
                    else
                    {
                        // Other values use ToString, so DBNull becomes an empty string.
                        fields[i] = reader[i].ToString();
                    }
                }

                columnNamesAdded = true;
                results.Add(fields);
            }

            return new ListQueryResult(ctr, results);
        }
    }
}
