/*
 * Uploads CSV files through the import page as a multipart form, then checks the page's JSON
 * answer and the rows that end up in the assessment. Each test signs in as the admin on a fresh
 * assessment. ImportAsync is internal so that ExportPagesTests can re-import an exported file with
 * it.
 */
using System.Text.Json;
using ServiceLayer.Enums;
using ServiceLayer.Interfaces;
using Xunit;

namespace PelvoZa.Tests;

public class ImportPageTests
{
    /// <summary>
    /// Three findings on two hosts, plugins 1 and 2 on one host and 3 on the other, so one import
    /// reports 2 hosts and 3 vulnerabilities.
    /// </summary>
    private const string HandWritten = "Ip,HostName,PluginId,PluginName,Port,Severity\n10.0.0.1,web,1,Old TLS,443,High\n10.0.0.1,web,2,Listing,80,Low\n10.0.0.2,db,3,Default password,5432,Critical\n";

    [Fact]
    public async Task EachCsvFileOfAnUploadIsImported()
    {
        using var portal = new PortalFactory();
        var (browser, target) = await SignInToNewAssessmentAsync(portal);

        // more.csv has only three columns and is uploaded first; the message reports each file in
        // upload order.
        var answer = await ImportAsync(browser, target, ",", ("more.csv", "Ip,PluginId,Severity\n10.9.9.9,9,Medium\n"), ("hand.csv", HandWritten));

        Assert.True(answer.GetProperty("success").GetBoolean());
        var message = answer.GetProperty("message").GetString();
        Assert.Matches("File \"more.csv\" imported[^\"]*Imported 1 hosts and 1 vulnerabilities[^\"]*File \"hand.csv\" imported[^\"]*Imported 2 hosts and 3 vulnerabilities", message);
        var rows = await portal.Service<IHostVulnerabilityService>().GetAsync(target, FilterType.Assessment, false);
        // Rows come back in import order: the single row of more.csv, then the three rows of
        // hand.csv.
        Assert.Equal(["10.9.9.9/9", "10.0.0.1/1", "10.0.0.1/2", "10.0.0.2/3"], rows.Select(x => x.Ip + "/" + x.PluginId));
    }

    [Fact]
    public async Task SecondUploadWithTheDuplicateFilterImportsNoDuplicates()
    {
        using var portal = new PortalFactory();
        var (browser, assessment) = await SignInToNewAssessmentAsync(portal);
        await ImportAsync(browser, assessment, ",", ("hand.csv", HandWritten));

        // The same file again, with duplicate filtering on, adds nothing; the message counts zero
        // hosts as well as zero findings.
        var answer = await ImportAsync(browser, assessment, ",", ("hand.csv", HandWritten));

        Assert.Contains("Imported 0 hosts and 0 vulnerabilities", answer.GetProperty("message").GetString());
        Assert.Equal(3, (await portal.Service<IHostVulnerabilityService>().GetAsync(assessment, FilterType.Assessment, false)).Count);
    }

    [Fact]
    public async Task TwoCharacterDelimiterIsRefusedAndAFileThatIsNotCsvFails()
    {
        using var portal = new PortalFactory();
        var (browser, assessment) = await SignInToNewAssessmentAsync(portal);

        // A two-character delimiter fails model validation, and the XML file fails as CSV; the
        // empty check below shows that neither attempt imported anything.
        var refused = await ImportAsync(browser, assessment, ";;", ("hand.csv", HandWritten));
        var failed = await ImportAsync(browser, assessment, ",", ("qualys.xml", File.ReadAllText("Data/qualys.xml")));

        Assert.Equal("Import failed, model invalid", refused.GetProperty("message").GetString());
        Assert.False(failed.GetProperty("success").GetBoolean());
        Assert.Contains("Error while parsing the CSV file", failed.GetProperty("message").GetString());
        // Neither attempt leaves rows behind in the assessment.
        Assert.Empty(await portal.Service<IHostVulnerabilityService>().GetAsync(assessment, FilterType.Assessment, false));
    }

    private static async Task<(HttpClient, int)> SignInToNewAssessmentAsync(PortalFactory portal)
    {
        await portal.CreateUserAsync(PortalFactory.AdminEmail);
        return (await portal.SignInAsync(PortalFactory.AdminEmail), portal.AddAssessment());
    }

    /// <summary>
    /// Uploads the files as the page's form does, with its default options, and reads the answer.
    /// </summary>
    internal static async Task<JsonElement> ImportAsync(HttpClient browser, int assessmentId, string delimiter, params (string Name, object Content)[] files)
    {
        // The antiforgery token is taken for the page first, and filterDuplicateVulnerabilities is
        // always sent as true.
        var url = "/Import/Csv?assessmentId=" + assessmentId;
        var form = new MultipartFormDataContent
        {
            { new StringContent(await browser.FormTokenAsync(url)), "__RequestVerificationToken" },
            { new StringContent(delimiter), "Delimiter" },
            { new StringContent("true"), "filterDuplicateVulnerabilities" },
        };
        foreach (var (name, content) in files)
        {
            // byte[] content is sent as raw bytes, and anything else is cast to string, so content
            // of another type throws InvalidCastException. Every file uses the field name "files".
            form.Add(content is byte[] bytes ? new ByteArrayContent(bytes) : new StringContent((string)content), "files", name);
        }
        var response = await browser.PostAsync(url, form);
        // The body is parsed as JSON whatever the status code.
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }
}
