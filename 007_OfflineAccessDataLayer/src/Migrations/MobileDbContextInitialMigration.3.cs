using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using OfflineAccessDataLayer.Database.Context;

namespace OfflineAccessDataLayer.Migrations
{
    [DbContext(typeof(MobileDbContext))]
    [Migration("20200204100301_MobileDbContextInitialMigration")]
    public partial class MobileDbContextInitialMigration : Migration
    {
    }
}
