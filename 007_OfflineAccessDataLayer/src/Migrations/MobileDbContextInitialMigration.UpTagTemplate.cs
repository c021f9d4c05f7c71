/*
 * Creates the JalrotorDataTagTemplate table, which links a data row, a target row, a data type and
 * a template group, and also stores sync-state flags and the text of the last sync-to-server
 * error. Foreign keys tie its rows to MtoData and MtoTemplateGroup, so those tables must already
 * exist when this step runs.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace OfflineAccessDataLayer.Migrations
{
    public partial class MobileDbContextInitialMigration : Migration
    {
        private void UpJalrotorDataTagTemplate(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "JalrotorDataTagTemplate",
                columns: table => new
                {
                    DataId = table.Column<Guid>(nullable: false),
                    TargetId = table.Column<Guid>(nullable: false),
                    DataType = table.Column<int>(nullable: false),
                    TemplateGroupId = table.Column<Guid>(nullable: false),
                    SerializedTagIds = table.Column<string>(nullable: true),
                    TimeStampUtc = table.Column<DateTime>(nullable: false),
                    ExistsOnServer = table.Column<bool>(nullable: false),
                    HasLocalChanges = table.Column<bool>(nullable: false),
                    RequireResync = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    HadErrorWhileSyncToServer = table.Column<bool>(nullable: false),
                    LastSyncToServerError = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // The key spans all four identifying columns, so one data/target/group
                    // combination may appear once per DataType. For example, (A, B, G, 1) and (A,
                    // B, G, 2) can coexist, but a second (A, B, G, 1) is rejected.
                    table.PrimaryKey("PK_JalrotorDataTagTemplate", x => new { x.DataId, x.TargetId, x.TemplateGroupId, x.DataType });
                    // Deleting an MtoData row cascades to every tag-template row that uses it as
                    // DataId.
                    table.ForeignKey(
                        name: "FK_JalrotorDataTagTemplate_MtoData_DataId",
                        column: x => x.DataId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // The cascade also covers rows that reference the deleted MtoData row as
                    // TargetId.
                    table.ForeignKey(
                        name: "FK_JalrotorDataTagTemplate_MtoData_TargetId",
                        column: x => x.TargetId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a template group removes all of its tag-template rows.
                    table.ForeignKey(
                        name: "FK_JalrotorDataTagTemplate_MtoTemplateGroup_TemplateGroupId",
                        column: x => x.TemplateGroupId,
                        principalTable: "MtoTemplateGroup",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
