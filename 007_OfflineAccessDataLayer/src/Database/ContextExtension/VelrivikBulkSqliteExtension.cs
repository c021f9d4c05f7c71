using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using OfflineAccessDataLayer.Utils;
using Z.EntityFramework.Plus;
using AlleRo;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Data.Sqlite;


namespace OfflineAccessDataLayer.Database.ContextExtension
{
    public static class VelrivikBulkSqliteExtension
    {
        /// <summary>
        /// Updates each item's row: key columns go to the WHERE clause, the other selected columns
        /// to SET. With no propertiesToUpdate every mapped column is written; otherwise only key
        /// columns plus properties whose name and type match one of the expressions.
        /// </summary>
        public static void VelrivikBulkUpdate<T>(
		    this DbContext context,List<T>? items, 
			params System.Linq.Expressions.Expression<Func<T, object>>[] propertiesToUpdate)
        {
			// Null or empty input returns before any database work, so no connection is opened.
			if (items == null || !items.Any())
				return;
			// Compares items by reference, so two equal but distinct objects each get their own
			// statement, while the same instance listed twice makes Add throw ArgumentException.
			var insertInfos = new Dictionary<T, InsertInfo>(FunctionEqualityComparerFactory.CreateByReference<T>());

			//Gruppierung nach Typ
			var groupedList = items.GroupBy(x => x.GetType()).ToList();
			foreach (var g in groupedList)
            {
				var type = g.Key;
				
				// Grouping by runtime type lets derived entities in an inheritance hierarchy use
				// their own entity type, table name and discriminator value.
				var efEntityType = context.Model.FindEntityType(type);
				var tableName = efEntityType.GetTableName();
				var discriminatorValue = efEntityType.GetDiscriminatorValue();

				var idValuesForTypeList = g.ToList();
				foreach (var i in idValuesForTypeList)
				{
					insertInfos.Add(i,new InsertInfo() { TableName = tableName });
                }

				var properties = efEntityType.GetProperties().ToList();
				var propInfosToUpdate = propertiesToUpdate.Select(ExpressionHelper.GetPropertyInfoFromExpression).ToList();
				// Key properties pass first so the WHERE clause can be built; shadow properties
				// have no PropertyInfo and are dropped unless they are keys or no filter was
				// given.
				var propertiesFiltered = properties.Where(x =>
				{
					if (x.IsKey())
						return true;
					if (propInfosToUpdate.Count == 0)
						return true;
					if (x.PropertyInfo == null)
						return false;
					return propInfosToUpdate.Any(y => y.Name == x.PropertyInfo.Name && y.PropertyType == x.PropertyInfo.PropertyType);
				});
                foreach (var property in propertiesFiltered.ToList())
				{
                    string columnName = property.GetColumnName();
                    bool isKey = property.IsKey();
                    // GenerateSqlLiteral turns the CLR value into literal SQL text, for example
                    // the string x becomes 'x' and null becomes NULL, and that text is pasted into
                    // the statement unchanged.
                    var relationalTypeMapping = property.FindMapping() as RelationalTypeMapping;
                    bool isShadowProperty = property.IsShadowProperty();
					
					if (!isShadowProperty)
					{
						foreach (var idValueOfType in idValuesForTypeList)
						{
							var columnValue = property.PropertyInfo.GetValue(idValueOfType);
							var strColumnValue = relationalTypeMapping.GenerateSqlLiteral(columnValue);
							
							insertInfos[idValueOfType].Properties.Add(new ItemDescriptor()
							{
								ColumnName = columnName,
                                ColumnValue = strColumnValue,
								IsKey = isKey
							});
						}
                    }
                    else
                    {
						// Each shadow property is given the entity type's discriminator value; a
						// string value is wrapped in single quotes, any other value is written by
						// ToString.
						foreach (var idValueOfType in idValuesForTypeList)
						{
							string strColumnValue = null;
							if (discriminatorValue is string)
							{
								strColumnValue = $"'{discriminatorValue}'";
							}
							else
							{
								strColumnValue = discriminatorValue.ToString();
							}
                            insertInfos[idValueOfType].Properties.Add(new ItemDescriptor()
                            {
                                ColumnName = columnName,
                                ColumnValue = strColumnValue,
                                IsKey = isKey
                            });
                        }
					}
				}
			}

            // Only the data source path of the context's connection string is reused; the
            // context's own connection and any transaction open on it are not involved.
            string dbPath = new SqliteConnectionStringBuilder(context.Database.GetDbConnection().ConnectionString).DataSource;

			SqliteConnection connection = null;

			try
			{
                connection = new SqliteConnection("Filename=" + dbPath);
                connection.Open();
				// WAL journaling with synchronous NORMAL lets readers on other connections keep
				// working during the write and reduces syncing per commit.
				connection.ExecuteNonQuery($"PRAGMA journal_mode = WAL");
                connection.ExecuteNonQuery($"PRAGMA synchronous = NORMAL");
                connection.ExecuteNonQuery($"PRAGMA foreign_keys = 0;");

                // One transaction around all statements makes the batch atomic and avoids a
                // separate commit per row.
                connection.ExecuteNonQuery($"BEGIN TRANSACTION;");
                foreach (var insertInfo in insertInfos.Values)
				{
                    var nonKeyList = insertInfo.Properties.Where(x => !x.IsKey).ToList();
                    var keyList = insertInfo.Properties.Where(x => x.IsKey).ToList();
					// An item whose entity type yields no key column aborts the batch, since the
					// UPDATE could not be limited to its row.
					if (!keyList.Any())
						throw new Exception($"VelrivikBulkUpdateExtension - Unknown key for property");

					// Example: key Id = 5 and a column Name with literal 'x' give UPDATE Items SET
					// [Name] = 'x' WHERE Id = 5 for table Items.
					var updateSetList = nonKeyList.Select(x => $"[{x.ColumnName}] = {x.ColumnValue}").ToList();
					var whereList = keyList.Select(x => $"{x.ColumnName} = {x.ColumnValue}");
					
					var updateSetPart = string.Join(", ", updateSetList);
					var whereConditionsPart = string.Join(" and ", whereList);
					
                    var statement = $"UPDATE " +
                                    $"{insertInfo.TableName} " +
                                    $"SET {updateSetPart} " +
                                    $"WHERE {whereConditionsPart}";
                    connection.ExecuteNonQuery(statement);
                }
				connection.ExecuteNonQuery($"COMMIT;");
            }
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				// Closing runs on success and failure; SQLite rolls back a transaction still open
				// when its connection closes, so a failed batch leaves no partial changes.
				connection?.Close();
			}
		}
		
		/// <summary>
		/// Inserts one row per item with every mapped column of its entity type, key columns
		/// included, so key values must already be set on the items.
		/// </summary>
		public static void VelrivikBulkInsert<T>(
			this DbContext context, List<T>? items)
		{
			if (items == null || !items.Any())
				return;
			// Same reference-keyed map and per-type grouping as the update path.
			var insertInfos = new Dictionary<T, InsertInfo>(FunctionEqualityComparerFactory.CreateByReference<T>());
			
			//Gruppierung nach Typ
			var groupedList = items.GroupBy(x => x.GetType()).ToList();
			foreach (var g in groupedList)
			{
				var type = g.Key;
				
				var efEntityType = context.Model.FindEntityType(type);
				var tableName = efEntityType.GetTableName();
				var discriminatorValue = efEntityType.GetDiscriminatorValue();

				var idValuesForTypeList = g.ToList();
				foreach (var i in idValuesForTypeList)
				{
					insertInfos.Add(i,new InsertInfo() { TableName = tableName });
				}

				var properties = efEntityType.GetProperties().ToList();
				foreach (var property in properties)
				{
					string columnName = property.GetColumnName();
					bool isKey = property.IsKey();
					var relationalTypeMapping = property.FindMapping() as RelationalTypeMapping;
					bool isShadowProperty = property.IsShadowProperty();
					
					if (!isShadowProperty)
					{
						foreach (var idValueOfType in idValuesForTypeList)
						{
							var columnValue = property.PropertyInfo.GetValue(idValueOfType);
							var strColumnValue = relationalTypeMapping.GenerateSqlLiteral(columnValue);
							
							insertInfos[idValueOfType].Properties.Add(new ItemDescriptor()
							{
								ColumnName = columnName,
                                ColumnValue = strColumnValue,
								IsKey = isKey
							});
						}
					}
					else
					{
						foreach (var idValueOfType in idValuesForTypeList)
						{
							string strDiscriminatorValue = null;
							if (discriminatorValue is string)
							{
								strDiscriminatorValue = $"'{discriminatorValue}'";
							}
							else
							{
								strDiscriminatorValue = discriminatorValue.ToString();
							}
                            insertInfos[idValueOfType].Properties.Add(new ItemDescriptor()
                            {
                                ColumnName = columnName,
                                ColumnValue = strDiscriminatorValue,
                                IsKey = isKey
                            });
                        }
					}
				}
			}

			string dbPath = new SqliteConnectionStringBuilder(context.Database.GetDbConnection().ConnectionString).DataSource;
			
			SqliteConnection connection = null;

			try
			{
				connection = new SqliteConnection("Filename=" + dbPath);
				connection.Open();
				connection.ExecuteNonQuery($"PRAGMA journal_mode = WAL");
                connection.ExecuteNonQuery($"PRAGMA synchronous = NORMAL");
                connection.ExecuteNonQuery($"PRAGMA foreign_keys = 0;");
                
                connection.ExecuteNonQuery($"BEGIN TRANSACTION;");
                foreach (var insertInfo in insertInfos.Values)
				{
					// Column names are bracketed and joined with commas in the same order as their
					// values, e.g. INSERT INTO Items ([Id],[Name]) VALUES (5,'x');.
					var propertyNameList = insertInfo.Properties.Select(x => $"[{x.ColumnName}]").ToList();
					var propertyNameValueList = string.Join(",", propertyNameList);
					var columnValueList = insertInfo.Properties.Select(x => x.ColumnValue??"").ToList();
					var columnValueListCommaSeperated = string.Join(",", columnValueList);
					
					var statement = $"INSERT INTO {insertInfo.TableName}" +
					                $" ({propertyNameValueList}) VALUES" +
					                $" ({columnValueListCommaSeperated});";
					
                    connection.ExecuteNonQuery(statement);
                }
                connection.ExecuteNonQuery($"COMMIT;");
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                connection?.Close();
            }
        }

        /// <summary>
        /// Deletes each item's row by its key columns only; other property values on the items are
        /// ignored.
        /// </summary>
        public static void VelrivikBulkDelete<T>(
            this DbContext context, List<T>? items)
        {
            if (items == null || !items.Any())
                return;
            var insertInfos = new Dictionary<T, InsertInfo>(FunctionEqualityComparerFactory.CreateByReference<T>());

            //Gruppierung nach Typ
            var groupedList = items.GroupBy(x => x.GetType()).ToList();
            foreach (var g in groupedList)
            {
                var type = g.Key;

                var efEntityType = context.Model.FindEntityType(type);
                var tableName = efEntityType.GetTableName();
                var discriminatorValue = efEntityType.GetDiscriminatorValue();

                var idValuesForTypeList = g.ToList();
                foreach (var i in idValuesForTypeList)
                {
                    insertInfos.Add(i, new InsertInfo() { TableName = tableName });
                }

                // Only key properties are read, so each descriptor list holds just the WHERE
                // conditions.
                var keyProperties = efEntityType.GetProperties().ToList().Where(x => x.IsKey()).ToList();
                foreach (var property in keyProperties)
                {
                    string columnName = property.GetColumnName();
                    bool isKey = property.IsKey();
                    var relationalTypeMapping = property.FindMapping() as RelationalTypeMapping;
                    bool isShadowProperty = property.IsShadowProperty();

                    if (!isShadowProperty)
                    {
                        foreach (var idValueOfType in idValuesForTypeList)
                        {
                            var columnValue = property.PropertyInfo.GetValue(idValueOfType);
                            var strColumnValue = relationalTypeMapping.GenerateSqlLiteral(columnValue);

                            insertInfos[idValueOfType].Properties.Add(new ItemDescriptor()
                            {
                                ColumnName = columnName,
                                ColumnValue = strColumnValue,
                                IsKey = isKey
                            });
                        }
                    }
                    else
                    {
                        foreach (var idValueOfType in idValuesForTypeList)
                        {
                            string strDiscriminatorValue = null;
                            if (discriminatorValue is string)
                            {
                                strDiscriminatorValue = $"'{discriminatorValue}'";
                            }
                            else
                            {
                                strDiscriminatorValue = discriminatorValue.ToString();
                            }
                            insertInfos[idValueOfType].Properties.Add(new ItemDescriptor()
                            {
                                ColumnName = columnName,
                                ColumnValue = strDiscriminatorValue,
                                IsKey = isKey
                            });
                        }
                    }
                }
            }

            string dbPath = new SqliteConnectionStringBuilder(context.Database.GetDbConnection().ConnectionString).DataSource;

            SqliteConnection connection = null;
            try
            {
				connection = new SqliteConnection("Filename=" + dbPath);
                connection.Open();
                connection.ExecuteNonQuery($"PRAGMA journal_mode = WAL");
                connection.ExecuteNonQuery($"PRAGMA synchronous = NORMAL");
                connection.ExecuteNonQuery($"PRAGMA foreign_keys = 0;");

                connection.ExecuteNonQuery($"BEGIN TRANSACTION;");
                foreach (var insertInfo in insertInfos.Values)
                {
                    // Composite keys are joined with and, e.g. DELETE FROM Links WHERE A = 1 and B
                    // = 2; an item with no key column aborts the batch.
                    var rangeList = insertInfo.Properties.Where(x => x.IsKey).ToList();
                    if(!rangeList.Any())
                        throw new Exception($"VelrivikBulkDeleteExtension - Unknown key for property");
					
					var rangeValueList = rangeList.Select(x => $"{x.ColumnName} = {x.ColumnValue}");
					var rangeValueListCommaSeperated = string.Join(" and ", rangeValueList);

                    var statement = $"DELETE FROM " +
                                    $"{insertInfo.TableName}" +
                                    $" WHERE {rangeValueListCommaSeperated}";
                    connection.ExecuteNonQuery(statement);
                }
                connection.ExecuteNonQuery($"COMMIT;");
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                connection?.Close();
            }
        }

        /// <summary>
        /// Runs one SQL text on the open connection and disposes the command; the affected row
        /// count is discarded, so an UPDATE or DELETE that matches no row raises no error.
        /// </summary>
        static void ExecuteNonQuery(this SqliteConnection connection, string cmd)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = cmd;
                command.ExecuteNonQuery();
            }
        }

        private static void WriteChars(char[] chars, int offset, int value, int numChars)
        {
            var absValue = value;
            for (var i = numChars - 1; i >= 0; i--)
            {
                var digit = absValue%10;
                chars[i + offset] = DigitToChar(digit);
                absValue /= 10;
            }
        }
        
        private static char DigitToChar(int value)
        {
            return (char) (value + 48);
        }
    }

    /// <summary>
    /// One column of one row: its name, its value already formatted as SQL literal text, and
    /// whether it belongs to the key.
    /// </summary>
    public class ItemDescriptor
    {
		public string ColumnName;    
		public string ColumnValue;
		/// <summary>
		/// True puts the column into the WHERE clause of updates and deletes instead of the SET
		/// list.
		/// </summary>
		public bool IsKey;
	}
}
