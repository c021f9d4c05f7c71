using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using OfflineAccessDataLayer.Database.Context;

namespace OfflineAccessDataLayer.Migrations
{
    public partial class MobileDbContextInitialMigration : Migration
    {
        /// <summary>
        /// Applies the schema for this migration. It assumes the JalrotorData table already exists,
        /// because every foreign key below points at its Id column.
        /// </summary>
        private void UpJalrotorDataBinding(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Only GUID and UpdatedAt get an explicit column type. SQLite uses type affinity, so
            // char(36) and char(24) do not limit the length of stored text.
            migrationBuilder.CreateTable(
                            name: "JalrotorDataBinding",
                            columns: table => new
                            {
                                Id = table.Column<int>(nullable: false)
                                    .Annotation("Sqlite:Autoincrement", true),
                                Creation = table.Column<DateTime>(nullable: false),
                                DataId = table.Column<int>(nullable: false),
                                GUID = table.Column<string>(type: "char(36)", nullable: true),
                                Label = table.Column<string>(nullable: true),
                                LastModify = table.Column<DateTime>(nullable: false),
                                ParentDataId = table.Column<int>(nullable: false),
                                Type = table.Column<short>(nullable: false),
                                UpdatedAt = table.Column<string>(type: "char(24)", nullable: true)
                            },
                            constraints: table =>
                            {
                                // The key is the pair of record references, so at most one link
                                // can exist between a given record and a given parent. Inserting
                                // the same pair again fails with a key violation.
                                table.PrimaryKey("PK_JalrotorDataBinding", x => new { x.DataId, x.ParentDataId });
                                // Cascade deletes run on both reference columns. Deleting a
                                // JalrotorData row removes every link where that row is either the
                                // data record or the parent.
                                table.ForeignKey(
                                    name: "FK_JalrotorDataBinding_JalrotorData_DataId",
                                    column: x => x.DataId,
                                    principalTable: "JalrotorData",
                                    principalColumn: "Id",
                                    onDelete: ReferentialAction.Cascade);
                                table.ForeignKey(
                                    name: "FK_JalrotorDataBinding_JalrotorData_DataId1",
                                    column: x => x.DataId,
                                    principalTable: "JalrotorData",
                                    principalColumn: "Id",
                                    onDelete: ReferentialAction.Cascade);
                                table.ForeignKey(
                                    name: "FK_JalrotorDataBinding_JalrotorData_ParentDataId",
                                    column: x => x.ParentDataId,
                                    principalTable: "JalrotorData",
                                    principalColumn: "Id",
                                    onDelete: ReferentialAction.Cascade);
                                table.ForeignKey(
                                    name: "FK_JalrotorDataBinding_JalrotorData_ParentDataId1",
                                    column: x => x.ParentDataId,
                                    principalTable: "JalrotorData",
                                    principalColumn: "Id",
                                    onDelete: ReferentialAction.Cascade);
                            });
        }
    }
}
