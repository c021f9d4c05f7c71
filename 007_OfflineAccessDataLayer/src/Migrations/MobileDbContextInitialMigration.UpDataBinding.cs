/*
 * Builds the MtoDataBinding table within the initial migration. Each row links two MtoData
 * records, a data record and its parent, and carries that link's sync state with the server:
 * whether it exists there, has local changes, needs a resync, is marked deleted, or failed its
 * last upload and with what error. The method only queues operations on the MigrationBuilder it
 * receives, so nothing touches the database until the migration is applied.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using OfflineAccessDataLayer.Database.Context;

namespace OfflineAccessDataLayer.Migrations
{
    public partial class MobileDbContextInitialMigration : Migration
    {
        /// <summary>
        /// Applies the schema for this migration. It assumes the MtoData table already exists,
        /// because every foreign key below points at its Id column.
        /// </summary>
        private void UpMtoDataBinding(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Every column is required except LastSyncToServerError, so an insert must supply all
            // the flags and the type codes. TimeStampUtc is stored as text, not as a date type, so
            // ordering or comparing it relies on how the text is written.
            migrationBuilder.CreateTable(
                            name: "MtoDataBinding",
                            columns: table => new
                            {
                                DataId = table.Column<Guid>(nullable: false),
                                ParentDataId = table.Column<Guid>(nullable: false),
                                DataType = table.Column<int>(nullable: false),
                                ParentDataType = table.Column<int>(nullable: false),
                                TimeStampUtc = table.Column<string>(nullable: false),
                                ExistsOnServer = table.Column<bool>(nullable: false),
                                HasLocalChanges = table.Column<bool>(nullable: false),
                                RequireResync = table.Column<bool>(nullable: false),
                                IsDeleted = table.Column<bool>(nullable: false),
                                HadErrorWhileSyncToServer = table.Column<bool>(nullable: false),
                                LastSyncToServerError = table.Column<string>(nullable: true)
                            },
                            constraints: table =>
                            {
                                // The composite key allows one row per (DataId, ParentDataId)
                                // pair, and inserting the same pair again fails. The reverse pair
                                // is a distinct key, so A under B and B under A can both exist.
                                table.PrimaryKey("PK_MtoDataBinding", x => new { x.DataId, x.ParentDataId });
                                // Cascade deletes run on both reference columns. Deleting a
                                // MtoData row removes every link where that row is either the
                                // data record or the parent.
                                table.ForeignKey(
                                    name: "FK_MtoDataBinding_MtoData_DataId",
                                    column: x => x.DataId,
                                    principalTable: "MtoData",
                                    principalColumn: "Id",
                                    onDelete: ReferentialAction.Cascade);
                                // This constraint repeats the one above on DataId to MtoData.Id.
                                // The trailing 1 keeps its name distinct, since constraint names
                                // must not clash.
                                table.ForeignKey(
                                    name: "FK_MtoDataBinding_MtoData_DataId1",
                                    column: x => x.DataId,
                                    principalTable: "MtoData",
                                    principalColumn: "Id",
                                    onDelete: ReferentialAction.Cascade);
                                // Ties ParentDataId to MtoData.Id, so a link cannot name a parent
                                // that has no MtoData row.
                                table.ForeignKey(
                                    name: "FK_MtoDataBinding_MtoData_ParentDataId",
                                    column: x => x.ParentDataId,
                                    principalTable: "MtoData",
                                    principalColumn: "Id",
                                    onDelete: ReferentialAction.Cascade);
                                // This is a second ParentDataId constraint with the same target
                                // and cascade rule. Renaming or dropping any of the four
                                // constraints later needs these exact names.
                                table.ForeignKey(
                                    name: "FK_MtoDataBinding_MtoData_ParentDataId1",
                                    column: x => x.ParentDataId,
                                    principalTable: "MtoData",
                                    principalColumn: "Id",
                                    onDelete: ReferentialAction.Cascade);
                            });
        }
    }
}
