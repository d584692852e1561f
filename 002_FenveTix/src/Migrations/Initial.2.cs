using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using FenveTix;

#nullable disable

namespace FenveTix.Migrations
{
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {

            //adding table Application User Importer

            migrationBuilder.CreateTable(
                name: "ApplicationUserImporter",
                columns: table => new
                {
                    FavoriteImportersId = table.Column<Guid>(type: "uuid", nullable: false),
                    MadeFavoriteByUsersId = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key makes each importer and user pair unique, so marking the
                    // same importer as a favourite twice fails instead of adding a duplicate row.
                    table.PrimaryKey("PK_ApplicationUserImporter", x => new { x.FavoriteImportersId, x.MadeFavoriteByUsersId });
                    // User ids are text because the Identity users table keys on strings, while
                    // importer ids are uuid.
                    table.ForeignKey(
                        name: "FK_ApplicationUserImporter_AspNetUsers_MadeFavoriteByUsersId",
                        column: x => x.MadeFavoriteByUsersId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Both foreign keys cascade, so deleting either a user or an importer removes
                    // its favourite rows; neither delete is blocked by existing links.
                    table.ForeignKey(
                        name: "FK_ApplicationUserImporter_Importers_FavoriteImportersId",
                        column: x => x.FavoriteImportersId,
                        principalTable: "Importers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });


        }
    }
}
