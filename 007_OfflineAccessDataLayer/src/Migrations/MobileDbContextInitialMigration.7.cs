using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using OfflineAccessDataLayer.Database.Context;

namespace OfflineAccessDataLayer.Migrations
{
    public partial class MobileDbContextInitialMigration : Migration
    {
        /// <summary>
        /// Creates the usage-count table keyed by tag and organisational unit; both columns
        /// reference rows of JalrotorData, so each pair can appear only once.
        /// </summary>
        private void UpJalrotorTagFilterUsageCount(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql("PRAGMA foreign_keys=0;");
            migrationBuilder.CreateTable(
                name: "JalrotorTagFilterUsageCount",
                columns: table => new
                {
                    TagId = table.Column<int>(nullable: false),
                    OrganisationUnitId = table.Column<int>(nullable: false),
                },
                constraints: table =>
                {
                    // Composite key: a repeated (TagId, OrganisationUnitId) pair is rejected
                    // rather than stored twice.
                    table.PrimaryKey("PK_JalrotorTagFilterUsageCount", x => new { x.TagId, x.OrganisationUnitId });
                    // Removing the JalrotorData row for either the unit or the tag also removes
                    // its usage rows.
                    table.ForeignKey(
                        name: "FK_JalrotorTagFilterUsageCount_JalrotorData_OrganisationUnitId",
                        column: x => x.OrganisationUnitId,
                        principalTable: "JalrotorData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_JalrotorTagFilterUsageCount_JalrotorData_TagId",
                        column: x => x.TagId,
                        principalTable: "JalrotorData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
