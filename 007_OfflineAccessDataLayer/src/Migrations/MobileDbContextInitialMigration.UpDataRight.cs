/*
 * Creates the MtoDataRight table as one step of the initial migration, with each row tying a
 * rights entry to MtoData rows through foreign keys. UpMtoDataRight is private, so it runs only
 * when another member of this partial migration class calls it.
 */
using System;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace OfflineAccessDataLayer.Migrations
{
    public partial class MobileDbContextInitialMigration : Migration
    {
        private void UpMtoDataRight(MigrationBuilder migrationBuilder)
        {
            // The nullable columns (RightKey, SealId, the validity bounds and
            // LastSyncToServerError) may be left empty. Every other column needs a value on
            // insert, and TimeStampUtc is stored as text, not as a date.
            migrationBuilder.CreateTable(
                name: "MtoDataRight",
                columns: table => new
                {
                    DataId = table.Column<Guid>(nullable: false),
                    LegitimateId = table.Column<Guid>(nullable: false),
                    Rights = table.Column<int>(nullable: false),
                    RightKey = table.Column<byte[]>(nullable: true),
                    OwnerRight = table.Column<bool>(nullable: false),
                    SecuredData = table.Column<bool>(nullable: false),
                    SealId = table.Column<Guid>(nullable: true),
                    ValidFromUtc = table.Column<DateTime>(nullable: true),
                    ValidToUtc = table.Column<DateTime>(nullable: true),
                    HashCode = table.Column<int>(nullable: false),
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
                    // With this composite key, a data row holds at most one rights row per
                    // LegitimateId. Inserting (D, L) twice fails, while (D, L1) and (D, L2) can
                    // coexist.
                    table.PrimaryKey("PK_MtoDataRight", x => new { x.DataId, x.LegitimateId });
                    // Cascade means deleting an MtoData row also removes every rights row whose
                    // DataId points at it.
                    table.ForeignKey(
                        name: "FK_MtoDataRight_MtoData_DataId",
                        column: x => x.DataId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_MtoDataRight_MtoData_DataId1",
                        column: x => x.DataId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // LegitimateId also references MtoData, so deleting the row it names likewise
                    // deletes those rights rows.
                    table.ForeignKey(
                        name: "FK_MtoDataRight_MtoData_LegitimateId",
                        column: x => x.LegitimateId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // A null SealId passes this check. A non-null one must name an existing
                    // MtoData row, and Restrict blocks deleting that row while any rights row
                    // still uses it as its seal.
                    table.ForeignKey(
                        name: "FK_MtoDataRight_MtoData_SealId",
                        column: x => x.SealId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });
        }
    }
}
