/*
 * Builds the whole initial SQLite schema in one Up step: the ASP.NET Core Identity tables, the
 * application tables, the join tables for user favourites and for projects sharing transforms, and
 * the indexes. A table that others point at is created before the tables that reference it, so the
 * order runs from users, projects and templates down to hosts and vulnerabilities. Almost every
 * foreign key cascades, so deleting a project removes its assessments, their hosts and every
 * vulnerability and report row under those hosts. SQLite has few native types, so Guid, DateTime,
 * DateTimeOffset and decimal values are stored as TEXT and bools as INTEGER.
 */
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

            // Identity roles. The Id is a text key with no autoincrement, so every insert must
            // supply it. SQLite does not enforce the 256 limits on Name and NormalizedName; a TEXT
            // column stores any length.
            migrationBuilder.CreateTable(
                name: "AspNetRoles",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    NormalizedName = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The key is the text id alone. Role names are kept unique by RoleNameIndex,
                    // which is created further down.
                    table.PrimaryKey("PK_AspNetRoles", x => x.Id);
                });

            // Identity users. Every user foreign key in this migration points at this string Id.
            // Flags such as EmailConfirmed and LockoutEnabled are stored as INTEGER 0 or 1, and
            // LockoutEnd, a DateTimeOffset, is stored as text.
            migrationBuilder.CreateTable(
                name: "AspNetUsers",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    UserName = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    NormalizedUserName = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    Email = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    NormalizedEmail = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    EmailConfirmed = table.Column<bool>(type: "INTEGER", nullable: false),
                    PasswordHash = table.Column<string>(type: "TEXT", nullable: true),
                    SecurityStamp = table.Column<string>(type: "TEXT", nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "TEXT", nullable: true),
                    PhoneNumber = table.Column<string>(type: "TEXT", nullable: true),
                    PhoneNumberConfirmed = table.Column<bool>(type: "INTEGER", nullable: false),
                    TwoFactorEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    LockoutEnd = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    LockoutEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    AccessFailedCount = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Only the Id is the key. User names are made unique by UserNameIndex, but
                    // EmailIndex is not unique, so the database lets two users share a normalized
                    // email.
                    table.PrimaryKey("PK_AspNetUsers", x => x.Id);
                });

            // A standalone table with no foreign keys. ReleaseDate is a string column, so SQL
            // compares and sorts it as text, not in date order.
            migrationBuilder.CreateTable(
                name: "AvailableUpdates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Version = table.Column<string>(type: "TEXT", nullable: true),
                    ReleaseDate = table.Column<string>(type: "TEXT", nullable: true),
                    Text = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Because Id carries the Autoincrement annotation, SQLite never hands out the
                    // same id twice. With rows 1 to 5 present and row 5 deleted, the next insert
                    // still gets 6. The same holds for every integer key marked this way below.
                    table.PrimaryKey("PK_AvailableUpdates", x => x.Id);
                });

            // Holds name and value rows. ConfigName has no index or unique constraint, so the
            // schema allows several rows with the same name, and a lookup by name scans the table.
            migrationBuilder.CreateTable(
                name: "Configurations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ConfigName = table.Column<string>(type: "TEXT", nullable: true),
                    ConfigValue = table.Column<string>(type: "TEXT", nullable: true),
                    ConfigOther = table.Column<string>(type: "TEXT", nullable: true),
                    ConfigDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // ConfigDate is not nullable, so every row must carry a date. EF Core writes
                    // the DateTime into this TEXT column as a string.
                    table.PrimaryKey("PK_Configurations", x => x.Id);
                });

            // Export profiles stand alone with no foreign keys. The IncludeAllColumnsExcept flag
            // and the SelectedColumns text are stored side by side, and the schema places no rule
            // on what the text contains.
            migrationBuilder.CreateTable(
                name: "ExcelExportProfiles",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Updated = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IncludeAllColumnsExcept = table.Column<bool>(type: "INTEGER", nullable: false),
                    SelectedColumns = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Created and Updated are non-null DateTime columns, so each profile insert
                    // must carry both timestamps.
                    table.PrimaryKey("PK_ExcelExportProfiles", x => x.Id);
                });

            // Exporter ids are Guids with no autoincrement, so each id is set before insert.
            // SQLite keeps the Guid as TEXT, and the same id appears as FavoriteExportersId in
            // ApplicationUserExporter.
            migrationBuilder.CreateTable(
                name: "Exporters",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Version = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    HelpText = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Exporters have no integer key, so this table has no autoincrement
                    // annotation.
                    table.PrimaryKey("PK_Exporters", x => x.Id);
                });

            // Same shape as Exporters plus three non-null INTEGER flags, so every insert must give
            // each flag a value. EF Core writes an unset bool property as 0.
            migrationBuilder.CreateTable(
                name: "Importers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Version = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    HelpText = table.Column<string>(type: "TEXT", nullable: true),
                    FeatureSupportedApplySeverityFilter = table.Column<bool>(type: "INTEGER", nullable: false),
                    FeatureSupportedCalculateSeverityBasedOnCvssV3 = table.Column<bool>(type: "INTEGER", nullable: false),
                    FeatureSupportedFilterDuplicateVulnerabilities = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // This Guid key is the target of FavoriteImportersId in
                    // ApplicationUserImporter, which is created at the end of this method.
                    table.PrimaryKey("PK_Importers", x => x.Id);
                });

            // The root of the project data. Assessments, ProjectTransform and ProjectTransformLogs
            // all point here, and each of those links cascades on delete.
            migrationBuilder.CreateTable(
                name: "Projects",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    Status = table.Column<string>(type: "TEXT", nullable: true),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Updated = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Status is free text in the schema; no constraint limits its values.
                    table.PrimaryKey("PK_Projects", x => x.Id);
                });

            // This table has no foreign key to Licenses or to users, so the schema links its rows
            // to nothing. ExpiryDateTimeString is plain text, while the two quarantine dates are
            // DateTime columns.
            migrationBuilder.CreateTable(
                name: "QuarantinedLicenses",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ExpiryDateTimeString = table.Column<string>(type: "TEXT", nullable: true),
                    QuarantinedStartDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    QuarantinedEndDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Both quarantine dates are required, so a row cannot be stored without its
                    // start and end.
                    table.PrimaryKey("PK_QuarantinedLicenses", x => x.Id);
                });

            // Templates store the per-severity colour and name columns as nullable text, three per
            // level. Only the bool flags and the two timestamps are required.
            migrationBuilder.CreateTable(
                name: "Templates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Version = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    ImageName = table.Column<string>(type: "TEXT", nullable: true),
                    TemplateFileName = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedBy = table.Column<string>(type: "TEXT", nullable: true),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Updated = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsFavorite = table.Column<bool>(type: "INTEGER", nullable: false),
                    OptionInsertNewLineAfterMulticellBasedTable = table.Column<bool>(type: "INTEGER", nullable: false),
                    ChangeSeverityColors = table.Column<bool>(type: "INTEGER", nullable: false),
                    CriticalSeverityBackgroundColor = table.Column<string>(type: "TEXT", nullable: true),
                    CriticalSeverityTextColor = table.Column<string>(type: "TEXT", nullable: true),
                    CriticalSeverityName = table.Column<string>(type: "TEXT", nullable: true),
                    HighSeverityBackgroundColor = table.Column<string>(type: "TEXT", nullable: true),
                    HighSeverityTextColor = table.Column<string>(type: "TEXT", nullable: true),
                    HighSeverityName = table.Column<string>(type: "TEXT", nullable: true),
                    MediumSeverityBackgroundColor = table.Column<string>(type: "TEXT", nullable: true),
                    MediumSeverityTextColor = table.Column<string>(type: "TEXT", nullable: true),
                    MediumSeverityName = table.Column<string>(type: "TEXT", nullable: true),
                    LowSeverityBackgroundColor = table.Column<string>(type: "TEXT", nullable: true),
                    LowSeverityTextColor = table.Column<string>(type: "TEXT", nullable: true),
                    LowSeverityName = table.Column<string>(type: "TEXT", nullable: true),
                    InformationalSeverityBackgroundColor = table.Column<string>(type: "TEXT", nullable: true),
                    InformationalSeverityTextColor = table.Column<string>(type: "TEXT", nullable: true),
                    InformationalSeverityName = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // This integer key is the TemplateId in ApplicationUserTemplate, whose rows
                    // cascade away together with the template.
                    table.PrimaryKey("PK_Templates", x => x.Id);
                });

            // Created before Transforms because Transforms.TextRewriteId refers to it. Its
            // PluginName, Synopsis, Description and Solution columns have the same names as
            // columns in Vulnerabilities.
            migrationBuilder.CreateTable(
                name: "TransformTextRewrites",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TextRewriteDescription = table.Column<string>(type: "TEXT", nullable: true),
                    TextRewriteNotes = table.Column<string>(type: "TEXT", nullable: true),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Updated = table.Column<DateTime>(type: "TEXT", nullable: false),
                    PluginName = table.Column<string>(type: "TEXT", nullable: true),
                    Synopsis = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    Solution = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // No foreign keys of its own; only Transforms points at this table.
                    table.PrimaryKey("PK_TransformTextRewrites", x => x.Id);
                });

            // Claims attached to a role. RoleId is required, so a claim cannot exist without a
            // role.
            migrationBuilder.CreateTable(
                name: "AspNetRoleClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    RoleId = table.Column<string>(type: "TEXT", nullable: false),
                    ClaimType = table.Column<string>(type: "TEXT", nullable: true),
                    ClaimValue = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Claims get their own autoincrement key, so one role can hold several claims
                    // with the same type and value.
                    table.PrimaryKey("PK_AspNetRoleClaims", x => x.Id);
                    // With cascade, deleting a role deletes all of its claims in the same
                    // statement, instead of the delete failing on the reference.
                    table.ForeignKey(
                        name: "FK_AspNetRoleClaims_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Claims attached to a user, built the same way as role claims but pointing at
            // AspNetUsers.
            migrationBuilder.CreateTable(
                name: "AspNetUserClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    UserId = table.Column<string>(type: "TEXT", nullable: false),
                    ClaimType = table.Column<string>(type: "TEXT", nullable: true),
                    ClaimValue = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // As with role claims, the schema allows a user to hold duplicate claims with
                    // the same type and value.
                    table.PrimaryKey("PK_AspNetUserClaims", x => x.Id);
                    // Deleting a user removes the user's claims. The same cascade appears on
                    // logins, role memberships, tokens, the licence and every favourite join
                    // table, so one user delete clears every row keyed to that user.
                    table.ForeignKey(
                        name: "FK_AspNetUserClaims_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // External logins are keyed by the provider and the provider's key for the account,
            // not by an autoincrement id.
            migrationBuilder.CreateTable(
                name: "AspNetUserLogins",
                columns: table => new
                {
                    LoginProvider = table.Column<string>(type: "TEXT", nullable: false),
                    ProviderKey = table.Column<string>(type: "TEXT", nullable: false),
                    ProviderDisplayName = table.Column<string>(type: "TEXT", nullable: true),
                    UserId = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Because LoginProvider and ProviderKey form the key, one external account can
                    // be linked to at most one user, and a second insert of the same pair fails.
                    // Lookups by user go through IX_AspNetUserLogins_UserId, since UserId is not
                    // part of this key.
                    table.PrimaryKey("PK_AspNetUserLogins", x => new { x.LoginProvider, x.ProviderKey });
                    // Deleting a user removes that user's external logins.
                    table.ForeignKey(
                        name: "FK_AspNetUserLogins_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A pure join table between users and roles, with no columns of its own.
            migrationBuilder.CreateTable(
                name: "AspNetUserRoles",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "TEXT", nullable: false),
                    RoleId = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The key starts with UserId, so it serves lookups of a user's roles and keeps
                    // each user and role pair unique. Finding the users in a role needs
                    // IX_AspNetUserRoles_RoleId, created below.
                    table.PrimaryKey("PK_AspNetUserRoles", x => new { x.UserId, x.RoleId });
                    // Deleting a role removes its memberships.
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a user removes all of that user's role memberships.
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Stored tokens, keyed by user, provider and token name.
            migrationBuilder.CreateTable(
                name: "AspNetUserTokens",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "TEXT", nullable: false),
                    LoginProvider = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The three-part key allows one Value per user, provider and name. A second
                    // insert with the same three parts fails.
                    table.PrimaryKey("PK_AspNetUserTokens", x => new { x.UserId, x.LoginProvider, x.Name });
                    // A user's tokens are deleted along with the user.
                    table.ForeignKey(
                        name: "FK_AspNetUserTokens_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Licences are the dependent side of the one-to-one link set up in DataContext.
            // ApplicationUserId is nullable, so a licence row can exist with no user.
            migrationBuilder.CreateTable(
                name: "Licenses",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    FileName = table.Column<string>(type: "TEXT", nullable: true),
                    ApplicationUserId = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Licence rows have their own autoincrement Id; only ApplicationUserId links a
                    // licence to a user.
                    table.PrimaryKey("PK_Licenses", x => x.Id);
                    // This cascade matches DeleteBehavior.Cascade in DataContext. A licence whose
                    // ApplicationUserId is null is not touched by any user delete.
                    table.ForeignKey(
                        name: "FK_Licenses_AspNetUsers_ApplicationUserId",
                        column: x => x.ApplicationUserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Join table for favourite exporters. EF Core names it and its columns by convention
            // from ApplicationUser.FavoriteExporters and Exporter.MadeFavoriteByUsers.
            migrationBuilder.CreateTable(
                name: "ApplicationUserExporter",
                columns: table => new
                {
                    FavoriteExportersId = table.Column<Guid>(type: "TEXT", nullable: false),
                    MadeFavoriteByUsersId = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The key starts with the exporter id, so it serves lookups of the users who
                    // chose an exporter. Lookups of one user's exporters use
                    // IX_ApplicationUserExporter_MadeFavoriteByUsersId.
                    table.PrimaryKey("PK_ApplicationUserExporter", x => new { x.FavoriteExportersId, x.MadeFavoriteByUsersId });
                    // Deleting a user clears that user's exporter favourites.
                    table.ForeignKey(
                        name: "FK_ApplicationUserExporter_AspNetUsers_MadeFavoriteByUsersId",
                        column: x => x.MadeFavoriteByUsersId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting an exporter removes its favourite rows. Together with the user
                    // cascade above, neither delete is blocked by existing favourites.
                    table.ForeignKey(
                        name: "FK_ApplicationUserExporter_Exporters_FavoriteExportersId",
                        column: x => x.FavoriteExportersId,
                        principalTable: "Exporters",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Created after Projects because ProjectId refers to it. PreviousAssessmentId is a
            // nullable integer with no foreign key, so nothing checks it against other assessment
            // rows.
            migrationBuilder.CreateTable(
                name: "Assessments",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Customer = table.Column<string>(type: "TEXT", nullable: true),
                    Scope = table.Column<string>(type: "TEXT", nullable: true),
                    Limitations = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    Status = table.Column<string>(type: "TEXT", nullable: true),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Updated = table.Column<DateTime>(type: "TEXT", nullable: false),
                    StartDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    EndDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    PreviousAssessmentId = table.Column<int>(type: "INTEGER", nullable: true),
                    ProjectId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Assessment ids autoincrement and are the target of Hosts.AssessmentId.
                    table.PrimaryKey("PK_Assessments", x => x.Id);
                    // Deleting a project deletes its assessments. Through Hosts and the tables
                    // below it, that also removes everything recorded for those assessments.
                    table.ForeignKey(
                        name: "FK_Assessments_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Join table for favourite templates. EF Core takes its name and column names by
            // convention from the one-sided mapping in DataContext.
            migrationBuilder.CreateTable(
                name: "ApplicationUserTemplate",
                columns: table => new
                {
                    MadeFavoriteByUsersId = table.Column<string>(type: "TEXT", nullable: false),
                    TemplateId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The key starts with the user id, so it serves lookups of one user's
                    // favourite templates. IX_ApplicationUserTemplate_TemplateId serves lookups by
                    // template.
                    table.PrimaryKey("PK_ApplicationUserTemplate", x => new { x.MadeFavoriteByUsersId, x.TemplateId });
                    // Deleting a user removes only that user's template links.
                    table.ForeignKey(
                        name: "FK_ApplicationUserTemplate_AspNetUsers_MadeFavoriteByUsersId",
                        column: x => x.MadeFavoriteByUsersId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a template removes only its favourite links, not the users.
                    table.ForeignKey(
                        name: "FK_ApplicationUserTemplate_Templates_TemplateId",
                        column: x => x.TemplateId,
                        principalTable: "Templates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A transform refers to at most one text rewrite. It is linked to projects only
            // through ProjectTransform, so one transform can serve many projects.
            migrationBuilder.CreateTable(
                name: "Transforms",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    OutputPluginId = table.Column<string>(type: "TEXT", nullable: true),
                    OutputPluginIdIsNew = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsTemporary = table.Column<bool>(type: "INTEGER", nullable: false),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Updated = table.Column<DateTime>(type: "TEXT", nullable: false),
                    TextRewriteId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Transform ids are referenced by ProjectTransform, ProjectTransformLogs and
                    // TransformInputs, all created after this table.
                    table.PrimaryKey("PK_Transforms", x => x.Id);
                    // SetNull matches DataContext. Deleting a text rewrite sets TextRewriteId to
                    // null on the transforms that use it, and those transforms stay in place.
                    table.ForeignKey(
                        name: "FK_Transforms_TransformTextRewrites_TextRewriteId",
                        column: x => x.TextRewriteId,
                        principalTable: "TransformTextRewrites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Each host belongs to one assessment. IpSortValue is a non-null INTEGER that takes
            // the Host getter's value when EF Core saves the row, so SQL can order hosts by
            // address as a number. An IPv6 or unparsable Ip is stored as 0.
            migrationBuilder.CreateTable(
                name: "Hosts",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Ip = table.Column<string>(type: "TEXT", nullable: true),
                    IpSortValue = table.Column<long>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    OperatingSystem = table.Column<string>(type: "TEXT", nullable: true),
                    Fqdn = table.Column<string>(type: "TEXT", nullable: true),
                    NetbiosName = table.Column<string>(type: "TEXT", nullable: true),
                    MacAddress = table.Column<string>(type: "TEXT", nullable: true),
                    SystemType = table.Column<string>(type: "TEXT", nullable: true),
                    Tags = table.Column<string>(type: "TEXT", nullable: true),
                    HostScanStart = table.Column<string>(type: "TEXT", nullable: true),
                    HostScanEnd = table.Column<string>(type: "TEXT", nullable: true),
                    AssessmentId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Host ids are the target of HostId in Vulnerabilities and in both report
                    // tables.
                    table.PrimaryKey("PK_Hosts", x => x.Id);
                    // The cascade from Assessments continues the delete chain. Removing an
                    // assessment removes its hosts, and each host removal cascades into
                    // Vulnerabilities, ReportQueryData and ReportQueryDataFullTable.
                    table.ForeignKey(
                        name: "FK_Hosts_Assessments_AssessmentId",
                        column: x => x.AssessmentId,
                        principalTable: "Assessments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Join table for the many-to-many between projects and transforms. EF Core names it by
            // convention from the navigation names.
            migrationBuilder.CreateTable(
                name: "ProjectTransform",
                columns: table => new
                {
                    ProjectsId = table.Column<int>(type: "INTEGER", nullable: false),
                    TransformsId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The key starts with ProjectsId, so it serves listing a project's transforms.
                    // IX_ProjectTransform_TransformsId covers the reverse direction.
                    table.PrimaryKey("PK_ProjectTransform", x => new { x.ProjectsId, x.TransformsId });
                    // Deleting a project removes only its link rows; the transforms themselves
                    // stay.
                    table.ForeignKey(
                        name: "FK_ProjectTransform_Projects_ProjectsId",
                        column: x => x.ProjectsId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a transform likewise removes only its link rows; the projects stay.
                    table.ForeignKey(
                        name: "FK_ProjectTransform_Transforms_TransformsId",
                        column: x => x.TransformsId,
                        principalTable: "Transforms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Log rows for transform runs. RunId is a Guid with no index or key of its own, so
            // entries of one run are tied together only by having equal values.
            migrationBuilder.CreateTable(
                name: "ProjectTransformLogs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    RunId = table.Column<Guid>(type: "TEXT", nullable: false),
                    TransformId = table.Column<int>(type: "INTEGER", nullable: false),
                    ProjectId = table.Column<int>(type: "INTEGER", nullable: false),
                    LogType = table.Column<int>(type: "INTEGER", nullable: false),
                    RunStage = table.Column<int>(type: "INTEGER", nullable: false),
                    Message = table.Column<string>(type: "TEXT", nullable: true),
                    TimeStamp = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // LogType and RunStage are required integers and TimeStamp is a required
                    // DateTime, so every log row must set all three.
                    table.PrimaryKey("PK_ProjectTransformLogs", x => x.Id);
                    // Deleting a project deletes its log rows.
                    table.ForeignKey(
                        name: "FK_ProjectTransformLogs_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a transform deletes its log rows as well.
                    table.ForeignKey(
                        name: "FK_ProjectTransformLogs_Transforms_TransformId",
                        column: x => x.TransformId,
                        principalTable: "Transforms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Inputs of a transform, with IsRequired stored as INTEGER 0 or 1. The schema does not
            // make PluginId unique per transform, so the same id can appear twice.
            migrationBuilder.CreateTable(
                name: "TransformInputs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PluginId = table.Column<string>(type: "TEXT", nullable: true),
                    IsRequired = table.Column<bool>(type: "INTEGER", nullable: false),
                    TransformId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TransformInputs", x => x.Id);
                    // Inputs are deleted along with their transform.
                    table.ForeignKey(
                        name: "FK_TransformInputs_Transforms_TransformId",
                        column: x => x.TransformId,
                        principalTable: "Transforms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Repeats every vulnerability column of Vulnerabilities and adds host columns such as
            // HostName, Ip and IpSortValue. Each row therefore carries both a finding's fields and
            // its host's fields in one place.
            migrationBuilder.CreateTable(
                name: "ReportQueryData",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PluginId = table.Column<string>(type: "TEXT", nullable: true),
                    PluginName = table.Column<string>(type: "TEXT", nullable: true),
                    PluginFamily = table.Column<string>(type: "TEXT", nullable: true),
                    PluginType = table.Column<string>(type: "TEXT", nullable: true),
                    PluginVersion = table.Column<string>(type: "TEXT", nullable: true),
                    PluginOutput = table.Column<string>(type: "TEXT", nullable: true),
                    PluginPublicationDate = table.Column<string>(type: "TEXT", nullable: true),
                    PluginModificationDate = table.Column<string>(type: "TEXT", nullable: true),
                    Port = table.Column<int>(type: "INTEGER", nullable: false),
                    Protocol = table.Column<string>(type: "TEXT", nullable: true),
                    ServiceName = table.Column<string>(type: "TEXT", nullable: true),
                    Severity = table.Column<string>(type: "TEXT", nullable: true),
                    SeverityNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    Solution = table.Column<string>(type: "TEXT", nullable: true),
                    Synopsis = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    Tags = table.Column<string>(type: "TEXT", nullable: true),
                    ScanTool = table.Column<string>(type: "TEXT", nullable: true),
                    RiskFactor = table.Column<string>(type: "TEXT", nullable: true),
                    VulnerabilityPublicationDate = table.Column<string>(type: "TEXT", nullable: true),
                    PatchPublicationDate = table.Column<string>(type: "TEXT", nullable: true),
                    MoreInformation = table.Column<string>(type: "TEXT", nullable: true),
                    Cpe = table.Column<string>(type: "TEXT", nullable: true),
                    Cvss2BaseScore = table.Column<decimal>(type: "TEXT", nullable: false),
                    Cvss2TemporalScore = table.Column<decimal>(type: "TEXT", nullable: false),
                    Cvss2Vector = table.Column<string>(type: "TEXT", nullable: true),
                    Cvss2TemporalVector = table.Column<string>(type: "TEXT", nullable: true),
                    Cvss3BaseScore = table.Column<decimal>(type: "TEXT", nullable: false),
                    Cvss3TemporalScore = table.Column<decimal>(type: "TEXT", nullable: false),
                    Cvss3Vector = table.Column<string>(type: "TEXT", nullable: true),
                    Cvss3TemporalVector = table.Column<string>(type: "TEXT", nullable: true),
                    VprScore = table.Column<decimal>(type: "TEXT", nullable: false),
                    StigSeverity = table.Column<string>(type: "TEXT", nullable: true),
                    CveNumbers = table.Column<string>(type: "TEXT", nullable: true),
                    BidNumbers = table.Column<string>(type: "TEXT", nullable: true),
                    OsvdbNumbers = table.Column<string>(type: "TEXT", nullable: true),
                    InTheNews = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceInfo = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceResult = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceActualValue = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceCheckName = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceCheckId = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceAuditFile = table.Column<string>(type: "TEXT", nullable: true),
                    CompliancePolicyValue = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceSolution = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceReference = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceMoreInformation = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitAvailable = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitabilityEase = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitedByNessus = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitedByMalware = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitFrameworkCore = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitFrameworkMetasploit = table.Column<string>(type: "TEXT", nullable: true),
                    MetasploitName = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitFrameworkCanvas = table.Column<string>(type: "TEXT", nullable: true),
                    CanvasPackage = table.Column<string>(type: "TEXT", nullable: true),
                    Path = table.Column<string>(type: "TEXT", nullable: true),
                    Location = table.Column<string>(type: "TEXT", nullable: true),
                    Request = table.Column<string>(type: "TEXT", nullable: true),
                    Response = table.Column<string>(type: "TEXT", nullable: true),
                    ResponseDisplay = table.Column<string>(type: "TEXT", nullable: true),
                    IssueType = table.Column<int>(type: "INTEGER", nullable: false),
                    IssueName = table.Column<string>(type: "TEXT", nullable: true),
                    IssueBackground = table.Column<string>(type: "TEXT", nullable: true),
                    IssueDetail = table.Column<string>(type: "TEXT", nullable: true),
                    RemediationBackground = table.Column<string>(type: "TEXT", nullable: true),
                    RemediationDetail = table.Column<string>(type: "TEXT", nullable: true),
                    SerialNumber = table.Column<string>(type: "TEXT", nullable: true),
                    Confidence = table.Column<string>(type: "TEXT", nullable: true),
                    VulnerabilityClassifications = table.Column<string>(type: "TEXT", nullable: true),
                    HostId = table.Column<int>(type: "INTEGER", nullable: false),
                    HostName = table.Column<string>(type: "TEXT", nullable: true),
                    Ip = table.Column<string>(type: "TEXT", nullable: true),
                    IpSortValue = table.Column<long>(type: "INTEGER", nullable: false),
                    Fqdn = table.Column<string>(type: "TEXT", nullable: true),
                    NetbiosName = table.Column<string>(type: "TEXT", nullable: true),
                    OperatingSystem = table.Column<string>(type: "TEXT", nullable: true),
                    SystemType = table.Column<string>(type: "TEXT", nullable: true),
                    MacAddress = table.Column<string>(type: "TEXT", nullable: true),
                    HostDescription = table.Column<string>(type: "TEXT", nullable: true),
                    HostNotes = table.Column<string>(type: "TEXT", nullable: true),
                    HostTags = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Its autoincrement Id is separate from Vulnerabilities ids, so the schema
                    // ties no row here to a particular vulnerability row.
                    table.PrimaryKey("PK_ReportQueryData", x => x.Id);
                    // Only HostId is linked to Hosts. The other host columns are plain values that
                    // the schema does not keep in step with the Hosts row. Deleting the host
                    // deletes these rows.
                    table.ForeignKey(
                        name: "FK_ReportQueryData_Hosts_HostId",
                        column: x => x.HostId,
                        principalTable: "Hosts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Has exactly the same columns, key and host link as ReportQueryData. A column change
            // therefore has to be made in both report tables and in Vulnerabilities to keep all
            // three aligned.
            migrationBuilder.CreateTable(
                name: "ReportQueryDataFullTable",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PluginId = table.Column<string>(type: "TEXT", nullable: true),
                    PluginName = table.Column<string>(type: "TEXT", nullable: true),
                    PluginFamily = table.Column<string>(type: "TEXT", nullable: true),
                    PluginType = table.Column<string>(type: "TEXT", nullable: true),
                    PluginVersion = table.Column<string>(type: "TEXT", nullable: true),
                    PluginOutput = table.Column<string>(type: "TEXT", nullable: true),
                    PluginPublicationDate = table.Column<string>(type: "TEXT", nullable: true),
                    PluginModificationDate = table.Column<string>(type: "TEXT", nullable: true),
                    Port = table.Column<int>(type: "INTEGER", nullable: false),
                    Protocol = table.Column<string>(type: "TEXT", nullable: true),
                    ServiceName = table.Column<string>(type: "TEXT", nullable: true),
                    Severity = table.Column<string>(type: "TEXT", nullable: true),
                    SeverityNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    Solution = table.Column<string>(type: "TEXT", nullable: true),
                    Synopsis = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    Tags = table.Column<string>(type: "TEXT", nullable: true),
                    ScanTool = table.Column<string>(type: "TEXT", nullable: true),
                    RiskFactor = table.Column<string>(type: "TEXT", nullable: true),
                    VulnerabilityPublicationDate = table.Column<string>(type: "TEXT", nullable: true),
                    PatchPublicationDate = table.Column<string>(type: "TEXT", nullable: true),
                    MoreInformation = table.Column<string>(type: "TEXT", nullable: true),
                    Cpe = table.Column<string>(type: "TEXT", nullable: true),
                    Cvss2BaseScore = table.Column<decimal>(type: "TEXT", nullable: false),
                    Cvss2TemporalScore = table.Column<decimal>(type: "TEXT", nullable: false),
                    Cvss2Vector = table.Column<string>(type: "TEXT", nullable: true),
                    Cvss2TemporalVector = table.Column<string>(type: "TEXT", nullable: true),
                    Cvss3BaseScore = table.Column<decimal>(type: "TEXT", nullable: false),
                    Cvss3TemporalScore = table.Column<decimal>(type: "TEXT", nullable: false),
                    Cvss3Vector = table.Column<string>(type: "TEXT", nullable: true),
                    Cvss3TemporalVector = table.Column<string>(type: "TEXT", nullable: true),
                    VprScore = table.Column<decimal>(type: "TEXT", nullable: false),
                    StigSeverity = table.Column<string>(type: "TEXT", nullable: true),
                    CveNumbers = table.Column<string>(type: "TEXT", nullable: true),
                    BidNumbers = table.Column<string>(type: "TEXT", nullable: true),
                    OsvdbNumbers = table.Column<string>(type: "TEXT", nullable: true),
                    InTheNews = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceInfo = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceResult = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceActualValue = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceCheckName = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceCheckId = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceAuditFile = table.Column<string>(type: "TEXT", nullable: true),
                    CompliancePolicyValue = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceSolution = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceReference = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceMoreInformation = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitAvailable = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitabilityEase = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitedByNessus = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitedByMalware = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitFrameworkCore = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitFrameworkMetasploit = table.Column<string>(type: "TEXT", nullable: true),
                    MetasploitName = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitFrameworkCanvas = table.Column<string>(type: "TEXT", nullable: true),
                    CanvasPackage = table.Column<string>(type: "TEXT", nullable: true),
                    Path = table.Column<string>(type: "TEXT", nullable: true),
                    Location = table.Column<string>(type: "TEXT", nullable: true),
                    Request = table.Column<string>(type: "TEXT", nullable: true),
                    Response = table.Column<string>(type: "TEXT", nullable: true),
                    ResponseDisplay = table.Column<string>(type: "TEXT", nullable: true),
                    IssueType = table.Column<int>(type: "INTEGER", nullable: false),
                    IssueName = table.Column<string>(type: "TEXT", nullable: true),
                    IssueBackground = table.Column<string>(type: "TEXT", nullable: true),
                    IssueDetail = table.Column<string>(type: "TEXT", nullable: true),
                    RemediationBackground = table.Column<string>(type: "TEXT", nullable: true),
                    RemediationDetail = table.Column<string>(type: "TEXT", nullable: true),
                    SerialNumber = table.Column<string>(type: "TEXT", nullable: true),
                    Confidence = table.Column<string>(type: "TEXT", nullable: true),
                    VulnerabilityClassifications = table.Column<string>(type: "TEXT", nullable: true),
                    HostId = table.Column<int>(type: "INTEGER", nullable: false),
                    HostName = table.Column<string>(type: "TEXT", nullable: true),
                    Ip = table.Column<string>(type: "TEXT", nullable: true),
                    IpSortValue = table.Column<long>(type: "INTEGER", nullable: false),
                    Fqdn = table.Column<string>(type: "TEXT", nullable: true),
                    NetbiosName = table.Column<string>(type: "TEXT", nullable: true),
                    OperatingSystem = table.Column<string>(type: "TEXT", nullable: true),
                    SystemType = table.Column<string>(type: "TEXT", nullable: true),
                    MacAddress = table.Column<string>(type: "TEXT", nullable: true),
                    HostDescription = table.Column<string>(type: "TEXT", nullable: true),
                    HostNotes = table.Column<string>(type: "TEXT", nullable: true),
                    HostTags = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Like ReportQueryData, it keys on its own autoincrement Id and not on any
                    // vulnerability id.
                    table.PrimaryKey("PK_ReportQueryDataFullTable", x => x.Id);
                    // Cascades on HostId like ReportQueryData, so both report tables lose a host's
                    // rows when that host is deleted.
                    table.ForeignKey(
                        name: "FK_ReportQueryDataFullTable_Hosts_HostId",
                        column: x => x.HostId,
                        principalTable: "Hosts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Findings per host. Score columns such as Cvss3BaseScore and VprScore are decimals
            // stored as TEXT, so raw SQL compares them as strings: ORDER BY Cvss3BaseScore puts
            // 10.0 before 9.8. Port, SeverityNumber and IssueType are non-null integers, so every
            // row needs a value for each.
            migrationBuilder.CreateTable(
                name: "Vulnerabilities",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    HostId = table.Column<int>(type: "INTEGER", nullable: false),
                    PluginId = table.Column<string>(type: "TEXT", nullable: true),
                    PluginName = table.Column<string>(type: "TEXT", nullable: true),
                    PluginFamily = table.Column<string>(type: "TEXT", nullable: true),
                    PluginType = table.Column<string>(type: "TEXT", nullable: true),
                    PluginVersion = table.Column<string>(type: "TEXT", nullable: true),
                    PluginOutput = table.Column<string>(type: "TEXT", nullable: true),
                    PluginPublicationDate = table.Column<string>(type: "TEXT", nullable: true),
                    PluginModificationDate = table.Column<string>(type: "TEXT", nullable: true),
                    Port = table.Column<int>(type: "INTEGER", nullable: false),
                    Protocol = table.Column<string>(type: "TEXT", nullable: true),
                    ServiceName = table.Column<string>(type: "TEXT", nullable: true),
                    Severity = table.Column<string>(type: "TEXT", nullable: true),
                    SeverityNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    Solution = table.Column<string>(type: "TEXT", nullable: true),
                    Synopsis = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    Tags = table.Column<string>(type: "TEXT", nullable: true),
                    ScanTool = table.Column<string>(type: "TEXT", nullable: true),
                    RiskFactor = table.Column<string>(type: "TEXT", nullable: true),
                    VulnerabilityPublicationDate = table.Column<string>(type: "TEXT", nullable: true),
                    PatchPublicationDate = table.Column<string>(type: "TEXT", nullable: true),
                    MoreInformation = table.Column<string>(type: "TEXT", nullable: true),
                    Cpe = table.Column<string>(type: "TEXT", nullable: true),
                    Cvss2BaseScore = table.Column<decimal>(type: "TEXT", nullable: false),
                    Cvss2TemporalScore = table.Column<decimal>(type: "TEXT", nullable: false),
                    Cvss2Vector = table.Column<string>(type: "TEXT", nullable: true),
                    Cvss2TemporalVector = table.Column<string>(type: "TEXT", nullable: true),
                    Cvss3BaseScore = table.Column<decimal>(type: "TEXT", nullable: false),
                    Cvss3TemporalScore = table.Column<decimal>(type: "TEXT", nullable: false),
                    Cvss3Vector = table.Column<string>(type: "TEXT", nullable: true),
                    Cvss3TemporalVector = table.Column<string>(type: "TEXT", nullable: true),
                    VprScore = table.Column<decimal>(type: "TEXT", nullable: false),
                    StigSeverity = table.Column<string>(type: "TEXT", nullable: true),
                    CveNumbers = table.Column<string>(type: "TEXT", nullable: true),
                    BidNumbers = table.Column<string>(type: "TEXT", nullable: true),
                    OsvdbNumbers = table.Column<string>(type: "TEXT", nullable: true),
                    InTheNews = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceInfo = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceResult = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceActualValue = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceCheckName = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceCheckId = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceAuditFile = table.Column<string>(type: "TEXT", nullable: true),
                    CompliancePolicyValue = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceSolution = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceReference = table.Column<string>(type: "TEXT", nullable: true),
                    ComplianceMoreInformation = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitAvailable = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitabilityEase = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitedByNessus = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitedByMalware = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitFrameworkCore = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitFrameworkMetasploit = table.Column<string>(type: "TEXT", nullable: true),
                    MetasploitName = table.Column<string>(type: "TEXT", nullable: true),
                    ExploitFrameworkCanvas = table.Column<string>(type: "TEXT", nullable: true),
                    CanvasPackage = table.Column<string>(type: "TEXT", nullable: true),
                    Path = table.Column<string>(type: "TEXT", nullable: true),
                    Location = table.Column<string>(type: "TEXT", nullable: true),
                    Request = table.Column<string>(type: "TEXT", nullable: true),
                    Response = table.Column<string>(type: "TEXT", nullable: true),
                    ResponseDisplay = table.Column<string>(type: "TEXT", nullable: true),
                    IssueType = table.Column<int>(type: "INTEGER", nullable: false),
                    IssueName = table.Column<string>(type: "TEXT", nullable: true),
                    IssueBackground = table.Column<string>(type: "TEXT", nullable: true),
                    IssueDetail = table.Column<string>(type: "TEXT", nullable: true),
                    RemediationBackground = table.Column<string>(type: "TEXT", nullable: true),
                    RemediationDetail = table.Column<string>(type: "TEXT", nullable: true),
                    SerialNumber = table.Column<string>(type: "TEXT", nullable: true),
                    Confidence = table.Column<string>(type: "TEXT", nullable: true),
                    VulnerabilityClassifications = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // HostId is required, so a vulnerability cannot exist without a host.
                    table.PrimaryKey("PK_Vulnerabilities", x => x.Id);
                    // Deleting a host deletes its vulnerabilities in the same statement.
                    table.ForeignKey(
                        name: "FK_Vulnerabilities_Hosts_HostId",
                        column: x => x.HostId,
                        principalTable: "Hosts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Serves lookups of one user's favourite exporters, which the key, starting with the
            // exporter id, cannot serve.
            migrationBuilder.CreateIndex(
                name: "IX_ApplicationUserExporter_MadeFavoriteByUsersId",
                table: "ApplicationUserExporter",
                column: "MadeFavoriteByUsersId");

            // Serves lookups of the users who chose a given template, since the key starts with
            // the user id.
            migrationBuilder.CreateIndex(
                name: "IX_ApplicationUserTemplate_TemplateId",
                table: "ApplicationUserTemplate",
                column: "TemplateId");

            // Serves loading a role's claims and lets the cascade from AspNetRoles find claim rows
            // by RoleId.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetRoleClaims_RoleId",
                table: "AspNetRoleClaims",
                column: "RoleId");

            // Unique on the normalized name, so two roles with the same normalized name cannot
            // both be stored. SQLite still allows several rows with a null NormalizedName under a
            // unique index.
            migrationBuilder.CreateIndex(
                name: "RoleNameIndex",
                table: "AspNetRoles",
                column: "NormalizedName",
                unique: true);

            // Serves finding a user's claims and the cascade from AspNetUsers.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserClaims_UserId",
                table: "AspNetUserClaims",
                column: "UserId");

            // Needed because UserId is not part of the login key. Without it, listing a user's
            // logins or cascading a user delete scans the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserLogins_UserId",
                table: "AspNetUserLogins",
                column: "UserId");

            // Serves lookups of the users who hold a role, and the cascade from AspNetRoles.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserRoles_RoleId",
                table: "AspNetUserRoles",
                column: "RoleId");

            // Not unique, which matches the shared-email case noted on AspNetUsers. Lookups by
            // normalized email use it.
            migrationBuilder.CreateIndex(
                name: "EmailIndex",
                table: "AspNetUsers",
                column: "NormalizedEmail");

            // Unique, so inserting a second user with the same normalized user name fails. Several
            // users with a null NormalizedUserName are still allowed, because SQLite treats nulls
            // as distinct in a unique index.
            migrationBuilder.CreateIndex(
                name: "UserNameIndex",
                table: "AspNetUsers",
                column: "NormalizedUserName",
                unique: true);

            // Serves loading a project's assessments and the project cascade.
            migrationBuilder.CreateIndex(
                name: "IX_Assessments_ProjectId",
                table: "Assessments",
                column: "ProjectId");

            // Serves loading an assessment's hosts and the assessment cascade.
            migrationBuilder.CreateIndex(
                name: "IX_Hosts_AssessmentId",
                table: "Hosts",
                column: "AssessmentId");

            // This unique index makes the licence link one-to-one in the database. A second
            // licence for the same user fails, while any number of licences with a null
            // ApplicationUserId are allowed.
            migrationBuilder.CreateIndex(
                name: "IX_Licenses_ApplicationUserId",
                table: "Licenses",
                column: "ApplicationUserId",
                unique: true);

            // Serves the reverse lookup for ProjectTransform: the projects that use a given
            // transform.
            migrationBuilder.CreateIndex(
                name: "IX_ProjectTransform_TransformsId",
                table: "ProjectTransform",
                column: "TransformsId");

            // Lets the project cascade find its log rows.
            migrationBuilder.CreateIndex(
                name: "IX_ProjectTransformLogs_ProjectId",
                table: "ProjectTransformLogs",
                column: "ProjectId");

            // Lets the transform cascade find its log rows.
            migrationBuilder.CreateIndex(
                name: "IX_ProjectTransformLogs_TransformId",
                table: "ProjectTransformLogs",
                column: "TransformId");

            // Serves host lookups and the host cascade for ReportQueryData.
            migrationBuilder.CreateIndex(
                name: "IX_ReportQueryData_HostId",
                table: "ReportQueryData",
                column: "HostId");

            // Serves the same lookups and cascade for the full report table.
            migrationBuilder.CreateIndex(
                name: "IX_ReportQueryDataFullTable_HostId",
                table: "ReportQueryDataFullTable",
                column: "HostId");

            // Serves loading a transform's inputs and the transform cascade.
            migrationBuilder.CreateIndex(
                name: "IX_TransformInputs_TransformId",
                table: "TransformInputs",
                column: "TransformId");

            // Lets the SetNull delete of a text rewrite find the transforms that point at it.
            migrationBuilder.CreateIndex(
                name: "IX_Transforms_TextRewriteId",
                table: "Transforms",
                column: "TextRewriteId");

            // Serves loading a host's vulnerabilities and the host cascade.
            migrationBuilder.CreateIndex(
                name: "IX_Vulnerabilities_HostId",
                table: "Vulnerabilities",
                column: "HostId");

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

            // Serves lookups of one user's favourite importers, since the key starts with the
            // importer id.
            migrationBuilder.CreateIndex(
                name: "IX_ApplicationUserImporter_MadeFavoriteByUsersId",
                table: "ApplicationUserImporter",
                column: "MadeFavoriteByUsersId");
        }
    }
}
