/*
 * Adds to the initial migration a step that builds the SQLite table counting how often each tag
 * filter was used within an organisational unit. Each row holds a counter, the last-use time and
 * sync flags, keyed by the tag and unit ids.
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
        /// Creates the usage-count table keyed by tag and organisational unit; both columns
        /// reference rows of MtoData, so each pair can appear only once.
        /// </summary>
        private void UpMtoTagFilterUsageCount(MigrationBuilder migrationBuilder)
        {
            // Turns off SQLite foreign-key enforcement for this connection before the table is
            // created.
            migrationBuilder.Sql("PRAGMA foreign_keys=0;");
            // TimeStampUtc is stored as a string, while LastUsageUtc is a DateTime column.
            migrationBuilder.CreateTable(
                name: "MtoTagFilterUsageCount",
                columns: table => new
                {
                    TagId = table.Column<Guid>(nullable: false),
                    OrganisationUnitId = table.Column<Guid>(nullable: false),
                    UsagesCount = table.Column<int>(nullable: false),
                    LastUsageUtc = table.Column<DateTime>(nullable: false),
                    TimeStampUtc = table.Column<string>(nullable: false),
                    ExistsOnServer = table.Column<bool>(nullable: false),
                    HasLocalChanges = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false)
                },
                constraints: table =>
                {
                    // With the composite key, one tag used in two units gives two rows, while
                    // inserting the same tag and unit pair a second time is rejected.
                    table.PrimaryKey("PK_MtoTagFilterUsageCount", x => new { x.TagId, x.OrganisationUnitId });
                    // Removing the MtoData row for either the unit or the tag also removes
                    // its usage rows.
                    table.ForeignKey(
                        name: "FK_MtoTagFilterUsageCount_MtoData_OrganisationUnitId",
                        column: x => x.OrganisationUnitId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Both keys reference MtoData.Id, so tags and organisational units are both
                    // rows of that one table.
                    table.ForeignKey(
                        name: "FK_MtoTagFilterUsageCount_MtoData_TagId",
                        column: x => x.TagId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
