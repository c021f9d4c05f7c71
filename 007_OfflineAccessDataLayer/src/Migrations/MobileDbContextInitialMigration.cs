/*
 * Reverts the mobile database schema by dropping sixteen tables, one DropTable operation per
 * table, applied in the order written.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace OfflineAccessDataLayer.Migrations
{
    public partial class MobileDbContextInitialMigration : Migration
    {
        /// <summary>
        /// Entity Framework Core runs Down when the database is migrated back before this
        /// migration; every row in these tables is lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "MtoCredentialCheck");

            migrationBuilder.DropTable(
                name: "MtoDataBinding");

            migrationBuilder.DropTable(
                name: "MtoDataRight");

            migrationBuilder.DropTable(
                name: "MtoDataRightTemplate");

            migrationBuilder.DropTable(
                name: "JalrotorDataTag");

            migrationBuilder.DropTable(
                name: "JalrotorDataTagTemplate");

            migrationBuilder.DropTable(
                name: "MtoDiscoveredRemapping");

            migrationBuilder.DropTable(
                name: "MtoLogbook");

            migrationBuilder.DropTable(
                name: "MtoOption");

            migrationBuilder.DropTable(
                name: "MtoSealKeyRelease");

            migrationBuilder.DropTable(
                name: "MtoTagFilterUsageCount");

            migrationBuilder.DropTable(
                name: "MtoTemplateGroup");

            // MtoSealKeyRelease is dropped first, which matters if it holds a foreign key to
            // MtoSealKey, since a table can't be dropped while such a constraint still references
            // it.
            migrationBuilder.DropTable(
                name: "MtoSealKey");

            // MtoData goes after MtoDataBinding and MtoDataRight for the same reason.
            migrationBuilder.DropTable(
                name: "MtoData");

            migrationBuilder.DropTable(
                name: "MtoDocumentData");

            migrationBuilder.DropTable(
                name: "MtoPolicy");
        }
    }
}
