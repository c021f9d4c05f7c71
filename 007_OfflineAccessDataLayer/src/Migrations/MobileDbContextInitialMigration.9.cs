using Microsoft.EntityFrameworkCore.Migrations;

namespace OfflineAccessDataLayer.Migrations
{
    public partial class MobileDbContextInitialMigration : Migration
    {
        /// <summary>
        /// Only Up is shown, so this migration cannot be reverted through Down here.
        /// </summary>
        private void UpMtoDataTagTemplate(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "MtoDataTagTemplate",
                columns: table => new
                {
                    DataId = table.Column<int>(nullable: false),
                    TargetId = table.Column<int>(nullable: false),
                    TemplateGroupId = table.Column<int>(nullable: false),
                    DataType = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // The key spans all four columns, so the same data/target/template-group
                    // triple may appear once per DataType; a repeated full tuple is rejected.
                    table.PrimaryKey("PK_MtoDataTagTemplate", x => new { x.DataId, x.TargetId, x.TemplateGroupId, x.DataType });
                    table.ForeignKey(
                        name: "FK_MtoDataTagTemplate_MtoData_DataId",
                        column: x => x.DataId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // DataId and TargetId both reference MtoData, so deleting one MtoData row
                    // removes links where it is either side.
                    table.ForeignKey(
                        name: "FK_MtoDataTagTemplate_MtoData_TargetId",
                        column: x => x.TargetId,
                        principalTable: "MtoData",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a template group drops its links too; no link outlives any of its
                    // three parents.
                    table.ForeignKey(
                        name: "FK_MtoDataTagTemplate_MtoTemplateGroup_TemplateGroupId",
                        column: x => x.TemplateGroupId,
                        principalTable: "MtoTemplateGroup",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
