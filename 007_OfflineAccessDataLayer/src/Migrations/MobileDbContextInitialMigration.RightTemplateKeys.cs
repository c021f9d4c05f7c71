/*
 * Declares the composite primary key and four cascading foreign keys of the MtoDataRightTemplate
 * table, naming columns by string. The helper turns those names into selector lambdas over the
 * table's generic column type, so the constraint code compiles without knowing that type.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
namespace OfflineAccessDataLayer.Migrations
{
    public partial class MobileDbContextInitialMigration
    {
        private static void MtoDataRightTemplateConstraints<TColumns>(CreateTableBuilder<TColumns> table)
        {
            // The key spans all five columns, so rows may repeat any one of them but not the whole
            // combination.
            table.PrimaryKey("PK_MtoDataRightTemplate", ColumnSelector<TColumns>(
                "DataId",
                "LegitimateId",
                "TargetId",
                "TemplateGroupId",
                "DataType"));
            // Deleting a referenced MtoData row removes its template rows.
            table.ForeignKey("FK_MtoDataRightTemplate_MtoData_DataId", ColumnSelector<TColumns>("DataId"), "MtoData", "Id", onDelete: ReferentialAction.Cascade);
            table.ForeignKey("FK_MtoDataRightTemplate_MtoData_LegitimateId", ColumnSelector<TColumns>("LegitimateId"), "MtoData", "Id", onDelete: ReferentialAction.Cascade);
            table.ForeignKey("FK_MtoDataRightTemplate_MtoData_TargetId", ColumnSelector<TColumns>("TargetId"), "MtoData", "Id", onDelete: ReferentialAction.Cascade);
            table.ForeignKey("FK_MtoDataRightTemplate_MtoTemplateGroup_TemplateGroupId", ColumnSelector<TColumns>("TemplateGroupId"), "MtoTemplateGroup", "Id", onDelete: ReferentialAction.Cascade);
        }

        private static Expression<Func<TColumns, object>> ColumnSelector<TColumns>(params string[] columnNames)
        {
            var x = Expression.Parameter(typeof(TColumns), "x");
            // A name that isn't a property of TColumns makes Expression.Property throw, so typos
            // surface when the migration runs.
            var columns = columnNames.Select(name => (Expression)Expression.Property(x, name)).ToArray();
            if (columns.Length == 1)
            {
                // Convert boxes value-type columns so the body matches object.
                return Expression.Lambda<Func<TColumns, object>>(Expression.Convert(columns[0], typeof(object)), x);
            }
            // For example, five names give Tuple`5 closed over the five property types.
            var tupleType = Type.GetType("System.Tuple`" + columns.Length)
                .MakeGenericType(columns.Select(c => c.Type).ToArray());
            var body = Expression.New(tupleType.GetConstructor(columns.Select(c => c.Type).ToArray()), columns);
            return Expression.Lambda<Func<TColumns, object>>(body, x);
        }
    }
}
