/*
 * EF Core migration adding a nullable byte-array Signature column to MtoOption, and dropping it on
 * rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace OfflineAccessDataLayer.Migrations
{
    public partial class AddedJalrotorOptionSigned : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows need no value.
            migrationBuilder.AddColumn<byte[]>(
                name: "Signature",
                table: "MtoOption",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback discards any stored signatures.
            migrationBuilder.DropColumn(
                name: "Signature",
                table: "MtoOption");
        }
    }
}
