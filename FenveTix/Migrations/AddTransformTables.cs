/*
 * Rolls the database schema back by dropping five tables whose names start with Transform or
 * ProjectTransform; EF Core runs Down when this migration is reverted.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using FenveTix;

#nullable disable

namespace FenveTix.Migrations
{
    public partial class AddTransformTables : Migration
    {
        /// <summary>
        /// Drops each table in the listed order, so any rows they hold are lost on rollback.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ProjectTransform");

            migrationBuilder.DropTable(
                name: "ProjectTransformLogs");

            migrationBuilder.DropTable(
                name: "TransformInputs");

            migrationBuilder.DropTable(
                name: "Transforms");

            migrationBuilder.DropTable(
                name: "TransformTextRewrites");
        }
    }
}
