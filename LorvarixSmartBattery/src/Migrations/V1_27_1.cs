/*
 * Adds a non-null boolean Hidden column to the Batteries table and drops it again on rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Lorvarix.SmartBattery.Migrations
{
    public partial class V1_27_1 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default fills rows that already exist, which a non-null column needs.
            migrationBuilder.AddColumn<bool>(
                name: "Hidden",
                table: "Batteries",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "Hidden",
                table: "Batteries");
        }
    }
}
