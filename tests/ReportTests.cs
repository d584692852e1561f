/*
 * Creates reports from the seeded templates and checks the resulting OpenXML word-processing
 * documents. Read first validates each one with OpenXmlValidator, then reduces it to its body text
 * followed by its chart values. StartAsync prepares a user and an assessment filled by a sample
 * import, and hands the PortalFactory back for the test to dispose. Some tests go through the
 * report page with the signed-in client, while others edit a template's file in memory with
 * ChangedTemplateAsync and pass it to IReportService.CreateReportAsync. The rest drive the
 * template pages: add, edit, preview image, favourites, deletion and converting an older template.
 */
using System.Net;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Wordprocessing;
using FenveTix;
using FenveTix.Entities;
using Microsoft.AspNetCore.Hosting;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;
using Xunit;

namespace PelvoZa.Tests;

public class ReportTests
{
    /// <summary>
    /// A signed-in user and an assessment holding the OpenVAS sample (four findings on 192.0.2.10 and
    /// 192.0.2.20), compared with an empty previous assessment, so that both hosts are new.
    /// </summary>
    private static async Task<(PortalFactory Portal, HttpClient Browser, int AssessmentId)> StartAsync()
    {
        // The factory is not disposed here; each caller wraps it in a using block.
        var portal = new PortalFactory();
        await portal.CreateUserAsync(PortalFactory.AdminEmail);
        var browser = await portal.SignInAsync(PortalFactory.AdminEmail);
        // The project is saved through DataContext first, so its Id is set before the assessments
        // refer to it.
        var project = new Project { Name = "p" };
        var context = portal.Service<DataContext>();
        context.Add(project);
        context.SaveChanges();
        var assessments = portal.Service<IAssessmentService>();
        var previousId = await assessments.AddAsync(new AssessmentDto { Name = "previous", ProjectId = project.Id });
        var assessmentId = await assessments.AddAsync(new AssessmentDto { Name = "current", ProjectId = project.Id });
        // As ImportExportTests expects of this sample, the first host gets a High and an
        // Informational finding and the second a Low and a Medium one.
        await portal.Service<IImportService>().GetImporter(ImporterHelpers.OpenVas).ImportAsync("Data/openvas.xml", assessmentId, false, false, false, true, true, true, true, true);
        await portal.Service<IHostService>().IdentifyNewAndDecommissionedHostsAsync(assessmentId, previousId);
        return (portal, browser, assessmentId);
    }

    /// <summary>
    /// The report as the create page downloads it, checked to be a valid document: its text, then
    /// the values of its charts.
    /// </summary>
    private static async Task<string> ReportAsync(HttpClient browser, int templateId, int assessmentId)
    {
        // An empty form is posted; the template and the assessment travel in the query string.
        var response = await browser.PostFormAsync($"/Report/Create?templateId={templateId}&assessmentId={assessmentId}", new());
        return Read(await response.Content.ReadAsByteArrayAsync());
    }

    private static string Read(byte[] report)
    {
        using var document = WordprocessingDocument.Open(new MemoryStream(report), false);
        // Any schema error in the generated document fails the test here, before its text is read.
        Assert.Empty(new OpenXmlValidator().Validate(document));
        // Only literal number caches are read, across every chart part of the main document part.
        var chartValues = document.MainDocumentPart.ChartParts.SelectMany(x => x.ChartSpace.Descendants<NumberLiteral>()).SelectMany(x => x.Descendants<NumericPoint>());
        // InnerText joins paragraphs and cells with no separator, which is why the expected
        // strings run words and numbers together. One space and the comma-joined chart values
        // follow, for example " 0,1,1,1,1".
        return document.MainDocumentPart.Document.Body.InnerText + " " + string.Join(",", chartValues.Select(x => x.InnerText));
    }

    /// <summary>
    /// The file of a seeded template, changed as its author might change it in Word.
    /// </summary>
    private static async Task<byte[]> ChangedTemplateAsync(PortalFactory portal, int templateId, Action<WordprocessingDocument> change)
    {
        // Template files live under the web root in templates/files.
        var folder = Path.Combine(portal.Service<IWebHostEnvironment>().WebRootPath, "templates", "files");
        // The bytes are written into a new MemoryStream instead of being wrapped, so the stream
        // can grow when the edited package is saved.
        var stream = new MemoryStream();
        stream.Write(await portal.Service<ITemplateService>().GetTemplateFileAsync(templateId, folder));
        using (var document = WordprocessingDocument.Open(stream, true))
        {
            // The package writes its changes back to the stream when disposed, so ToArray must
            // come after the using block.
            change(document);
        }
        return stream.ToArray();
    }

    private static async Task<HttpResponseMessage> UploadAsync(HttpClient browser, string url, string field, string file)
    {
        // The token is scraped from the page's hidden input; the pattern only matches with the
        // attributes in the order name, type, value.
        var page = await browser.GetStringAsync(url);
        var form = new MultipartFormDataContent
        {
            { new StringContent(Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value), "__RequestVerificationToken" },
            { new ByteArrayContent(File.ReadAllBytes(file)), field, Path.GetFileName(file) }
        };
        return await browser.PostAsync(url, form);
    }

    /// <summary>
    /// Worked through from the sample: the first host has two findings, one of them High; the
    /// second has Low and Medium, so its highest is Medium. Both hosts are new and none is
    /// decommissioned. The chart values 0,1,1,1,1 match no critical finding and one finding at each
    /// other level.
    /// </summary>
    [Theory]
    [InlineData(1, "Host 192.0.2.10 (www.example.test)Number of vulnerabilities: 2, of which critical or high: 1")]
    [InlineData(2, "SSL/TLS: Report Vulnerable Cipher Suites for HTTPSSeverityHigh")]
    [InlineData(3, "Affected hosts192.0.2.20:22")]
    [InlineData(4, "The assessment found 4 vulnerabilities on 2 hosts.")]
    [InlineData(5, " 0,1,1,1,1")]
    [InlineData(6, " 0,1,1,1,1")]
    [InlineData(7, "Host: 192.0.2.20, findings: 2, highest severity: Medium")]
    [InlineData(8, "192.0.2.10443SSL/TLS: Report Vulnerable Cipher Suites for HTTPSHigh")]
    [InlineData(9, "Host192.0.2.20:22")]
    [InlineData(10, "New hosts: 2, decommissioned hosts: 0")]
    [InlineData(11, "192.0.2.10www.example.test2")]
    public async Task EverySeededTemplateMakesAReportOfTheAssessment(int templateId, string expected)
    {
        var (portal, browser, assessmentId) = await StartAsync();
        using (portal)
        {
            // The create page names the assessment before the report is downloaded.
            Assert.Contains("current", await browser.GetStringAsync($"/Report/Create?templateId={templateId}&assessmentId={assessmentId}"));
            Assert.Contains(expected, await ReportAsync(browser, templateId, assessmentId));
        }
    }

    [Fact]
    public async Task ChartsOfAnAssessmentWithoutFindingsShowZeros()
    {
        using var portal = new PortalFactory();
        await portal.CreateUserAsync(PortalFactory.AdminEmail);
        var browser = await portal.SignInAsync(PortalFactory.AdminEmail);
        var assessmentId = portal.AddAssessment();

        foreach (var templateId in new[] { 4, 5, 6 })
        {
            // With no findings, each charting template must end with five zero values.
            Assert.EndsWith(" 0,0,0,0,0", await ReportAsync(browser, templateId, assessmentId));
        }
    }

    [Fact]
    public async Task BarChartShowsEveryRowOfItsQuery()
    {
        var (portal, _, assessmentId) = await StartAsync();
        using (portal)
        {
            // The single text node starting with SELECT holds the chart's query. It is replaced by
            // one that gives two columns, Findings and High, per host.
            var template = await ChangedTemplateAsync(portal, 6, document =>
                document.MainDocumentPart.Document.Descendants<Text>().Single(x => x.Text.StartsWith("SELECT")).Text =
                    "SELECT COUNT(*) AS Findings, TOTAL(SeverityNumber >= 3) AS High FROM %TABLENAME% GROUP BY Ip ORDER BY IpSortValue");

            var report = await portal.Service<IReportService>().CreateReportAsync(assessmentId, 6, template, false);

            // Worked through: the first host has 2 findings, 1 of them at SeverityNumber 3 or
            // more; the second has 2 and none. Rows (2,1) and (2,0) come out column by column as
            // 2,2,1,0.
            Assert.EndsWith(" 2,2,1,0", Read(report));
        }
    }

    [Fact]
    public async Task ReportIsRefusedWhileAnotherUsersReportHoldsTheLock()
    {
        var (portal, browser, assessmentId) = await StartAsync();
        using (portal)
        {
            // The lock is set in another user's name before the signed-in admin asks for a report.
            await portal.Service<IConfigurationService>().ReportLockAsync(true, "other@portal.test");

            // Asking twice shows that a refused request does not release the lock.
            for (var attempt = 0; attempt < 2; attempt++)
            {
                var response = await browser.PostFormAsync($"/Report/Create?templateId=4&assessmentId={assessmentId}", new());
                Assert.Contains("Can not create report.", await response.Content.ReadAsStringAsync());
            }
        }
    }

    [Fact]
    public async Task SeverityCellsTakeTheTemplateColours()
    {
        var (portal, browser, assessmentId) = await StartAsync();
        using (portal)
        {
            var templates = portal.Service<ITemplateService>();
            var template = await templates.GetAsync(8);
            template.ChangeSeverityColors = true;
            // Reflection builds property names such as HighSeverityBackgroundColor from each
            // level, so all five levels get the same background and text colour.
            foreach (var severity in new[] { "Critical", "High", "Medium", "Low", "Informational" })
            {
                typeof(TemplateDto).GetProperty(severity + "SeverityName").SetValue(template, severity);
                typeof(TemplateDto).GetProperty(severity + "SeverityBackgroundColor").SetValue(template, "FF0000");
                // The text colour is given with a leading #, while the assertion below expects it
                // without one.
                typeof(TemplateDto).GetProperty(severity + "SeverityTextColor").SetValue(template, "#FFFFFF");
            }
            await templates.UpdateAsync(template);

            var response = await browser.PostFormAsync($"/Report/Create?templateId=8&assessmentId={assessmentId}", new());
            // The same template with cells that have no cell properties of their own.
            var withoutCellProperties = await ChangedTemplateAsync(portal, 8, document =>
                document.MainDocumentPart.Document.Descendants<TableCellProperties>().ToList().ForEach(x => x.Remove()));

            // Both the page's report and the one from the stripped template are checked, so
            // colouring must work even when a cell first has to gain its properties.
            foreach (var report in new[] { await response.Content.ReadAsByteArrayAsync(), await portal.Service<IReportService>().CreateReportAsync(assessmentId, 8, withoutCellProperties, false) })
            {
                Read(report);
                using var document = WordprocessingDocument.Open(new MemoryStream(report), false);
                // The check uses the first table cell whose whole text is exactly High.
                var cell = document.MainDocumentPart.Document.Body.Descendants<TableCell>().First(x => x.InnerText == "High");
                Assert.Equal("FF0000", cell.TableCellProperties.Shading.Fill);
                Assert.Equal("FFFFFF", cell.Descendants<RunProperties>().First().Color.Val);
            }
        }
    }

    [Fact]
    public async Task TemplateIsAddedEditedGivenAnImageMarkedAndDeleted()
    {
        using var portal = new PortalFactory();
        await portal.CreateUserAsync(PortalFactory.AdminEmail);
        var browser = await portal.SignInAsync(PortalFactory.AdminEmail);

        var added = await browser.PostFormAsync("/Report/Templates/Add", new() { ["Template.Name"] = "Mine", ["Template.TemplateFileName"] = "mine.docx", ["Template.Created"] = "2026-01-02" });
        // The new id is read from the list page the add redirects to, taken from the View link
        // next to the template's name.
        var id = int.Parse(Regex.Match(await browser.GetStringAsync(added.Headers.Location.OriginalString), "View\\?id=(\\d+)\">Mine<").Groups[1].Value);

        var edited = await browser.PostFormAsync("/Report/Templates/Edit", new() { ["Template.Id"] = id.ToString(), ["Template.Name"] = "Mine", ["Template.Version"] = "2.0", ["Template.TemplateFileName"] = "mine.docx" }, $"/Report/Templates/Edit?id={id}");
        // The edit redirects to the view page with a query string after the id.
        Assert.StartsWith($"/Report/Templates/View?id={id}&", edited.Headers.Location.OriginalString);
        Assert.Contains("<td>2.0</td>", await browser.GetStringAsync(edited.Headers.Location.OriginalString));

        // A file that is not an image is refused; a seeded preview image is taken.
        var refused = await UploadAsync(browser, $"/Report/Templates/EditImage?id={id}", "TemplateImage", "Data/openvas.xml");
        // A refused upload redirects with actionSuccessful=False and leaves no image behind.
        Assert.EndsWith("&actionSuccessful=False", refused.Headers.Location.OriginalString);
        Assert.Contains("no preview image", await browser.GetStringAsync($"/Report/Templates/EditImage?id={id}"));
        // A seeded preview image from the web root serves as a valid upload.
        var preview = Path.Combine(portal.Service<IWebHostEnvironment>().WebRootPath, "templates", "images", "Content control repeat.png");
        await UploadAsync(browser, $"/Report/Templates/EditImage?id={id}", "TemplateImage", preview);
        var image = await browser.GetAsync($"/Report/Templates/EditImage?id={id}&handler=Download");
        // Download returns the same bytes, under a file name that replaces the spaces of the
        // upload's name with underscores and adds a suffix.
        Assert.Equal(File.ReadAllBytes(preview), await image.Content.ReadAsByteArrayAsync());
        Assert.StartsWith("Content_control_repeat_", image.Content.Headers.ContentDisposition.FileName);
        // Delete is a GET handler; afterwards the page again reports that there is no image.
        await browser.GetAsync($"/Report/Templates/EditImage?id={id}&handler=Delete");
        Assert.Contains("no preview image", await browser.GetStringAsync($"/Report/Templates/EditImage?id={id}"));

        await browser.GetAsync($"/Report/Templates/AddRemoveFavorite?addToFavorite=true&templateId={id}&assessmentId=0");
        // While the template is marked, the list offers unmarking (addToFavorite=False), and
        // afterwards marking again; the & appears encoded in the HTML.
        Assert.Contains($"addToFavorite=False&amp;templateId={id}&", await browser.GetStringAsync("/Report/Templates/List"));
        await browser.GetAsync($"/Report/Templates/AddRemoveFavorite?addToFavorite=false&templateId={id}&assessmentId=0");
        Assert.Contains($"addToFavorite=True&amp;templateId={id}&", await browser.GetStringAsync("/Report/Templates/List"));

        var deleted = await browser.PostFormAsync($"/Report/Templates/Delete?id={id}", new());
        Assert.StartsWith("/Report/Templates/List?", deleted.Headers.Location.OriginalString);
        // Once the template is deleted, its edit page answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await browser.GetAsync($"/Report/Templates/Edit?id={id}")).StatusCode);
    }

    [Fact]
    public async Task ConvertedOlderTemplateMakesAReport()
    {
        var (portal, browser, assessmentId) = await StartAsync();
        using (portal)
        {
            var converted = await UploadAsync(browser, "/Report/Templates/Convert", "TemplateFile", "Data/older-template.docx");
            // The converted file keeps the upload's name with _converted added before the
            // extension.
            Assert.Equal("older-template_converted.docx", converted.Content.Headers.ContentDisposition.FileName);

            // The converted bytes stand in for the file of template 8 for this one report.
            var report = await portal.Service<IReportService>().CreateReportAsync(assessmentId, 8, await converted.Content.ReadAsByteArrayAsync(), false);

            var text = Read(report);
            // The report's text starts with the template's heading and its counts of four findings
            // and two hosts, then the table header and the first row.
            Assert.StartsWith("Older templateFindings: 4Hosts: 2IPPortServiceVulnerability192.0.2.10443", text);
        }
    }
}
