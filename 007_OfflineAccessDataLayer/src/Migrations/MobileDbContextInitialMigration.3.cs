using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using OfflineAccessDataLayer.Database.Context;

namespace OfflineAccessDataLayer.Migrations
{
    public partial class MobileDbContextInitialMigration : Migration
    {
    }
}
