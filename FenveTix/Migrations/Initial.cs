/*
 * Undoes the schema by dropping every table in a fixed order. Link and detail tables go first: the
 * ApplicationUser tables, the AspNet claim, login, role and token tables, logs, licenses and
 * report data. Then come the tables they name, and Projects last. Nothing here copies or keeps
 * rows, so running Down loses all stored data.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace FenveTix.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataContext))]
    [Migration("20240106001257_0.17.1")]
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Keep this order when adding a table. Each table is dropped before any table it
            // points to, because a database that enforces foreign keys refuses to drop a table
            // whose rows are still referenced elsewhere.
            migrationBuilder.DropTable(
                name: "ApplicationUserExporter");

            migrationBuilder.DropTable(
                name: "ApplicationUserImporter");

            migrationBuilder.DropTable(
                name: "ApplicationUserTemplate");

            migrationBuilder.DropTable(
                name: "AspNetRoleClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserLogins");

            migrationBuilder.DropTable(
                name: "AspNetUserRoles");

            migrationBuilder.DropTable(
                name: "AspNetUserTokens");

            migrationBuilder.DropTable(
                name: "AvailableUpdates");

            migrationBuilder.DropTable(
                name: "Configurations");

            migrationBuilder.DropTable(
                name: "ExcelExportProfiles");

            migrationBuilder.DropTable(
                name: "Licenses");

            migrationBuilder.DropTable(
                name: "ProjectTransform");

            migrationBuilder.DropTable(
                name: "ProjectTransformLogs");

            migrationBuilder.DropTable(
                name: "QuarantinedLicenses");

            migrationBuilder.DropTable(
                name: "ReportQueryData");

            migrationBuilder.DropTable(
                name: "ReportQueryDataFullTable");

            migrationBuilder.DropTable(
                name: "TransformInputs");

            migrationBuilder.DropTable(
                name: "Vulnerabilities");

            // Exporters, Importers and Templates come only after the ApplicationUser link tables
            // above are gone.
            migrationBuilder.DropTable(
                name: "Exporters");

            migrationBuilder.DropTable(
                name: "Importers");

            migrationBuilder.DropTable(
                name: "Templates");

            // AspNetRoles and AspNetUsers follow their claim, login, role and token tables.
            migrationBuilder.DropTable(
                name: "AspNetRoles");

            migrationBuilder.DropTable(
                name: "AspNetUsers");

            migrationBuilder.DropTable(
                name: "Transforms");

            migrationBuilder.DropTable(
                name: "Hosts");

            migrationBuilder.DropTable(
                name: "TransformTextRewrites");

            migrationBuilder.DropTable(
                name: "Assessments");

            // Projects is dropped after every other table.
            migrationBuilder.DropTable(
                name: "Projects");
        }
    }
}
