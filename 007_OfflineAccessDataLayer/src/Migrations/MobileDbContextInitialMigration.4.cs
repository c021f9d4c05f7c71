using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using OfflineAccessDataLayer.Database.Context;

namespace OfflineAccessDataLayer.Migrations
{
    public partial class MobileDbContextInitialMigration : Migration
    {
        /// <summary>
        /// Only Up is defined here, so this migration creates the table.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable("JalrotorDiscoveredRemapping",
                columns: table => new
                {
                    DiscoveredItemName = table.Column<string>(nullable: false),
                    DiscoveredType = table.Column<string>(nullable: false)
                },
                constraints: table =>
            {
                // Composite key: the same item name may appear once per type, and a repeated
                // name-and-type pair is rejected by the database; both columns being non-nullable
                // keeps every key part present.
                table.PrimaryKey("PK_JalrotorDiscoveredRemapping", x => new {x.DiscoveredItemName, x.DiscoveredType});
            });
        }
    }
}
