/*
 * Checks the host and finding pages of an assessment and the JSON list APIs behind their tables.
 * Data is added straight through IHostService by AddHostAsync, and pages are read through the
 * signed-in client from AssessmentPagesTests.TwoAssessmentsAsync. Each test therefore sets up rows
 * in the service layer and checks them over HTTP. Handlers that change data answer with a
 * redirect, which FollowAsync follows to read the result message. The comparison tests make the
 * first assessment the previous one of the second before tagging hosts or findings as new,
 * decommissioned or fixed.
 */
using System.Net;
using System.Text.Json;
using FenveTix.Entities;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;
using Xunit;

namespace PelvoZa.Tests;

/// <summary>
/// Hosts and vulnerabilities of an assessment, through the pages and the list API.
/// </summary>
public class HostPagesTests
{
    [Fact]
    public async Task TheHostListShowsCountsPerSeverityAndAtMostFiveRowsToAnUnlicensedUser()
    {
        using var portal = new PortalFactory();
        var (browser, _, first, _) = await AssessmentPagesTests.TwoAssessmentsAsync(portal);
        // This host gets severities 4, 4 and 2, which the API counts as two critical and one
        // medium; the next five hosts have no findings.
        await AddHostAsync(portal, first, "10.0.0.1", "web", ("p1", 4), ("p2", 4), ("p3", 2));
        for (int i = 2; i <= 6; i++)
        {
            await AddHostAsync(portal, first, $"10.0.0.{i}", $"host{i}");
        }

        // The list page only carries the API address in data-url; its rows come from the API,
        // which is called directly below.
        Assert.Contains($"data-url=\"/api/hosts?assessmentId={first}\"", await browser.GetStringAsync($"/Hosts/List?assessmentId={first}"));
        // Even with skip=5, the answer starts at the first host by IP and holds five rows.
        // recordsTotal counts all six hosts, and recordsFiltered counts the five returned.
        var answer = await ApiAsync(browser, $"/api/hosts?assessmentId={first}&sortColumn=IP&skip=5");
        Assert.Equal(6, answer.GetProperty("recordsTotal").GetInt32());
        Assert.Equal(5, answer.GetProperty("recordsFiltered").GetInt32());
        var web = answer.GetProperty("data")[0];
        Assert.Equal(5, answer.GetProperty("data").GetArrayLength());
        // Worked through: total 3 for p1, p2 and p3; critical 2 from the two severity-4 findings;
        // medium 1 from the severity-2 finding.
        Assert.Equal(("web", 3, 2, 1), (web.GetProperty("name").GetString(), web.GetProperty("numberOfVulnerabilities").GetInt32(),
            web.GetProperty("numberOfCriticalVulnerabilities").GetInt32(), web.GetProperty("numberOfMediumVulnerabilities").GetInt32()));
    }

    [Fact]
    public async Task AHostIsAddedViewedEditedAndDeleted()
    {
        using var portal = new PortalFactory();
        var (browser, _, first, _) = await AssessmentPagesTests.TwoAssessmentsAsync(portal);
        // Without an assessment id, the add page shows a not-found message instead of a form.
        Assert.Contains("could not be found", await browser.GetStringAsync("/Hosts/Add"));

        var added = await browser.PostFormAsync("/Hosts/Add", new() { ["assessmentId"] = first.ToString(), ["Host.Name"] = "web", ["Host.Ip"] = "10.0.0.1" }, $"/Hosts/Add?assessmentId={first}");
        // The message carries the new host's ID, which is not known yet, so only the prefix is
        // checked and the id is looked up by IP below.
        Assert.StartsWith($"/Hosts/List?assessmentId={first}&resultMessage=Add%20host%20with%20ID", added.Headers.Location.OriginalString);
        var id = (await portal.Service<IHostService>().GetAsync("10.0.0.1", first)).Id;
        Assert.Contains("<h1>web (10.0.0.1)</h1>", await browser.GetStringAsync($"/Hosts/View?id={id}"));

        var edit = $"/Hosts/Edit?id={id}";
        var saved = await browser.PostFormAsync(edit, new() { ["Host.Id"] = id.ToString(), ["Host.AssessmentId"] = first.ToString(), ["Host.Name"] = "web-renamed", ["Host.Ip"] = "10.0.0.1" });
        // Only the name was changed; the heading of the page the redirect leads to must show the
        // new name.
        Assert.Contains("<h1>web-renamed (10.0.0.1)</h1>", await browser.GetStringAsync(saved.Headers.Location.OriginalString));

        var deleted = await browser.PostFormAsync($"/Hosts/Delete?id={id}", new() { ["id"] = id.ToString() });
        Assert.StartsWith($"/Hosts/List?assessmentId={first}&actionSuccessful=True", deleted.Headers.Location.OriginalString);
        // The service returns null for the deleted id, so the row itself is gone.
        Assert.Null(await portal.Service<IHostService>().GetAsync(id));
    }

    [Fact]
    public async Task NewAndDecommissionedHostsAreTaggedAgainstThePreviousAssessmentOnly()
    {
        using var portal = new PortalFactory();
        var (browser, _, first, second) = await AssessmentPagesTests.TwoAssessmentsAsync(portal);
        // "kept" is in both assessments with the same IP and name, "gone" is only in the first,
        // and "added" is only in the second.
        await AddHostAsync(portal, first, "10.0.0.1", "kept");
        await AddHostAsync(portal, first, "10.0.0.2", "gone");
        await AddHostAsync(portal, second, "10.0.0.1", "kept");
        await AddHostAsync(portal, second, "10.0.0.3", "added");
        var identify = $"/Hosts/List?assessmentId={second}&handler=IdentifyNewAndDecommissionedHosts";

        // Before a previous assessment is set, the handler answers with an error message.
        Assert.Contains("Error, no previous assessment configured.", await FollowAsync(browser, identify));
        await portal.Service<IAssessmentService>().ChangePreviousAssessment(second, first);
        Assert.Contains("Identified new and decommissioned hosts", await FollowAsync(browser, identify));
        // Running the handler a second time must leave the tags unchanged, as the assertion below
        // shows.
        await FollowAsync(browser, identify);

        var tags = (await ApiAsync(browser, $"/api/hosts?assessmentId={second}&sortColumn=Name")).GetProperty("data").EnumerateArray()
            .Select(x => x.GetProperty("name").GetString() + ":" + x.GetProperty("tags").GetString());
        // Sorted by name: the added host is tagged New, and the gone host from the first
        // assessment appears in the second's list tagged Decommissioned. The kept host has an
        // empty tag string.
        Assert.Equal(new[] { "added:New", "gone:Decommissioned", "kept:" }, tags);
    }

    [Fact]
    public async Task TheVulnerabilityListShowsTheFindingsOfTheAssessmentOrOfOneHost()
    {
        using var portal = new PortalFactory();
        var (browser, _, first, _) = await AssessmentPagesTests.TwoAssessmentsAsync(portal);
        // web has p1 at severity 4 and p2 at 1, and db has p3 at 3, so ascending severity gives
        // p2, p3, p1 and descending gives the reverse.
        var web = await AddHostAsync(portal, first, "10.0.0.1", "web", ("p1", 4), ("p2", 1));
        await AddHostAsync(portal, first, "10.0.0.2", "db", ("p3", 3));

        // In the HTML, the & between the two parameters is encoded as &amp;.
        Assert.Contains($"data-url=\"/api/vulnerabilities?assessmentId={first}&amp;hostId={web}\"", await browser.GetStringAsync($"/Vulnerabilities/List?assessmentId={first}&hostId={web}"));
        Assert.Equal(new[] { "p2", "p3", "p1" }, await PluginIdsAsync(browser, $"/api/vulnerabilities?assessmentId={first}&sortColumn=Severity"));
        Assert.Equal(new[] { "p1", "p3", "p2" }, await PluginIdsAsync(browser, $"/api/vulnerabilities?assessmentId={first}&sortColumn=Severity&sortDirection=desc"));
        // db has the higher IP, so its only finding, p3, comes first in descending IP order and
        // last in ascending order.
        Assert.Equal("p3", (await PluginIdsAsync(browser, $"/api/vulnerabilities?assessmentId={first}&sortColumn=IP&sortDirection=desc"))[0]);
        Assert.Equal("p3", (await PluginIdsAsync(browser, $"/api/vulnerabilities?assessmentId={first}&sortColumn=IP&sortDirection=asc"))[^1]);
        Assert.Equal(new[] { "p1", "p2" }, await PluginIdsAsync(browser, $"/api/vulnerabilities?assessmentId={first}&hostId={web}"));
        Assert.Equal("10.0.0.1", (await ApiAsync(browser, $"/api/vulnerabilities?assessmentId={first}&hostId={web}")).GetProperty("data")[0].GetProperty("ip").GetString());

        // An unknown assessment id still answers 200, with the message in the page body.
        var unknown = await browser.GetAsync("/Vulnerabilities/List?assessmentId=0");
        Assert.Equal(HttpStatusCode.OK, unknown.StatusCode);
        Assert.Contains("Could not load assessment, assessment ID 0 is unknown", await unknown.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task AFindingOpensWithItsFields()
    {
        using var portal = new PortalFactory();
        var (browser, _, first, _) = await AssessmentPagesTests.TwoAssessmentsAsync(portal);
        var web = await AddHostAsync(portal, first, "10.0.0.1", "web", ("p1", 4));
        // The host's single finding is fetched through the service to learn its id for the view
        // page.
        var finding = (await portal.Service<IVulnerabilityService>().GetAsync(web, ServiceLayer.Enums.FilterType.Host, true, null)).Single();

        var page = await browser.GetStringAsync($"/Vulnerabilities/View?id={finding.Id}");
        Assert.Contains("<h1>Finding p1</h1>", page);
        // Severity 4 shows as Critical, and the service name is the one AddHostAsync builds; \s*
        // lets the whitespace between the label and field elements vary.
        Assert.Matches("display-label\">Severity</div>\\s*<div class=\"display-field\">Critical<", page);
        Assert.Matches("display-label\">ServiceName</div>\\s*<div class=\"display-field\">svc-p1<", page);
    }

    [Fact]
    public async Task NewAndFixedFindingsAreTaggedAgainstThePreviousAssessment()
    {
        using var portal = new PortalFactory();
        var (browser, _, first, second) = await AssessmentPagesTests.TwoAssessmentsAsync(portal);
        // "kept" is in both assessments, "fixed" only in the first and "new" only in the second.
        // The first is then made the previous assessment of the second.
        await AddHostAsync(portal, first, "10.0.0.1", "web", ("kept", 4), ("fixed", 3));
        await AddHostAsync(portal, second, "10.0.0.1", "web", ("kept", 4), ("new", 2));
        await portal.Service<IAssessmentService>().ChangePreviousAssessment(second, first);

        Assert.Contains("Identified new and fixed vulnerabilities", await FollowAsync(browser, $"/Vulnerabilities/List?assessmentId={second}&handler=IdentifyNewAndFixed"));
        var tags = (await ApiAsync(browser, $"/api/vulnerabilities?assessmentId={second}&sortColumn=Plugin ID")).GetProperty("data").EnumerateArray()
            .Select(x => x.GetProperty("pluginId").GetString() + ":" + x.GetProperty("tags").GetString());
        // The finding present only in the first assessment shows in the second's list tagged
        // Fixed, the one only in the second is New, and the kept finding has no tag.
        Assert.Equal(new[] { "new:New", "kept:", "fixed:Fixed" }, tags);
    }

    /// <summary>
    /// A host of the assessment with one finding per (plugin id, severity number).
    /// </summary>
    private static async Task<int> AddHostAsync(PortalFactory portal, int assessmentId, string ip, string name, params (string PluginId, int Severity)[] findings)
    {
        var hosts = portal.Service<IHostService>();
        // AddAsync returns the new id, and GetAsync loads the host object that
        // AddVulnerabilityAsync is given.
        var host = await hosts.GetAsync(await hosts.AddAsync(new HostDto { AssessmentId = assessmentId, Ip = ip, Name = name }));
        foreach (var (pluginId, severity) in findings)
        {
            // PluginName and ServiceName are built from the plugin id, which the finding view test
            // matches; every finding gets port 443.
            var finding = new Vulnerability { PluginId = pluginId, PluginName = "Finding " + pluginId, ServiceName = "svc-" + pluginId, Port = 443 };
            // SetSeverity takes the number; the tests above read 4 as Critical and 2 as Medium.
            finding.SetSeverity(severity);
            await hosts.AddVulnerabilityAsync(host, finding);
        }
        return host.Id;
    }

    private static async Task<JsonElement> ApiAsync(HttpClient browser, string url)
    {
        // GetStringAsync throws on a non-success status, so only successful answers reach the JSON
        // parser.
        return JsonDocument.Parse(await browser.GetStringAsync(url)).RootElement;
    }

    private static async Task<string[]> PluginIdsAsync(HttpClient browser, string url)
    {
        // Returns the pluginId of each element of data, in the order the API sent them.
        return (await ApiAsync(browser, url)).GetProperty("data").EnumerateArray().Select(x => x.GetProperty("pluginId").GetString()).ToArray();
    }

    /// <summary>
    /// The page a handler redirects to, with its message.
    /// </summary>
    private static async Task<string> FollowAsync(HttpClient browser, string url)
    {
        // If the first request is not answered with a redirect, Location is null and this line
        // throws.
        return await browser.GetStringAsync((await browser.GetAsync(url)).Headers.Location.OriginalString);
    }
}
