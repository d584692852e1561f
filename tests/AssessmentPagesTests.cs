/*
 * Integration tests that drive the portal over HTTP as a signed-in user. Each test builds its own
 * PortalFactory, creates and signs in a user and adds projects and assessments through the pages.
 * The tests then check redirect Location headers, rendered HTML and the assessments JSON API. A
 * few read the assessment service directly to confirm stored state. SignedInAsync and
 * TwoAssessmentsAsync provide the shared setup.
 */
using System.Net;
using System.Text.RegularExpressions;
using ServiceLayer.Interfaces;
using Xunit;

namespace PelvoZa.Tests;

/// <summary>
/// Projects and assessments, through the pages a new user goes through.
/// </summary>
public class AssessmentPagesTests
{
    [Fact]
    public async Task ProjectsAreAddedAndListedWithLinksToTheirAssessments()
    {
        // Disposing the portal at the end of the test keeps one test's data away from the others.
        using var portal = new PortalFactory();
        var browser = await SignedInAsync(portal);

        foreach (var name in new[] { "Alpha", "Beta" })
        {
            var added = await browser.PostFormAsync("/Projects/Add", new() { ["Project.Name"] = name });
            // The Location header is read directly, so the client must not follow redirects. The
            // result message is URL-encoded, as in "Add%20project".
            Assert.StartsWith("/Projects/List?resultMessage=Add%20project", added.Headers.Location.OriginalString);
        }

        var refused = await browser.PostFormAsync("/Projects/Add", new() { ["Project.Name"] = "" });
        // The refused form comes back as a page, and its message reports ID 0.
        Assert.Contains("Add project with ID 0: the entered values are not valid.", await refused.Content.ReadAsStringAsync());
        var list = await browser.GetStringAsync("/Projects/List");
        // No project link has empty text, which shows the refused project never reached the list.
        Assert.DoesNotMatch("projectId=\\d+\"><", list);
        Assert.Matches("href=\"/Assessments/List\\?projectId=\\d+\">Alpha<", list);
        Assert.Matches("href=\"/Assessments/List\\?projectId=\\d+\">Beta<", list);
    }

    [Fact]
    public async Task AssessmentsAreAddedAndListedSortedButAnEmptyNameIsRefused()
    {
        using var portal = new PortalFactory();
        var (browser, projectId, _, _) = await TwoAssessmentsAsync(portal);

        var refused = await browser.PostFormAsync("/Assessments/Add", new() { ["Assessment.ProjectId"] = projectId.ToString(), ["Assessment.Name"] = "" }, $"/Assessments/Add?projectId={projectId}");
        // A refusal renders the form with 200 instead of redirecting.
        Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
        Assert.Contains("The Name field is required.", await refused.Content.ReadAsStringAsync());

        // The list page gets its rows from the API through this data-url.
        Assert.Contains("data-url=\"/api/assessments?projectId=" + projectId, await browser.GetStringAsync($"/Assessments/List?projectId={projectId}"));
        var rows = await browser.GetStringAsync($"/api/assessments?projectId={projectId}&draw=7&sortColumn=Start date&sortDirection=desc");
        // draw echoes the request's counter 7. With a descending start-date sort, Second
        // (2030-02-01) must come before First (2030-01-01), and recordsTotal must be 2.
        Assert.Matches("^\\{\"draw\":\"7\",\"recordsTotal\":2,\"recordsFiltered\":2,\"data\":\\[\\{\"id\":\\d+,\"name\":\"Second\".*\"name\":\"First\"", rows);
    }

    [Fact]
    public async Task AnAssessmentIsOpenedEditedAndViewed()
    {
        using var portal = new PortalFactory();
        var (browser, projectId, first, _) = await TwoAssessmentsAsync(portal);

        var edit = $"/Assessments/Edit?assessmentId={first}";
        Assert.Contains("value=\"First\"", await browser.GetStringAsync(edit));
        // The edit form posts the id and the project id along with the new name.
        var saved = await browser.PostFormAsync(edit, new() { ["Assessment.Id"] = first.ToString(), ["Assessment.ProjectId"] = projectId.ToString(), ["Assessment.Name"] = "First renamed" });

        // The trailing "&" requires more query values, such as the result message, after the
        // assessment id.
        Assert.StartsWith($"/Assessments/View?assessmentId={first}&", saved.Headers.Location.OriginalString);
        var view = await browser.GetStringAsync(saved.Headers.Location.OriginalString);
        Assert.Contains("<h1>First renamed</h1>", view);
        // The result message from the redirect shows on the view page.
        Assert.Contains($"Edit assessment with ID {first}: successful.", view);
        Assert.Contains($"href=\"/Hosts/List?assessmentId={first}\"", view);
    }

    [Fact]
    public async Task ThePreviousAssessmentIsChosenAndClearedAgain()
    {
        using var portal = new PortalFactory();
        var (browser, _, first, second) = await TwoAssessmentsAsync(portal);

        // The handler query value selects the named handler on the choice page.
        var choice = await browser.GetStringAsync($"/Assessments/ChangePreviousAssessment?handler=ChangePreviousAssessmentFromHostsList&assessmentId={first}");
        // The href is HTML-decoded because "&" inside it is rendered as "&amp;".
        var link = WebUtility.HtmlDecode(Regex.Match(choice, "href=\"([^\"]+)\">Second<").Groups[1].Value);
        var chosen = await browser.GetAsync(link);
        Assert.StartsWith($"/Hosts/List?assessmentId={first}&resultMessage=Previous%20assessment%20changed", chosen.Headers.Location.OriginalString);
        // The service is read directly to confirm the link was stored, not just displayed.
        Assert.Equal(second, await portal.Service<IAssessmentService>().GetPreviousAssessmentId(first));
        Assert.Contains("Previous assessment: Second", await browser.GetStringAsync(chosen.Headers.Location.OriginalString));

        // The same choice page offers the link that clears the choice.
        var clear = WebUtility.HtmlDecode(Regex.Match(choice, "href=\"([^\"]+)\">No previous assessment<").Groups[1].Value);
        Assert.StartsWith("/Hosts/List", (await browser.GetAsync(clear)).Headers.Location.OriginalString);
        Assert.Null(await portal.Service<IAssessmentService>().GetPreviousAssessmentId(first));
    }

    [Fact]
    public async Task SelectingOpensTheHostsListAndClosingLeadsBackToTheAssessments()
    {
        using var portal = new PortalFactory();
        var (browser, projectId, first, _) = await TwoAssessmentsAsync(portal);

        // Select redirects to exactly this URL, with no result message.
        var selected = await browser.GetAsync($"/Assessments/Select?assessmentId={first}");
        Assert.Equal($"/Hosts/List?assessmentId={first}", selected.Headers.Location.OriginalString);
        Assert.Contains($"href=\"/Vulnerabilities/List?assessmentId={first}\"", await browser.GetStringAsync(selected.Headers.Location.OriginalString));

        var closed = await browser.GetAsync($"/Assessments/Close?assessmentId={first}&projectId={projectId}");
        Assert.Equal($"/Assessments/List?projectId={projectId}", closed.Headers.Location.OriginalString);
        // After closing, the hosts list no longer links to this assessment's vulnerabilities.
        Assert.DoesNotContain($"href=\"/Vulnerabilities/List?assessmentId={first}\"", await browser.GetStringAsync(closed.Headers.Location.OriginalString));

        var unknown = await browser.GetAsync("/Assessments/Select?assessmentId=999");
        // An unknown id such as 999 leads back to the list, with a capitalised ResultMessage key.
        Assert.StartsWith("/Assessments/List?ResultMessage=Assessment%20with%20ID%20999%20could%20not%20be%20found.", unknown.Headers.Location.OriginalString);
    }

    [Fact]
    public async Task ADeletedAssessmentLeavesTheList()
    {
        using var portal = new PortalFactory();
        var (browser, projectId, first, _) = await TwoAssessmentsAsync(portal);

        var delete = $"/Assessments/Delete?assessmentId={first}";
        Assert.Contains("Delete the assessment First", await browser.GetStringAsync(delete));
        var deleted = await browser.PostFormAsync(delete, new() { ["id"] = first.ToString(), ["Assessment.Name"] = "First" });

        // The flag appears as "True" because that is how the bool is formatted in the query
        // string.
        Assert.StartsWith($"/Assessments/List?projectId={projectId}&actionSuccessful=True", deleted.Headers.Location.OriginalString);
        var rows = await browser.GetStringAsync($"/api/assessments?projectId={projectId}");
        Assert.DoesNotContain("\"First\"", rows);
        Assert.Contains("\"Second\"", rows);
    }

    /// <summary>
    /// Creates a user and returns an HttpClient that is already signed in as that user.
    /// </summary>
    internal static async Task<HttpClient> SignedInAsync(PortalFactory portal)
    {
        await portal.CreateUserAsync("user@portal.test");
        return await portal.SignInAsync("user@portal.test");
    }

    /// <summary>
    /// A new user signed in, with a project holding the assessments First and, starting later,
    /// Second, all added through the pages.
    /// </summary>
    internal static async Task<(HttpClient Browser, int ProjectId, int First, int Second)> TwoAssessmentsAsync(PortalFactory portal)
    {
        var browser = await SignedInAsync(portal);
        await browser.PostFormAsync("/Projects/Add", new() { ["Project.Name"] = "Alpha" });
        // The project has just been added and is the only one, so the first projectId in the list
        // is its id.
        var projectId = int.Parse(Regex.Match(await browser.GetStringAsync("/Projects/List"), "projectId=(\\d+)").Groups[1].Value);
        var ids = new List<int>();
        // Second starts a month after First, and the sort test depends on that.
        foreach (var (name, start) in new[] { ("First", "2030-01-01"), ("Second", "2030-02-01") })
        {
            var added = await browser.PostFormAsync("/Assessments/Add", new() { ["Assessment.ProjectId"] = projectId.ToString(), ["Assessment.Name"] = name, ["Assessment.StartDate"] = start }, $"/Assessments/Add?projectId={projectId}");
            // A successful add redirects to Select with the new id. The anchored pattern leaves an
            // empty group for any other Location, and int.Parse then throws.
            ids.Add(int.Parse(Regex.Match(added.Headers.Location.OriginalString, "^/Assessments/Select\\?assessmentId=(\\d+)$").Groups[1].Value));
        }
        // The ids come back in the order the assessments were added: First, then Second.
        return (browser, projectId, ids[0], ids[1]);
    }
}
