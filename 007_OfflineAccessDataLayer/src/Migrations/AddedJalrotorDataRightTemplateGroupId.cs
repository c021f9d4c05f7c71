using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace OfflineAccessDataLayer.Migrations
{
    public partial class AddedJalrotorDataRightTemplateGroupId : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing MtoData rows, which have no template group, keep a valid
            // NULL value when the column is added.
            migrationBuilder.AddColumn<Guid>(
                name: "RightTemplateGroupId",
                table: "MtoData",
                nullable: true);
        }

        /// <summary>
        /// Dropping the column discards every stored template-group reference; rolling back loses
        /// that data.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "RightTemplateGroupId",
                table: "MtoData");
        }
    }
}
