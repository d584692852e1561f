/*
 * Drives each export page through a signed-in HTTP client against one assessment that holds a
 * single host with six findings. It then opens the downloaded file with a matching reader: a
 * SQLite connection, a CSV re-import, an XML parser or the OpenXML spreadsheet reader. The SQLite,
 * CSV and XML exports all hold only the findings with plugin ids 1 to 5, so the sixth never
 * reaches those files. The remaining tests cover the page of an export profile and marking an
 * exporter as favourite. Each test builds and disposes its own PortalFactory, so no state carries
 * from one test to the next.
 */
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using FenveTix.Entities;
using Microsoft.Data.Sqlite;
using ServiceLayer.DTOs;
using ServiceLayer.Enums;
using ServiceLayer.Interfaces;
using Xunit;

namespace PelvoZa.Tests;

public class ExportPagesTests
{
    [Fact]
    public async Task SqliteExportHoldsTheFindingsWithinTheLicenceLimit()
    {
        using var portal = new PortalFactory();
        var (browser, assessment) = await SignInToAssessmentWithSixFindingsAsync(portal);

        var response = await browser.PostFormAsync("/Export/Sqlite?assessmentId=" + assessment, new() { ["assessmentId"] = assessment.ToString() });

        Assert.EndsWith(".sqlite", response.Content.Headers.ContentDisposition.FileName);
        // The database is written to a temporary file because the SQLite connection opens a path,
        // not a byte stream.
        var file = Path.GetTempFileName();
        await File.WriteAllBytesAsync(file, await response.Content.ReadAsByteArrayAsync());
        // With pooling off, no pooled connection keeps the file open after this connection is
        // disposed.
        using var connection = new SqliteConnection($"Data Source={file};Pooling=False");
        connection.Open();
        using var query = new SqliteCommand("SELECT group_concat(Ip || '/' || PluginId) FROM QueryTable", connection);
        // group_concat joins the rows in the order SQLite returns them. The expected string lists
        // plugins 1 to 5 of the six inserted, so the sixth finding must be missing.
        Assert.Equal("10.0.0.1/1,10.0.0.1/2,10.0.0.1/3,10.0.0.1/4,10.0.0.1/5", query.ExecuteScalar());
    }

    [Fact]
    public async Task CsvExportWithTheChosenDelimiterImportsBackIntoAnotherAssessment()
    {
        using var portal = new PortalFactory();
        var (browser, assessment) = await SignInToAssessmentWithSixFindingsAsync(portal);
        var url = "/Export/Csv?assessmentId=" + assessment;
        // The form offers a delimiter field whose default is a comma; the post below replaces it
        // with a semicolon.
        Assert.Contains("name=\"delimiter\" value=\",\"", await browser.GetStringAsync(url));

        var response = await browser.PostFormAsync(url, new() { ["assessmentId"] = assessment.ToString(), ["delimiter"] = ";" });

        Assert.EndsWith(".csv", response.Content.Headers.ContentDisposition.FileName);
        var file = await response.Content.ReadAsByteArrayAsync();
        // The file goes into a fresh second assessment with the same semicolon, so the round trip
        // only succeeds if the export used the chosen delimiter.
        var copy = portal.AddAssessment();
        var answer = await ImportPageTests.ImportAsync(browser, copy, ";", ("export.csv", file));
        // The import's message is passed as the assertion text, so a failed import shows its
        // reason.
        Assert.True(answer.GetProperty("success").GetBoolean(), answer.GetProperty("message").GetString());
        var rows = await portal.Service<IHostVulnerabilityService>().GetAsync(copy, FilterType.Assessment, true);
        // Each row becomes "ip/plugin"; as in the other exports, only plugins 1 to 5 arrive.
        Assert.Equal(["10.0.0.1/1", "10.0.0.1/2", "10.0.0.1/3", "10.0.0.1/4", "10.0.0.1/5"], rows.Select(x => x.Ip + "/" + x.PluginId));
    }

    [Fact]
    public async Task NessusExportHoldsTheHostAndItsFindingsWithinTheLicenceLimit()
    {
        using var portal = new PortalFactory();
        var (browser, assessment) = await SignInToAssessmentWithSixFindingsAsync(portal);
        var url = "/Export/Nessus?assessmentId=" + assessment;
        // Unlike the CSV form, this export's form has no delimiter field.
        Assert.DoesNotContain("name=\"delimiter\"", await browser.GetStringAsync(url));

        var response = await browser.PostFormAsync(url, new() { ["assessmentId"] = assessment.ToString() });

        Assert.EndsWith(".nessus", response.Content.Headers.ContentDisposition.FileName);
        // Single() fails if the file holds more than one host element; the host's name attribute
        // carries the host name from the setup, not its IP.
        var host = XDocument.Parse(await response.Content.ReadAsStringAsync()).Descendants("ReportHost").Single();
        Assert.Equal("web", host.Attribute("name").Value);
        Assert.Equal(["1", "2", "3", "4", "5"], host.Elements("ReportItem").Select(x => x.Attribute("pluginID").Value));
    }

    [Fact]
    public async Task ExcelExportWithTheSeededProfileHoldsEveryColumn()
    {
        using var portal = new PortalFactory();
        var (browser, assessment) = await SignInToAssessmentWithSixFindingsAsync(portal);
        var url = "/Export/Excel?assessmentId=" + assessment;
        // The page names the seeded profile by its description, which shows that the profile is
        // offered.
        Assert.Contains("Include all columns", await browser.GetStringAsync(url));

        var response = await browser.PostFormAsync(url, new() { ["assessmentId"] = assessment.ToString(), ["excelExportProfileId"] = "1" });

        Assert.EndsWith(".xlsx", response.Content.Headers.ContentDisposition.FileName);
        using var workbook = SpreadsheetDocument.Open(await response.Content.ReadAsStreamAsync(), false);
        var rows = workbook.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Row>().ToList();
        // The header row must list the HostVulnerabilityDto property names in the order reflection
        // returns them, so adding or reordering a DTO property changes the expected header.
        Assert.Equal(typeof(HostVulnerabilityDto).GetProperties().Select(x => x.Name), rows[0].Descendants<Text>().Select(x => x.Text));
        // Six rows: one header row and the five findings that get through.
        Assert.Equal(6, rows.Count);
    }

    [Fact]
    public async Task ProfileViewShowsTheSeededProfileAndTellsOfAnUnknownOne()
    {
        using var portal = new PortalFactory();
        var (browser, _) = await SignInToAssessmentWithSixFindingsAsync(portal);

        // GetStringAsync throws on a non-success status, so the unknown id must still answer with
        // a success page that carries the message.
        Assert.Contains("Include all columns in the Excel export.", await browser.GetStringAsync("/Export/ExcelExportProfile/View?excelExportProfileId=1"));
        Assert.Contains("Excel export profile with ID 9 could not be found.", await browser.GetStringAsync("/Export/ExcelExportProfile/View?excelExportProfileId=9"));
    }

    [Fact]
    public async Task ExporterMarkedAsFavouriteShowsSoAndCanBeUnmarked()
    {
        using var portal = new PortalFactory();
        var (browser, assessment) = await SignInToAssessmentWithSixFindingsAsync(portal);

        // The toggle answers with a redirect whose Location the test follows itself, so the client
        // must hand back the redirect instead of following it.
        var marked = await browser.GetAsync($"/Export/AddRemoveFavorite?addToFavorite=true&exporterName=Sqlite&assessmentId={assessment}");
        var index = await browser.GetStringAsync(marked.Headers.Location.OriginalString);
        Assert.Contains("Marked as favourite", index);
        // The favourite entry links to the exporter's own page for this assessment.
        Assert.Contains($"href=\"/Export/Sqlite?assessmentId={assessment}\"", index);

        await browser.GetAsync($"/Export/AddRemoveFavorite?addToFavorite=false&exporterName=Sqlite&assessmentId={assessment}");
        // After unmarking, the index is fetched directly instead of through the redirect.
        Assert.DoesNotContain("Marked as favourite", await browser.GetStringAsync("/Export/Index?assessmentId=" + assessment));
    }

    /// <summary>
    /// Creates the admin user and signs in. It adds an assessment with one host whose six findings
    /// carry plugin ids 1 to 6, and returns the client together with the assessment id.
    /// </summary>
    private static async Task<(HttpClient, int)> SignInToAssessmentWithSixFindingsAsync(PortalFactory portal)
    {
        await portal.CreateUserAsync(PortalFactory.AdminEmail);
        var findings = Enumerable.Range(1, 6).Select(x => new Vulnerability { PluginId = x.ToString() }).ToList();
        return (await portal.SignInAsync(PortalFactory.AdminEmail), portal.AddAssessment(new Host { Ip = "10.0.0.1", Name = "web", Vulnerabilities = findings }));
    }
}
