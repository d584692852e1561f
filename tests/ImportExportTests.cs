/*
 * Runs every registered importer over a sample file in the Data folder, calling IImportService
 * directly instead of the pages. It then reads the target assessment's hosts and findings back
 * through DataContext. Each host is reduced to one string, so a whole sample is checked in a
 * single assertion, with extra checks for fields that only some formats carry. A second theory
 * hands each importer a file of another format and expects a failed result with a message, not an
 * exception.
 */
using FenveTix;
using Microsoft.EntityFrameworkCore;
using ServiceLayer.Importers;
using ServiceLayer.Interfaces;
using Xunit;

namespace PelvoZa.Tests;

public class ImportExportTests
{
    /// <summary>
    /// Each registered importer, by its name, reads a sample of its format. Expected: per host
    /// (by IP) its name and its findings' severities.
    /// </summary>
    [Theory]
    [InlineData("Nessus", "nessus.nessus", "192.0.2.50 web01.example.test: High,Medium | 192.0.2.60 192.0.2.60: Critical,Informational", "CVE-2017-0144")]
    [InlineData("Nmap", "nmap.xml", "192.0.2.80 db01.example.test: Informational,Informational,Informational,Informational,Informational | 2001:db8::80 2001:db8::80: Informational,Informational", null)]
    [InlineData("Burp", "burp.xml", "192.0.2.90 https://shop.example.test: High,Informational,Low,Medium", null)]
    [InlineData("OpenVAS", "openvas.xml", "192.0.2.10 www.example.test: High,Informational | 192.0.2.20 192.0.2.20: Low,Medium", "CVE-2016-2183")]
    [InlineData("Nexpose", "nexpose.xml", "192.0.2.100 192.0.2.100: High,Informational,Low,Medium", "CVE-2016-2183")]
    [InlineData("OwaspZap", "zap.xml", "192.0.2.110 http://192.0.2.110:8080: High,Medium", null)]
    [InlineData("NCATS", "ncats.csv", "192.0.2.120 192.0.2.120: Critical,Medium | 192.0.2.130 192.0.2.130: Low", "CVE-2021-44228")]
    [InlineData("Qualys", "qualys.xml", "192.0.2.30 mail.example.test: Informational,Low | 192.0.2.40 192.0.2.40: Critical,Medium", null)]
    [InlineData("CSV", "csv.csv", "192.0.2.140 app01.example.test: High,Low | 192.0.2.150 app02.example.test: Medium", null)]
    [InlineData("CODA", "coda.xlsx", "192.0.2.180 srv-a: Critical,High | 192.0.2.190 srv-b: Medium", "CVE-2023-48795")]
    [InlineData("CrowdStrike", "crowdstrike.csv", "192.0.2.160 WS-0012: Critical,Medium | 192.0.2.170 WS-0034: Low", "CVE-2019-1552")]
    public async Task ImporterPutsTheHostsAndFindingsIntoTheAssessment(string importer, string file, string expected, string cve)
    {
        using var portal = new PortalFactory();
        var assessmentId = portal.AddAssessment();

        var result = await ImportAsync(portal, importer, file, assessmentId);

        Assert.True(result.ActionSuccessful, result.ErrorMessage);
        Assert.True(result.TotalExecutionTime > TimeSpan.Zero);
        // Hosts are ordered by IP and loaded together with their findings in one query.
        var hosts = portal.Service<DataContext>().Hosts.Include(x => x.Vulnerabilities).Where(x => x.AssessmentId == assessmentId).OrderBy(x => x.Ip).ToList();
        // Each host becomes "ip name: severities", joined by " | ". Severities are sorted as
        // strings, so the order is alphabetical rather than by rank, for example
        // High,Informational,Low,Medium.
        Assert.Equal(expected, string.Join(" | ", hosts.Select(h => $"{h.Ip} {h.Name}: {string.Join(",", h.Vulnerabilities.Select(x => x.Severity).Order())}")));
        // Fields specific to one format are checked only for the importer named in each condition.
        if (importer == "Nmap")
        {
            Assert.Superset(new HashSet<string> { "Port 443/tcp was found to be closed", "Port 161/udp was found to be open" }, hosts[0].Vulnerabilities.Select(x => x.Description).ToHashSet());
        }
        if (importer == "Burp")
        {
            Assert.Contains(hosts.Single().Vulnerabilities, x => x.Request == "POST /login HTTP/1.1\nHost: shop.example.test\n\nuser=alice" && x.Response.StartsWith("HTTP/1.1 302 Found"));
        }
        if (importer == "Nexpose")
        {
            var relay = hosts.Single().Vulnerabilities.Single(x => x.PluginId == "smtp-general-openrelay");
            // MoreInformation holds the finding's links joined by Environment.NewLine.
            Assert.Equal(("true", "https://www.rfc-editor.org/rfc/rfc2505" + Environment.NewLine + "https://www.rfc-editor.org/rfc/rfc5321"), (relay.ExploitAvailable, relay.MoreInformation));
        }
        if (cve != null)
        {
            // CveNumbers holds several ids separated by Environment.NewLine; ?. together with ==
            // true makes a finding without CVE numbers count as no match.
            Assert.Contains(hosts.SelectMany(x => x.Vulnerabilities), x => x.CveNumbers?.Split(Environment.NewLine).Contains(cve) == true);
        }
    }

    [Theory]
    [InlineData("Nessus", "ncats.csv")]
    [InlineData("Nmap", "ncats.csv")]
    [InlineData("Burp", "ncats.csv")]
    [InlineData("OpenVAS", "ncats.csv")]
    [InlineData("Nexpose", "ncats.csv")]
    [InlineData("OwaspZap", "ncats.csv")]
    [InlineData("Qualys", "ncats.csv")]
    [InlineData("CODA", "ncats.csv")]
    [InlineData("NCATS", "nmap.xml")]
    [InlineData("CSV", "nmap.xml")]
    [InlineData("CrowdStrike", "nmap.xml")]
    public async Task FileOfAnotherFormatComesBackAsAFailedResult(string importer, string file)
    {
        using var portal = new PortalFactory();

        // A failing import must come back as a result with ActionSuccessful false and a message;
        // an exception thrown here would fail the test instead.
        var result = await ImportAsync(portal, importer, file, portal.AddAssessment());

        Assert.False(result.ActionSuccessful);
        Assert.False(string.IsNullOrEmpty(result.ErrorMessage));
    }

    /// <summary>
    /// Imports a copy of the sample, as the Nessus importer rewrites its file; CSV goes through
    /// ImportCsvAsync with its delimiter.
    /// </summary>
    private static async Task<ImportingResult> ImportAsync(PortalFactory portal, string importer, string file, int assessmentId)
    {
        // GetTempFileName creates an empty file, which is why the copy needs overwrite set to
        // true.
        var copy = Path.GetTempFileName();
        File.Copy(Path.Combine("Data", file), copy, true);
        var importService = portal.Service<IImportService>();
        // CSV takes its own method with a comma delimiter, and every other format is looked up by
        // name; both paths pass the same flags.
        var result = importer == "CSV"
            ? await importService.ImportCsvAsync(copy, ",", assessmentId, false, true, false, true, true, true, true, true)
            : await importService.GetImporter(importer).ImportAsync(copy, assessmentId, false, true, false, true, true, true, true, true);
        // The copy is deleted only after the import has returned.
        File.Delete(copy);
        return result;
    }
}
