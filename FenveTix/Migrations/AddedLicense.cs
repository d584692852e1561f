/*
 * Moves the SQLite schema behind DataContext forward one step and back again. Up renames two
 * columns on each of the two report tables and adds the same set of finding columns to both. It
 * then gives AspNetUsers an optional LicenseId, creates a Licenses table, and adds indexes and
 * foreign keys for HostId and LicenseId. Down undoes those steps in reverse, removing each
 * constraint before the table or column it depends on. BuildTargetModel only builds an in-memory
 * description of the whole entity model as it stands once Up has run, which EF Core exposes as
 * this migration's target model.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CS8618, CS8601, CS1591 // Ignore warnings
namespace FenveTix.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to DataContext, so it only runs when migrating
    /// that context. The Migration attribute supplies the ID string. Migrations for a context are
    /// applied in ascending order of their IDs, and after Up succeeds the ID is written to the
    /// migrations history table so the step is not applied twice. Changing the ID string would make
    /// a database that already ran this step look as if it had not, and the runner would try to add
    /// the same columns again.
    /// </summary>
    [DbContext(typeof(DataContext))]
    [Migration("20220430182551_AddedLicense")]
    public class AddedLicense : Migration
    {
        /// <summary>
        /// The steps run top to bottom, and several depend on earlier ones. LicenseId must be added
        /// to AspNetUsers before it is indexed or used in a foreign key. Licenses must be created
        /// before the foreign key that points at it. The two renames at the top touch only names
        /// that none of the later calls add, so they could move without clashing. HostId and the
        /// Hosts table are used here but never created, so both must already exist when Up runs.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // RenameColumn takes, in order, the current column name, the table, the new name and a
            // schema, and null for the schema means the default one. A rename keeps every stored
            // value under the new name, and this call changes no column type. For example, a row
            // whose VulnerabilityId held 2 reads IssueType 2 once Up has run.
            migrationBuilder.RenameColumn("VulnerabilityId", "ReportQueryDataFullTable", "IssueType", null);
            // The old description column is renamed rather than dropped, so its existing text
            // survives under VulnerabilityPublicationDate. A separate Description column is added
            // further down with no default, so Description is null on every row that existed
            // before Up ran, even where the old description column held text.
            migrationBuilder.RenameColumn("VulnerabilityDescription", "ReportQueryDataFullTable", "VulnerabilityPublicationDate", null);
            // The same two renames repeat on ReportQueryData. BuildTargetModel lists identical
            // column sets for ReportQueryData and ReportQueryDataFullTable, so both tables have to
            // receive the same renames to stay in step with their entities.
            migrationBuilder.RenameColumn("VulnerabilityId", "ReportQueryData", "IssueType", null);
            migrationBuilder.RenameColumn("VulnerabilityDescription", "ReportQueryData", "VulnerabilityPublicationDate", null);
            // After the name and table, AddColumn's positional arguments are: store type, unicode,
            // max length, row version, schema, nullable, default value, default SQL, computed SQL,
            // fixed length, comment, collation, precision, scale and stored. Here the store type
            // is TEXT and nullable is true with no default, so the column accepts null, and every
            // row already in the table gets NULL for it.
            migrationBuilder.AddColumn<string>("BidNumbers", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("CanvasPackage", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // The Compliance-prefixed columns follow the same nullable TEXT pattern as BidNumbers.
            // A row that carries no compliance data simply leaves all of them null, and the
            // database imposes no length or format on what is stored.
            migrationBuilder.AddColumn<string>("ComplianceActualValue", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ComplianceAuditFile", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ComplianceCheckId", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ComplianceCheckName", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ComplianceInfo", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ComplianceMoreInformation", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("CompliancePolicyValue", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ComplianceReference", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ComplianceResult", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ComplianceSolution", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // Confidence is stored as free text rather than as a number, so any ordering or
            // filtering on it happens on strings: in SQLite's default text comparison, "10" sorts
            // before "9".
            migrationBuilder.AddColumn<string>("Confidence", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Cpe", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("CveNumbers", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // Score columns differ from the text columns: they are REAL with nullable false and a
            // default of 0.0. Adding a NOT NULL column to a table that already has rows needs a
            // value for those rows, and the default supplies it. With 500 existing rows, each of
            // them reads Cvss2BaseScore 0.0 afterwards. That is the same value a row with a real
            // score of zero would hold, so the two cases look alike.
            migrationBuilder.AddColumn<double>("Cvss2BaseScore", "ReportQueryDataFullTable", "REAL", null, null, false, null, false, 0.0, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<double>("Cvss2TemporalScore", "ReportQueryDataFullTable", "REAL", null, null, false, null, false, 0.0, null, null, null, null, null, null, null, null);
            // The vector columns stay nullable TEXT even though the matching score columns beside
            // them are non-null REAL. A pre-existing row therefore ends up with a null vector next
            // to a 0.0 score.
            migrationBuilder.AddColumn<string>("Cvss2TemporalVector", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Cvss2Vector", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // The Cvss3 score pair repeats the Cvss2 pattern. The columns are non-null REAL with a
            // 0.0 default, so rows that predate the column read 0.0, not null.
            migrationBuilder.AddColumn<double>("Cvss3BaseScore", "ReportQueryDataFullTable", "REAL", null, null, false, null, false, 0.0, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<double>("Cvss3TemporalScore", "ReportQueryDataFullTable", "REAL", null, null, false, null, false, 0.0, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Cvss3TemporalVector", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Cvss3Vector", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // This Description column is new, not the renamed one. Existing rows get NULL here,
            // while their old description text now sits in VulnerabilityPublicationDate, as the
            // rename above shows.
            migrationBuilder.AddColumn<string>("Description", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // The exploit-related columns that follow are nullable TEXT, not INTEGER. The database
            // therefore places no yes/no constraint on them, and whatever string is written is
            // stored verbatim.
            migrationBuilder.AddColumn<string>("ExploitAvailable", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ExploitFrameworkCanvas", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ExploitFrameworkCore", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ExploitFrameworkMetasploit", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ExploitabilityEase", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ExploitedByMalware", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ExploitedByNessus", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("InTheNews", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("IssueBackground", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // IssueDetail and IssueName are new TEXT columns, separate from the renamed IssueType
            // column, which keeps the values of the former VulnerabilityId.
            migrationBuilder.AddColumn<string>("IssueDetail", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("IssueName", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Location", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("MetasploitName", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("MoreInformation", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Notes", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("OsvdbNumbers", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // The columns named as dates (PatchPublicationDate here, and the plugin dates below)
            // are plain string columns in the model, not DateTime. EF Core performs no date
            // conversion on them, and any sorting on them compares text.
            migrationBuilder.AddColumn<string>("PatchPublicationDate", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // Path and Location are ordinary nullable TEXT columns. Nothing here links them to any
            // other table.
            migrationBuilder.AddColumn<string>("Path", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("PluginFamily", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("PluginModificationDate", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("PluginPublicationDate", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("PluginType", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("PluginVersion", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("RemediationBackground", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("RemediationDetail", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // Request, Response and ResponseDisplay are unbounded nullable TEXT, since no max
            // length is passed. SQLite stores each value at whatever length it is written.
            migrationBuilder.AddColumn<string>("Request", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Response", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ResponseDisplay", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("RiskFactor", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ScanTool", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // SerialNumber on the report tables is TEXT, whereas the SerialNumber column created
            // in Licenses below is a non-null INTEGER. They are unrelated columns that share a
            // name, and no key joins them.
            migrationBuilder.AddColumn<string>("SerialNumber", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Solution", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("StigSeverity", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Synopsis", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // VprScore uses the same non-null REAL with 0.0 default as the CVSS scores, so older
            // rows read 0.0 here too.
            migrationBuilder.AddColumn<double>("VprScore", "ReportQueryDataFullTable", "REAL", null, null, false, null, false, 0.0, null, null, null, null, null, null, null, null);
            // VulnerabilityClassifications closes the run of columns for ReportQueryDataFullTable.
            // The block below adds the same names, store types and nullability to ReportQueryData
            // in the same order.
            migrationBuilder.AddColumn<string>("VulnerabilityClassifications", "ReportQueryDataFullTable", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // This second block mirrors the first one column for column, for ReportQueryData. If a
            // column is edited in only one block, that table stops matching its entity in
            // BuildTargetModel, which lists the same columns for both.
            migrationBuilder.AddColumn<string>("BidNumbers", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("CanvasPackage", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ComplianceActualValue", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ComplianceAuditFile", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ComplianceCheckId", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ComplianceCheckName", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ComplianceInfo", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ComplianceMoreInformation", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("CompliancePolicyValue", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ComplianceReference", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ComplianceResult", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ComplianceSolution", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Confidence", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Cpe", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("CveNumbers", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // As on the other table, the Cvss2 scores on ReportQueryData are non-null REAL
            // defaulting to 0.0, so rows present before Up read 0.0.
            migrationBuilder.AddColumn<double>("Cvss2BaseScore", "ReportQueryData", "REAL", null, null, false, null, false, 0.0, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<double>("Cvss2TemporalScore", "ReportQueryData", "REAL", null, null, false, null, false, 0.0, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Cvss2TemporalVector", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Cvss2Vector", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // The Cvss3 score pair on ReportQueryData follows the same default-0.0 rule as the
            // Cvss2 pair above.
            migrationBuilder.AddColumn<double>("Cvss3BaseScore", "ReportQueryData", "REAL", null, null, false, null, false, 0.0, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<double>("Cvss3TemporalScore", "ReportQueryData", "REAL", null, null, false, null, false, 0.0, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Cvss3TemporalVector", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Cvss3Vector", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Description", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ExploitAvailable", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ExploitFrameworkCanvas", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ExploitFrameworkCore", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ExploitFrameworkMetasploit", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ExploitabilityEase", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ExploitedByMalware", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ExploitedByNessus", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("InTheNews", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("IssueBackground", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("IssueDetail", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("IssueName", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Location", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("MetasploitName", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("MoreInformation", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Notes", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("OsvdbNumbers", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("PatchPublicationDate", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Path", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("PluginFamily", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("PluginModificationDate", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("PluginPublicationDate", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("PluginType", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("PluginVersion", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("RemediationBackground", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("RemediationDetail", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Request", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Response", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ResponseDisplay", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("RiskFactor", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("ScanTool", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("SerialNumber", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Solution", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("StigSeverity", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("Synopsis", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // VprScore on ReportQueryData gets the same non-null REAL column with a 0.0 default as
            // on ReportQueryDataFullTable.
            migrationBuilder.AddColumn<double>("VprScore", "ReportQueryData", "REAL", null, null, false, null, false, 0.0, null, null, null, null, null, null, null, null);
            migrationBuilder.AddColumn<string>("VulnerabilityClassifications", "ReportQueryData", "TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // LicenseId is an INTEGER with nullable set to true and no default. Every existing
            // user row gets NULL, so applying Up needs no license data up front, and users keep
            // working without one. The column has to exist before the index and the foreign key
            // further down can refer to it.
            migrationBuilder.AddColumn<int>("LicenseId", "AspNetUsers", "INTEGER", null, null, false, null, true, null, null, null, null, null, null, null, null, null);
            // CreateTable's Column arguments are positional: store type, unicode, max length, row
            // version, column name, nullable, default value, and so on. Only Id, SerialNumber,
            // StartDate and EndDate pass nullable false. The table starts empty, so none of these
            // non-null columns needs a default. The DateTime columns are stored as TEXT, which is
            // how the SQLite provider keeps DateTime values.
            migrationBuilder.CreateTable("Licenses", table => new
            {
                Id = table.Column<int>("INTEGER", null, null, false, null, false, null, null, null, null, null, null, null, null, null)
                    .Annotation("Sqlite:Autoincrement", true),
                SerialNumber = table.Column<int>("INTEGER", null, null, false, null, false, null, null, null, null, null, null, null, null, null),
                Name = table.Column<string>("TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null),
                Signature = table.Column<string>("TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null),
                Company = table.Column<string>("TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null),
                Address = table.Column<string>("TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null),
                City = table.Column<string>("TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null),
                State = table.Column<string>("TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null),
                Zip = table.Column<string>("TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null),
                Country = table.Column<string>("TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null),
                Email = table.Column<string>("TEXT", null, null, false, null, true, null, null, null, null, null, null, null, null, null),
                StartDate = table.Column<DateTime>("TEXT", null, null, false, null, false, null, null, null, null, null, null, null, null, null),
                EndDate = table.Column<DateTime>("TEXT", null, null, false, null, false, null, null, null, null, null, null, null, null, null)
            }, constraints: table =>
            {
                // Id is the primary key. Id also carries the Sqlite:Autoincrement annotation, so
                // SQLite declares the key with AUTOINCREMENT and does not reuse numbers from
                // deleted rows. For example, with ids 1, 2 and 3, deleting 3 and inserting a new
                // license gives it 4, not 3.
                table.PrimaryKey("PK_Licenses", x => x.Id);
            });

            // Indexes HostId on ReportQueryDataFullTable so that lookups and joins by host, and
            // the cascading deletes from Hosts added below, can find matching rows without
            // scanning the whole table. HostId itself is not added by this migration, so Up fails
            // if the column is absent.
            migrationBuilder.CreateIndex(
                name: "IX_ReportQueryDataFullTable_HostId",
                table: "ReportQueryDataFullTable",
                column: "HostId");

            // Gives ReportQueryData the same HostId index as the full table. Its name follows the
            // IX_Table_Column pattern that Down uses to drop it.
            migrationBuilder.CreateIndex(
                name: "IX_ReportQueryData_HostId",
                table: "ReportQueryData",
                column: "HostId");

            // Indexes AspNetUsers.LicenseId. When a license is deleted, the Restrict foreign key
            // below has to look for users that still point at it, and this index serves that check
            // as well as ordinary queries for the users on a license.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUsers_LicenseId",
                table: "AspNetUsers",
                column: "LicenseId");

            // Links AspNetUsers.LicenseId to Licenses.Id with Restrict. Deleting a license that
            // some user still references is refused. For example, if a user has LicenseId 3,
            // deleting license 3 fails until that user's LicenseId is set to null or to another
            // license. A null LicenseId references nothing and is always accepted.
            migrationBuilder.AddForeignKey(
                name: "FK_AspNetUsers_Licenses_LicenseId",
                table: "AspNetUsers",
                column: "LicenseId",
                principalTable: "Licenses",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Links ReportQueryData.HostId to Hosts.Id with Cascade. Deleting host 7 also deletes
            // every ReportQueryData row whose HostId is 7. A row whose HostId matches no host
            // cannot be inserted once the key is in force.
            migrationBuilder.AddForeignKey(
                name: "FK_ReportQueryData_Hosts_HostId",
                table: "ReportQueryData",
                column: "HostId",
                principalTable: "Hosts",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Gives ReportQueryDataFullTable the same cascading link to Hosts. Deleting a host
            // therefore removes its rows from both report tables together.
            migrationBuilder.AddForeignKey(
                name: "FK_ReportQueryDataFullTable_Hosts_HostId",
                table: "ReportQueryDataFullTable",
                column: "HostId",
                principalTable: "Hosts",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <summary>
        /// Reverses Up in the opposite order. Foreign keys go first, then the Licenses table, then
        /// the indexes, then the added columns, and the column renames come last. Every value
        /// stored in a dropped column or in Licenses is discarded. If Up is run again afterwards,
        /// the columns come back empty, with the text columns null and the score columns 0.0.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key from AspNetUsers to Licenses has to go before Licenses is dropped at the
            // DropTable below, because a table cannot be removed while a foreign key still refers
            // to it.
            migrationBuilder.DropForeignKey(
                name: "FK_AspNetUsers_Licenses_LicenseId",
                table: "AspNetUsers");

            // Removes the host link from ReportQueryData. The HostId column itself stays, because
            // Up never added it.
            migrationBuilder.DropForeignKey(
                name: "FK_ReportQueryData_Hosts_HostId",
                table: "ReportQueryData");

            // Removes the matching host link from ReportQueryDataFullTable. After this, deleting a
            // host no longer removes its rows from either report table.
            migrationBuilder.DropForeignKey(
                name: "FK_ReportQueryDataFullTable_Hosts_HostId",
                table: "ReportQueryDataFullTable");

            // Drops Licenses and every license row in it. Users keep their LicenseId numbers until
            // that column is dropped further down, but those numbers no longer point at anything.
            migrationBuilder.DropTable(
                name: "Licenses");

            // The HostId indexes come off while their column stays, which returns both report
            // tables to the indexes they had before Up.
            migrationBuilder.DropIndex(
                name: "IX_ReportQueryDataFullTable_HostId",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropIndex(
                name: "IX_ReportQueryData_HostId",
                table: "ReportQueryData");

            // The LicenseId index has to be dropped before the LicenseId column is removed near
            // the end of Down, since the index is built on that column.
            migrationBuilder.DropIndex(
                name: "IX_AspNetUsers_LicenseId",
                table: "AspNetUsers");

            // Drops the added columns in the same order Up created them, starting with
            // ReportQueryDataFullTable. Each call discards that column's values on every row.
            migrationBuilder.DropColumn(
                name: "BidNumbers",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "CanvasPackage",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ComplianceActualValue",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ComplianceAuditFile",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ComplianceCheckId",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ComplianceCheckName",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ComplianceInfo",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ComplianceMoreInformation",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "CompliancePolicyValue",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ComplianceReference",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ComplianceResult",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ComplianceSolution",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "Confidence",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "Cpe",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "CveNumbers",
                table: "ReportQueryDataFullTable");

            // The CVSS score and vector columns are dropped one at a time, like the rest. Any real
            // scores stored since Up ran are lost along with the 0.0 defaults.
            migrationBuilder.DropColumn(
                name: "Cvss2BaseScore",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "Cvss2TemporalScore",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "Cvss2TemporalVector",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "Cvss2Vector",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "Cvss3BaseScore",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "Cvss3TemporalScore",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "Cvss3TemporalVector",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "Cvss3Vector",
                table: "ReportQueryDataFullTable");

            // This drops the Description column that Up added. The older description text is
            // unaffected here, because it lives in the renamed column that is restored at the end
            // of Down.
            migrationBuilder.DropColumn(
                name: "Description",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ExploitAvailable",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ExploitFrameworkCanvas",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ExploitFrameworkCore",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ExploitFrameworkMetasploit",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ExploitabilityEase",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ExploitedByMalware",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ExploitedByNessus",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "InTheNews",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "IssueBackground",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "IssueDetail",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "IssueName",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "Location",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "MetasploitName",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "MoreInformation",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "Notes",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "OsvdbNumbers",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "PatchPublicationDate",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "Path",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "PluginFamily",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "PluginModificationDate",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "PluginPublicationDate",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "PluginType",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "PluginVersion",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "RemediationBackground",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "RemediationDetail",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "Request",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "Response",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ResponseDisplay",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "RiskFactor",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "ScanTool",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "SerialNumber",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "Solution",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "StigSeverity",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "Synopsis",
                table: "ReportQueryDataFullTable");

            migrationBuilder.DropColumn(
                name: "VprScore",
                table: "ReportQueryDataFullTable");

            // This is the last column added to ReportQueryDataFullTable. After this call, that
            // table is back to the columns it had before Up, apart from the two renames still to
            // be reverted.
            migrationBuilder.DropColumn(
                name: "VulnerabilityClassifications",
                table: "ReportQueryDataFullTable");

            // The same drops repeat for ReportQueryData, in the same order as its additions in Up.
            migrationBuilder.DropColumn(
                name: "BidNumbers",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "CanvasPackage",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ComplianceActualValue",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ComplianceAuditFile",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ComplianceCheckId",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ComplianceCheckName",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ComplianceInfo",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ComplianceMoreInformation",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "CompliancePolicyValue",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ComplianceReference",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ComplianceResult",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ComplianceSolution",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "Confidence",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "Cpe",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "CveNumbers",
                table: "ReportQueryData");

            // The ReportQueryData score columns are dropped here, discarding their values just as
            // on the full table.
            migrationBuilder.DropColumn(
                name: "Cvss2BaseScore",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "Cvss2TemporalScore",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "Cvss2TemporalVector",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "Cvss2Vector",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "Cvss3BaseScore",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "Cvss3TemporalScore",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "Cvss3TemporalVector",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "Cvss3Vector",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "Description",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ExploitAvailable",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ExploitFrameworkCanvas",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ExploitFrameworkCore",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ExploitFrameworkMetasploit",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ExploitabilityEase",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ExploitedByMalware",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ExploitedByNessus",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "InTheNews",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "IssueBackground",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "IssueDetail",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "IssueName",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "Location",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "MetasploitName",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "MoreInformation",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "Notes",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "OsvdbNumbers",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "PatchPublicationDate",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "Path",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "PluginFamily",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "PluginModificationDate",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "PluginPublicationDate",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "PluginType",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "PluginVersion",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "RemediationBackground",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "RemediationDetail",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "Request",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "Response",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ResponseDisplay",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "RiskFactor",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "ScanTool",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "SerialNumber",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "Solution",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "StigSeverity",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "Synopsis",
                table: "ReportQueryData");

            migrationBuilder.DropColumn(
                name: "VprScore",
                table: "ReportQueryData");

            // This is the last added column on ReportQueryData. Both report tables now hold only
            // their original columns under the renamed names.
            migrationBuilder.DropColumn(
                name: "VulnerabilityClassifications",
                table: "ReportQueryData");

            // LicenseId is dropped only after its foreign key and its index are already gone,
            // because both depend on the column. Removing it erases which license each user had.
            migrationBuilder.DropColumn(
                name: "LicenseId",
                table: "AspNetUsers");

            // The renames are undone last, mirroring Up where they came first. Each table's pair
            // is reverted in the opposite order to Up. The four names involved never collide with
            // one another or with the columns just dropped, so the order within a pair has no
            // effect on the result. Values carried under the new names return to the old names
            // unchanged.
            migrationBuilder.RenameColumn("VulnerabilityPublicationDate", "ReportQueryDataFullTable", "VulnerabilityDescription", null);
            migrationBuilder.RenameColumn("IssueType", "ReportQueryDataFullTable", "VulnerabilityId", null);
            // The same reversal is applied to ReportQueryData. After this call, both report tables
            // again have VulnerabilityId and VulnerabilityDescription.
            migrationBuilder.RenameColumn("VulnerabilityPublicationDate", "ReportQueryData", "VulnerabilityDescription", null);
            migrationBuilder.RenameColumn("IssueType", "ReportQueryData", "VulnerabilityId", null);
        }

        /// <summary>
        /// Builds the in-memory model that matches the database once Up has run. It covers every
        /// entity, property, key, index and relationship. EF Core uses it as this migration's
        /// target model, and nothing in it executes SQL, so changing it alters no schema. The
        /// entities are declared first, and then repeated Entity calls for the same types add the
        /// relationships and the navigations.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The ProductVersion annotation records the EF Core version string the model was built
            // with. It is metadata only and produces no column or table.
            modelBuilder
                .HasAnnotation("ProductVersion", "5.0.13");

            // Describes the Identity role table, AspNetRoles, which uses a string primary key.
            // Name and NormalizedName are limited to 256 characters, and NormalizedName carries a
            // unique index. Two roles whose normalized names are equal cannot both be stored,
            // while two that differ only in Name are allowed.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRole", b =>
                {
                    b.Property<string>("Id")
                        .HasColumnType("TEXT");

                    // Marking ConcurrencyStamp as a concurrency token makes EF Core include its
                    // original value in the WHERE clause of each UPDATE or DELETE. If another
                    // writer changed the stamp in the meantime, the statement affects zero rows
                    // and EF Core raises DbUpdateConcurrencyException instead of overwriting that
                    // change.
                    b.Property<string>("ConcurrencyStamp")
                        .IsConcurrencyToken()
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<string>("NormalizedName")
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // The unique index is given the database name RoleNameIndex rather than the
                    // IX_ default. Lookups by normalized role name use it, and it rejects
                    // duplicate normalized names.
                    b.HasIndex("NormalizedName")
                        .IsUnique()
                        .HasDatabaseName("RoleNameIndex");

                    b.ToTable("AspNetRoles");
                });

            // Describes role claims. The integer Id is generated when a row is added, and RoleId
            // is required. The relationship that makes RoleId a cascading foreign key to
            // AspNetRoles is declared in the relationship section further down.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("ClaimType")
                        .HasColumnType("TEXT");

                    b.Property<string>("ClaimValue")
                        .HasColumnType("TEXT");

                    // IsRequired makes RoleId non-nullable, so a role claim cannot exist without a
                    // role. The index on RoleId declared just below lets all of a role's claims be
                    // found without a scan.
                    b.Property<string>("RoleId")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("RoleId");

                    b.ToTable("AspNetRoleClaims");
                });

            // Describes user claims with the same shape as role claims, keyed to UserId instead.
            // Deleting a user cascades to these rows through the relationship declared further
            // down.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<string>", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("ClaimType")
                        .HasColumnType("TEXT");

                    b.Property<string>("ClaimValue")
                        .HasColumnType("TEXT");

                    b.Property<string>("UserId")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("AspNetUserClaims");
                });

            // Describes external logins. The key is composite, made of LoginProvider and
            // ProviderKey, each limited to 128 characters, which keeps the composite key bounded.
            // The same provider and key pair can therefore belong to only one user.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<string>", b =>
                {
                    b.Property<string>("LoginProvider")
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<string>("ProviderKey")
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<string>("ProviderDisplayName")
                        .HasColumnType("TEXT");

                    b.Property<string>("UserId")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Because the key leads with LoginProvider and does not include UserId,
                    // finding all logins for one user needs the separate UserId index declared
                    // next.
                    b.HasKey("LoginProvider", "ProviderKey");

                    b.HasIndex("UserId");

                    b.ToTable("AspNetUserLogins");
                });

            // Describes the user-to-role join table. The composite key on UserId and RoleId lets a
            // given user hold a given role only once. The key's leading column is UserId, so
            // lookups by role rely on the separate RoleId index.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserRole<string>", b =>
                {
                    b.Property<string>("UserId")
                        .HasColumnType("TEXT");

                    b.Property<string>("RoleId")
                        .HasColumnType("TEXT");

                    b.HasKey("UserId", "RoleId");

                    b.HasIndex("RoleId");

                    b.ToTable("AspNetUserRoles");
                });

            // Describes user tokens. The key combines UserId, LoginProvider and Name, so a user
            // can store one value per provider and token name. Writing the same three parts again
            // replaces that value rather than adding a row.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<string>", b =>
                {
                    b.Property<string>("UserId")
                        .HasColumnType("TEXT");

                    b.Property<string>("LoginProvider")
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasMaxLength(128)
                        .HasColumnType("TEXT");

                    b.Property<string>("Value")
                        .HasColumnType("TEXT");

                    // No separate UserId index is declared here, because UserId is already the
                    // leading column of the composite key and lookups by user can use the key
                    // itself.
                    b.HasKey("UserId", "LoginProvider", "Name");

                    b.ToTable("AspNetUserTokens");
                });

            // Describes ApplicationUser, mapped to AspNetUsers. It carries the standard Identity
            // columns plus LicenseId. Booleans are stored as INTEGER and dates as TEXT, as the
            // SQLite provider does.
            modelBuilder.Entity("FenveTix.Entities.ApplicationUser", b =>
                {
                    b.Property<string>("Id")
                        .HasColumnType("TEXT");

                    b.Property<int>("AccessFailedCount")
                        .HasColumnType("INTEGER");

                    // The user's ConcurrencyStamp is a concurrency token in the same way as the
                    // role's. Two conflicting saves of the same user cannot both succeed silently.
                    b.Property<string>("ConcurrencyStamp")
                        .IsConcurrencyToken()
                        .HasColumnType("TEXT");

                    b.Property<string>("Email")
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<bool>("EmailConfirmed")
                        .HasColumnType("INTEGER");

                    // LicenseId is an int?, matching the nullable column that Up adds, so a user
                    // with no license is valid. The relationship that gives this column its
                    // Restrict foreign key is declared in the ApplicationUser block further down.
                    b.Property<int?>("LicenseId")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("LockoutEnabled")
                        .HasColumnType("INTEGER");

                    // LockoutEnd is a nullable DateTimeOffset stored as TEXT, and it keeps its
                    // offset. Null there means no lockout end is set.
                    b.Property<DateTimeOffset?>("LockoutEnd")
                        .HasColumnType("TEXT");

                    b.Property<string>("NormalizedEmail")
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<string>("NormalizedUserName")
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<string>("PasswordHash")
                        .HasColumnType("TEXT");

                    b.Property<string>("PhoneNumber")
                        .HasColumnType("TEXT");

                    b.Property<bool>("PhoneNumberConfirmed")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SecurityStamp")
                        .HasColumnType("TEXT");

                    b.Property<bool>("TwoFactorEnabled")
                        .HasColumnType("INTEGER");

                    b.Property<string>("UserName")
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // This index on LicenseId matches IX_AspNetUsers_LicenseId, which Up creates.
                    b.HasIndex("LicenseId");

                    // EmailIndex on NormalizedEmail is not unique, so the schema allows two users
                    // with the same normalized email. By contrast, UserNameIndex, declared just
                    // below, is unique and rejects a second user with the same normalized user
                    // name.
                    b.HasIndex("NormalizedEmail")
                        .HasDatabaseName("EmailIndex");

                    b.HasIndex("NormalizedUserName")
                        .IsUnique()
                        .HasDatabaseName("UserNameIndex");

                    b.ToTable("AspNetUsers");
                });

            // Describes Assessment. Its integer key is generated on add, its date fields are
            // non-null DateTime stored as TEXT, and ProjectId is a required link to Project. The
            // relationship blocks below make ProjectId cascade and pair it with the
            // Project.Assessments collection.
            modelBuilder.Entity("FenveTix.Entities.Assessment", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("Created")
                        .HasColumnType("TEXT");

                    b.Property<string>("Customer")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("EndDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Limitations")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasColumnType("TEXT");

                    b.Property<int>("ProjectId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Scope")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("StartDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Status")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Updated")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("ProjectId");

                    b.ToTable("Assessments");
                });

            // Describes Host, which belongs to a Scan through the required ScanId. Hosts are the
            // parent rows that Vulnerabilities and both report tables refer to through their
            // HostId.
            modelBuilder.Entity("FenveTix.Entities.Host", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT");

                    b.Property<string>("Fqdn")
                        .HasColumnType("TEXT");

                    b.Property<string>("Ip")
                        .HasColumnType("TEXT");

                    b.Property<long>("IpSortValue")
                        .HasColumnType("INTEGER");

                    b.Property<string>("MacAddress")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<string>("NetbiosName")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasColumnType("TEXT");

                    b.Property<string>("OperatingSystem")
                        .HasColumnType("TEXT");

                    b.Property<int>("ScanId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SystemType")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("ScanId");

                    b.ToTable("Hosts");
                });

            // Describes License, matching the table that Up creates: a generated integer key, a
            // non-null integer SerialNumber, nullable text contact fields, and non-null start and
            // end dates. License declares no collection of users, so the link from users exists
            // only on the ApplicationUser side.
            modelBuilder.Entity("FenveTix.Entities.License", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Address")
                        .HasColumnType("TEXT");

                    b.Property<string>("City")
                        .HasColumnType("TEXT");

                    b.Property<string>("Company")
                        .HasColumnType("TEXT");

                    b.Property<string>("Country")
                        .HasColumnType("TEXT");

                    b.Property<string>("Email")
                        .HasColumnType("TEXT");

                    // EndDate and StartDate are non-nullable DateTime values stored as TEXT, so
                    // every license row needs both. No default is configured, so inserts must
                    // supply them.
                    b.Property<DateTime>("EndDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    // SerialNumber here is an int, unlike the string SerialNumber on the report
                    // and vulnerability entities. Code that compares the two has to convert one of
                    // them.
                    b.Property<int>("SerialNumber")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Signature")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("StartDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("State")
                        .HasColumnType("TEXT");

                    b.Property<string>("Zip")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("Licenses");
                });

            modelBuilder.Entity("FenveTix.Entities.Project", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("Created")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasColumnType("TEXT");

                    b.Property<string>("Status")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Updated")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("Projects");
                });

            // Describes ReportQueryData, a wide, flat row. It holds host fields such as Ip, Fqdn,
            // NetbiosName, OperatingSystem and HostDescription alongside all the finding columns,
            // and has a required HostId. It has the same columns as ReportQueryDataFullTable,
            // which is why Up adds identical columns to both tables.
            modelBuilder.Entity("FenveTix.Entities.ReportQueryData", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("BidNumbers")
                        .HasColumnType("TEXT");

                    b.Property<string>("CanvasPackage")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceActualValue")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceAuditFile")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceCheckId")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceCheckName")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceInfo")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceMoreInformation")
                        .HasColumnType("TEXT");

                    b.Property<string>("CompliancePolicyValue")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceReference")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceResult")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceSolution")
                        .HasColumnType("TEXT");

                    b.Property<string>("Confidence")
                        .HasColumnType("TEXT");

                    b.Property<string>("Cpe")
                        .HasColumnType("TEXT");

                    b.Property<string>("CveNumbers")
                        .HasColumnType("TEXT");

                    b.Property<double>("Cvss2BaseScore")
                        .HasColumnType("REAL");

                    b.Property<double>("Cvss2TemporalScore")
                        .HasColumnType("REAL");

                    b.Property<string>("Cvss2TemporalVector")
                        .HasColumnType("TEXT");

                    b.Property<string>("Cvss2Vector")
                        .HasColumnType("TEXT");

                    b.Property<double>("Cvss3BaseScore")
                        .HasColumnType("REAL");

                    b.Property<double>("Cvss3TemporalScore")
                        .HasColumnType("REAL");

                    b.Property<string>("Cvss3TemporalVector")
                        .HasColumnType("TEXT");

                    b.Property<string>("Cvss3Vector")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitAvailable")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitFrameworkCanvas")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitFrameworkCore")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitFrameworkMetasploit")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitabilityEase")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitedByMalware")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitedByNessus")
                        .HasColumnType("TEXT");

                    b.Property<string>("Fqdn")
                        .HasColumnType("TEXT");

                    b.Property<string>("HostDescription")
                        .HasColumnType("TEXT");

                    // HostId is a required int, indexed further down in this block. Through the
                    // relationship below it cascades from Hosts, so a report row cannot outlive
                    // its host.
                    b.Property<int>("HostId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("InTheNews")
                        .HasColumnType("TEXT");

                    b.Property<string>("Ip")
                        .HasColumnType("TEXT");

                    b.Property<long>("IpSortValue")
                        .HasColumnType("INTEGER");

                    b.Property<string>("IssueBackground")
                        .HasColumnType("TEXT");

                    b.Property<string>("IssueDetail")
                        .HasColumnType("TEXT");

                    b.Property<string>("IssueName")
                        .HasColumnType("TEXT");

                    // IssueType is the int property stored in the column that Up renamed from
                    // VulnerabilityId.
                    b.Property<int>("IssueType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Location")
                        .HasColumnType("TEXT");

                    b.Property<string>("MetasploitName")
                        .HasColumnType("TEXT");

                    b.Property<string>("MoreInformation")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<string>("NetbiosName")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasColumnType("TEXT");

                    b.Property<string>("OperatingSystem")
                        .HasColumnType("TEXT");

                    b.Property<string>("OsvdbNumbers")
                        .HasColumnType("TEXT");

                    b.Property<string>("PatchPublicationDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Path")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginFamily")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginId")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginModificationDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginName")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginOutput")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginPublicationDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginType")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginVersion")
                        .HasColumnType("TEXT");

                    b.Property<int>("Port")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Protocol")
                        .HasColumnType("TEXT");

                    b.Property<string>("RemediationBackground")
                        .HasColumnType("TEXT");

                    b.Property<string>("RemediationDetail")
                        .HasColumnType("TEXT");

                    b.Property<string>("Request")
                        .HasColumnType("TEXT");

                    b.Property<string>("Response")
                        .HasColumnType("TEXT");

                    b.Property<string>("ResponseDisplay")
                        .HasColumnType("TEXT");

                    b.Property<string>("RiskFactor")
                        .HasColumnType("TEXT");

                    // ScanId is an ordinary int property here. No index or relationship is
                    // declared for it, so the database does not check that it matches any scan.
                    b.Property<int>("ScanId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("ScanTool")
                        .HasColumnType("TEXT");

                    b.Property<string>("SerialNumber")
                        .HasColumnType("TEXT");

                    b.Property<string>("ServiceName")
                        .HasColumnType("TEXT");

                    b.Property<string>("Severity")
                        .HasColumnType("TEXT");

                    b.Property<int>("SeverityNumber")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Solution")
                        .HasColumnType("TEXT");

                    b.Property<string>("StigSeverity")
                        .HasColumnType("TEXT");

                    b.Property<string>("Synopsis")
                        .HasColumnType("TEXT");

                    b.Property<double>("VprScore")
                        .HasColumnType("REAL");

                    b.Property<string>("VulnerabilityClassifications")
                        .HasColumnType("TEXT");

                    // VulnerabilityPublicationDate is the string property stored in the column
                    // that Up renamed from VulnerabilityDescription.
                    b.Property<string>("VulnerabilityPublicationDate")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("HostId");

                    b.ToTable("ReportQueryData");
                });

            // ReportQueryDataFullTable repeats the ReportQueryData definition exactly, property
            // for property, with its own table and its own HostId index. A change to one of the
            // two entities needs the same change in the other to keep the two tables aligned.
            modelBuilder.Entity("FenveTix.Entities.ReportQueryDataFullTable", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("BidNumbers")
                        .HasColumnType("TEXT");

                    b.Property<string>("CanvasPackage")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceActualValue")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceAuditFile")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceCheckId")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceCheckName")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceInfo")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceMoreInformation")
                        .HasColumnType("TEXT");

                    b.Property<string>("CompliancePolicyValue")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceReference")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceResult")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceSolution")
                        .HasColumnType("TEXT");

                    b.Property<string>("Confidence")
                        .HasColumnType("TEXT");

                    b.Property<string>("Cpe")
                        .HasColumnType("TEXT");

                    b.Property<string>("CveNumbers")
                        .HasColumnType("TEXT");

                    b.Property<double>("Cvss2BaseScore")
                        .HasColumnType("REAL");

                    b.Property<double>("Cvss2TemporalScore")
                        .HasColumnType("REAL");

                    b.Property<string>("Cvss2TemporalVector")
                        .HasColumnType("TEXT");

                    b.Property<string>("Cvss2Vector")
                        .HasColumnType("TEXT");

                    b.Property<double>("Cvss3BaseScore")
                        .HasColumnType("REAL");

                    b.Property<double>("Cvss3TemporalScore")
                        .HasColumnType("REAL");

                    b.Property<string>("Cvss3TemporalVector")
                        .HasColumnType("TEXT");

                    b.Property<string>("Cvss3Vector")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitAvailable")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitFrameworkCanvas")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitFrameworkCore")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitFrameworkMetasploit")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitabilityEase")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitedByMalware")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitedByNessus")
                        .HasColumnType("TEXT");

                    b.Property<string>("Fqdn")
                        .HasColumnType("TEXT");

                    b.Property<string>("HostDescription")
                        .HasColumnType("TEXT");

                    // HostId is required here as on ReportQueryData. The matching Cascade foreign
                    // key is declared in the relationship section further down.
                    b.Property<int>("HostId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("InTheNews")
                        .HasColumnType("TEXT");

                    b.Property<string>("Ip")
                        .HasColumnType("TEXT");

                    b.Property<long>("IpSortValue")
                        .HasColumnType("INTEGER");

                    b.Property<string>("IssueBackground")
                        .HasColumnType("TEXT");

                    b.Property<string>("IssueDetail")
                        .HasColumnType("TEXT");

                    b.Property<string>("IssueName")
                        .HasColumnType("TEXT");

                    b.Property<int>("IssueType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Location")
                        .HasColumnType("TEXT");

                    b.Property<string>("MetasploitName")
                        .HasColumnType("TEXT");

                    b.Property<string>("MoreInformation")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<string>("NetbiosName")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasColumnType("TEXT");

                    b.Property<string>("OperatingSystem")
                        .HasColumnType("TEXT");

                    b.Property<string>("OsvdbNumbers")
                        .HasColumnType("TEXT");

                    b.Property<string>("PatchPublicationDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Path")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginFamily")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginId")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginModificationDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginName")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginOutput")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginPublicationDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginType")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginVersion")
                        .HasColumnType("TEXT");

                    b.Property<int>("Port")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Protocol")
                        .HasColumnType("TEXT");

                    b.Property<string>("RemediationBackground")
                        .HasColumnType("TEXT");

                    b.Property<string>("RemediationDetail")
                        .HasColumnType("TEXT");

                    b.Property<string>("Request")
                        .HasColumnType("TEXT");

                    b.Property<string>("Response")
                        .HasColumnType("TEXT");

                    b.Property<string>("ResponseDisplay")
                        .HasColumnType("TEXT");

                    b.Property<string>("RiskFactor")
                        .HasColumnType("TEXT");

                    b.Property<int>("ScanId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("ScanTool")
                        .HasColumnType("TEXT");

                    b.Property<string>("SerialNumber")
                        .HasColumnType("TEXT");

                    b.Property<string>("ServiceName")
                        .HasColumnType("TEXT");

                    b.Property<string>("Severity")
                        .HasColumnType("TEXT");

                    b.Property<int>("SeverityNumber")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Solution")
                        .HasColumnType("TEXT");

                    b.Property<string>("StigSeverity")
                        .HasColumnType("TEXT");

                    b.Property<string>("Synopsis")
                        .HasColumnType("TEXT");

                    b.Property<double>("VprScore")
                        .HasColumnType("REAL");

                    b.Property<string>("VulnerabilityClassifications")
                        .HasColumnType("TEXT");

                    b.Property<string>("VulnerabilityPublicationDate")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("HostId");

                    b.ToTable("ReportQueryDataFullTable");
                });

            // Describes Scan. It has a required AssessmentId, and its Created, StartTime, EndTime
            // and Updated dates are non-null DateTime values stored as TEXT. Scans sit between
            // assessments and hosts in the cascade chain declared below.
            modelBuilder.Entity("FenveTix.Entities.Scan", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("AssessmentId")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("Created")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("EndTime")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasColumnType("TEXT");

                    b.Property<string>("SourceName")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("StartTime")
                        .HasColumnType("TEXT");

                    b.Property<string>("Tool")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Updated")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("AssessmentId");

                    b.ToTable("Scans");
                });

            // Describes Template, which has no foreign keys and no relationships in this model, so
            // adding or deleting a template affects no other table. Its two booleans are stored as
            // INTEGER.
            modelBuilder.Entity("FenveTix.Entities.Template", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("Created")
                        .HasColumnType("TEXT");

                    b.Property<string>("CreatedBy")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT");

                    b.Property<string>("ImageName")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsFavorite")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<bool>("OptionInsertNewLineAfterMulticellBasedTable")
                        .HasColumnType("INTEGER");

                    b.Property<string>("TemplateFileName")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Updated")
                        .HasColumnType("TEXT");

                    b.Property<string>("Version")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("Templates");
                });

            // Describes Vulnerability, stored in Vulnerabilities. It has the same finding columns
            // as the report entities, but lacks the host copies (Name, Ip, IpSortValue, Fqdn,
            // NetbiosName, OperatingSystem, HostDescription) and ScanId. Host details for a
            // vulnerability come through its HostId link.
            modelBuilder.Entity("FenveTix.Entities.Vulnerability", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("BidNumbers")
                        .HasColumnType("TEXT");

                    b.Property<string>("CanvasPackage")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceActualValue")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceAuditFile")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceCheckId")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceCheckName")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceInfo")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceMoreInformation")
                        .HasColumnType("TEXT");

                    b.Property<string>("CompliancePolicyValue")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceReference")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceResult")
                        .HasColumnType("TEXT");

                    b.Property<string>("ComplianceSolution")
                        .HasColumnType("TEXT");

                    b.Property<string>("Confidence")
                        .HasColumnType("TEXT");

                    b.Property<string>("Cpe")
                        .HasColumnType("TEXT");

                    b.Property<string>("CveNumbers")
                        .HasColumnType("TEXT");

                    b.Property<double>("Cvss2BaseScore")
                        .HasColumnType("REAL");

                    b.Property<double>("Cvss2TemporalScore")
                        .HasColumnType("REAL");

                    b.Property<string>("Cvss2TemporalVector")
                        .HasColumnType("TEXT");

                    b.Property<string>("Cvss2Vector")
                        .HasColumnType("TEXT");

                    b.Property<double>("Cvss3BaseScore")
                        .HasColumnType("REAL");

                    b.Property<double>("Cvss3TemporalScore")
                        .HasColumnType("REAL");

                    b.Property<string>("Cvss3TemporalVector")
                        .HasColumnType("TEXT");

                    b.Property<string>("Cvss3Vector")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitAvailable")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitFrameworkCanvas")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitFrameworkCore")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitFrameworkMetasploit")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitabilityEase")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitedByMalware")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExploitedByNessus")
                        .HasColumnType("TEXT");

                    // HostId is required, and the relationship below pairs it with the
                    // Host.Vulnerabilities collection. Unlike the report entities, a host can
                    // reach its vulnerabilities by navigation.
                    b.Property<int>("HostId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("InTheNews")
                        .HasColumnType("TEXT");

                    b.Property<string>("IssueBackground")
                        .HasColumnType("TEXT");

                    b.Property<string>("IssueDetail")
                        .HasColumnType("TEXT");

                    b.Property<string>("IssueName")
                        .HasColumnType("TEXT");

                    b.Property<int>("IssueType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Location")
                        .HasColumnType("TEXT");

                    b.Property<string>("MetasploitName")
                        .HasColumnType("TEXT");

                    b.Property<string>("MoreInformation")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasColumnType("TEXT");

                    b.Property<string>("OsvdbNumbers")
                        .HasColumnType("TEXT");

                    b.Property<string>("PatchPublicationDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Path")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginFamily")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginId")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginModificationDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginName")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginOutput")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginPublicationDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginType")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginVersion")
                        .HasColumnType("TEXT");

                    b.Property<int>("Port")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Protocol")
                        .HasColumnType("TEXT");

                    b.Property<string>("RemediationBackground")
                        .HasColumnType("TEXT");

                    b.Property<string>("RemediationDetail")
                        .HasColumnType("TEXT");

                    b.Property<string>("Request")
                        .HasColumnType("TEXT");

                    b.Property<string>("Response")
                        .HasColumnType("TEXT");

                    b.Property<string>("ResponseDisplay")
                        .HasColumnType("TEXT");

                    b.Property<string>("RiskFactor")
                        .HasColumnType("TEXT");

                    b.Property<string>("ScanTool")
                        .HasColumnType("TEXT");

                    b.Property<string>("SerialNumber")
                        .HasColumnType("TEXT");

                    b.Property<string>("ServiceName")
                        .HasColumnType("TEXT");

                    b.Property<string>("Severity")
                        .HasColumnType("TEXT");

                    b.Property<int>("SeverityNumber")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Solution")
                        .HasColumnType("TEXT");

                    b.Property<string>("StigSeverity")
                        .HasColumnType("TEXT");

                    b.Property<string>("Synopsis")
                        .HasColumnType("TEXT");

                    b.Property<double>("VprScore")
                        .HasColumnType("REAL");

                    b.Property<string>("VulnerabilityClassifications")
                        .HasColumnType("TEXT");

                    b.Property<string>("VulnerabilityPublicationDate")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("HostId");

                    b.ToTable("Vulnerabilities");
                });

            // Relationships are declared in a second pass over the same entity types. Passing null
            // as the navigation name means the role claim has no property pointing back to its
            // role. Cascade removes a role's claims when the role is deleted, and IsRequired
            // matches the non-null RoleId.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>", b =>
                {
                    b.HasOne("Microsoft.AspNetCore.Identity.IdentityRole", null)
                        .WithMany()
                        .HasForeignKey("RoleId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // User claims depend on the user, and deleting an ApplicationUser cascades to that
            // user's claims. No navigation is declared on either side.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<string>", b =>
                {
                    b.HasOne("FenveTix.Entities.ApplicationUser", null)
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // User logins cascade from their user in the same way, so a deleted user leaves no
            // external logins behind.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<string>", b =>
                {
                    b.HasOne("FenveTix.Entities.ApplicationUser", null)
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // The join table has two required, cascading keys. Deleting either the user or the
            // role removes the matching rows. For example, removing a role deletes every
            // assignment of it without touching the users themselves.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserRole<string>", b =>
                {
                    b.HasOne("Microsoft.AspNetCore.Identity.IdentityRole", null)
                        .WithMany()
                        .HasForeignKey("RoleId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // This is the user side of the join: deleting a user drops all of that user's
                    // role assignments.
                    b.HasOne("FenveTix.Entities.ApplicationUser", null)
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<string>", b =>
                {
                    // User tokens also cascade from the user, completing the set of Identity rows
                    // that go away with a deleted user.
                    b.HasOne("FenveTix.Entities.ApplicationUser", null)
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // The user-to-license relationship has no IsRequired, which makes it optional and
            // consistent with the nullable LicenseId. It calls no OnDelete, while the Up method
            // writes Restrict for this key. WithMany() without a name means License has no
            // collection of users.
            modelBuilder.Entity("FenveTix.Entities.ApplicationUser", b =>
                {
                    b.HasOne("FenveTix.Entities.License", "License")
                        .WithMany()
                        .HasForeignKey("LicenseId");

                    // Registers License as a navigation property on ApplicationUser, so a user's
                    // license can be loaded through the user.
                    b.Navigation("License");
                });

            // Each assessment requires a project, and Project.Assessments is the inverse
            // collection. With Cascade at every level, deleting a project removes its assessments,
            // their scans, those scans' hosts, and the hosts' vulnerabilities and report rows.
            modelBuilder.Entity("FenveTix.Entities.Assessment", b =>
                {
                    b.HasOne("FenveTix.Entities.Project", "Project")
                        .WithMany("Assessments")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Project");
                });

            // A host requires a scan and is listed in Scan.Hosts. Deleting a scan cascades to its
            // hosts and, through them, to everything keyed by HostId.
            modelBuilder.Entity("FenveTix.Entities.Host", b =>
                {
                    b.HasOne("FenveTix.Entities.Scan", "Scan")
                        .WithMany("Hosts")
                        .HasForeignKey("ScanId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Scan");
                });

            // A report row requires a host and cascades with it. WithMany() without a name means
            // Host has no collection of report rows, unlike its Vulnerabilities collection, so
            // report rows for a host are found by querying HostId.
            modelBuilder.Entity("FenveTix.Entities.ReportQueryData", b =>
                {
                    b.HasOne("FenveTix.Entities.Host", "Host")
                        .WithMany()
                        .HasForeignKey("HostId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Host");
                });

            // ReportQueryDataFullTable gets the same required, cascading host link as
            // ReportQueryData, again with no inverse collection on Host.
            modelBuilder.Entity("FenveTix.Entities.ReportQueryDataFullTable", b =>
                {
                    b.HasOne("FenveTix.Entities.Host", "Host")
                        .WithMany()
                        .HasForeignKey("HostId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Host");
                });

            modelBuilder.Entity("FenveTix.Entities.Scan", b =>
                {
                    // A scan requires an assessment and appears in Assessment.Scans. Deleting an
                    // assessment removes its scans and everything beneath them.
                    b.HasOne("FenveTix.Entities.Assessment", "Assessment")
                        .WithMany("Scans")
                        .HasForeignKey("AssessmentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Assessment");
                });

            // A vulnerability requires a host, cascades with it, and is the only host-keyed entity
            // here with an inverse collection, Host.Vulnerabilities.
            modelBuilder.Entity("FenveTix.Entities.Vulnerability", b =>
                {
                    b.HasOne("FenveTix.Entities.Host", "Host")
                        .WithMany("Vulnerabilities")
                        .HasForeignKey("HostId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Host");
                });

            // The final blocks only register the collection navigations named in the relationships
            // above, namely Scans, Vulnerabilities, Assessments and Hosts. This completes each
            // pair so the model knows both ends.
            modelBuilder.Entity("FenveTix.Entities.Assessment", b =>
                {
                    b.Navigation("Scans");
                });

            modelBuilder.Entity("FenveTix.Entities.Host", b =>
                {
                    b.Navigation("Vulnerabilities");
                });

            modelBuilder.Entity("FenveTix.Entities.Project", b =>
                {
                    b.Navigation("Assessments");
                });

            modelBuilder.Entity("FenveTix.Entities.Scan", b =>
                {
                    b.Navigation("Hosts");
                });
        }
    }
}
#pragma warning restore CS8618, CS8601, CS1591
