/*
 * Starts the portal in memory through PortalFactory and drives it like a browser: signing in and
 * out, a refused password, pages that open without signing in, the update notice, and a start that
 * fails on a broken database. The home page is read through HomeAsync, whose first request must
 * answer with a redirect. The update test runs its own HTTP listener and passes that listener's
 * address to the portal as configuration.
 */
using System.Net;
using System.Net.Sockets;
using FenveTix;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace PelvoZa.Tests;

public class StartTests
{
    [Fact]
    public async Task AdminSignsInSeesHomeAndSignsOut()
    {
        using var portal = new PortalFactory();
        await portal.CreateUserAsync(PortalFactory.AdminEmail, administrator: true);
        var browser = await portal.SignInAsync(PortalFactory.AdminEmail);

        Assert.Contains("Signed in as " + PortalFactory.AdminEmail, await HomeAsync(browser));

        var signOut = await browser.PostFormAsync("/User/Logout", new());
        // Sign-out answers with a redirect whose address is relative.
        Assert.Equal("/User/Login", signOut.Headers.Location.OriginalString);
        var afterSignOut = await browser.GetAsync("/");
        // Once the user is signed out, the home page redirects to the absolute login address.
        // StartsWith lets that address carry a query after the path.
        Assert.StartsWith("https://localhost/User/Login", afterSignOut.Headers.Location.ToString());
    }

    [Fact]
    public async Task WrongPasswordIsRefused()
    {
        using var portal = new PortalFactory();
        await portal.CreateUserAsync(PortalFactory.AdminEmail);
        var browser = portal.CreateBrowser();

        var response = await browser.PostFormAsync("/User/Login", new() { ["Email"] = PortalFactory.AdminEmail, ["Password"] = "wrong" });

        // A refused login gives no redirect: the form comes back with status 200 and the error in
        // its body.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("Invalid e-mail or password.", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task BetaVersionAndApiDescriptionOpen()
    {
        using var portal = new PortalFactory();
        // This browser is never signed in, so both pages must open without a session.
        var browser = portal.CreateBrowser();

        Assert.Contains("This is a beta version", await browser.GetStringAsync("/BetaVersion"));
        Assert.Contains("\"ReportQueryDataBaseClass\"", await browser.GetStringAsync("/swagger/v1/swagger.json"));
    }

    [Fact]
    public async Task HomeShowsTheNoticeWhenTheUpdateServerOffersANewerVersion()
    {
        // Binding to port 0 lets the system pick a free port, which is read and then released for
        // HttpListener to take.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using var updateServer = new HttpListener();
        updateServer.Prefixes.Add($"http://127.0.0.1:{port}/");
        updateServer.Start();
        // Answers exactly one request with the changelog file from the test output and then closes
        // the response. The task is not awaited.
        _ = Task.Run(async () =>
        {
            var context = await updateServer.GetContextAsync();
            var changelog = await File.ReadAllBytesAsync("Data/portal_changelog.txt");
            await context.Response.OutputStream.WriteAsync(changelog);
            context.Response.Close();
        });

        // The override points the portal's update check at the local listener.
        using var portal = new PortalFactory(new() { ["UpdateChangelogAddress"] = $"http://127.0.0.1:{port}/portal_changelog.txt" });
        await portal.CreateUserAsync(PortalFactory.AdminEmail);
        var browser = await portal.SignInAsync(PortalFactory.AdminEmail);

        Assert.Contains("A new version of MeldeVex Portal is available.", await HomeAsync(browser));
    }

    [Fact]
    public async Task NothingIsServedWhenTheDatabaseCannotBeMigrated()
    {
        var database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        // Text that is not an SQLite database makes the migration at start fail.
        File.WriteAllText(database, "not a database");
        using var factory = new PortalFactory();
        // Replaces the database options with ones that name the broken file.
        using var portal = factory.WithWebHostBuilder(builder => builder.ConfigureServices(services =>
            services.ConfigureDbContext<DataContext>(options => options.UseSqlite("Data Source=" + database))));

        // The start ends before the server starts, so no request is answered.
        await Assert.ThrowsAsync<InvalidOperationException>(() => portal.CreateClient().GetAsync("/BetaVersion"));
        File.Delete(database);
    }

    /// <summary>
    /// The first visit of the home page asks for updates and comes back with the answer.
    /// </summary>
    private static async Task<string> HomeAsync(HttpClient browser)
    {
        var first = await browser.GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, first.StatusCode);
        return await browser.GetStringAsync("/");
    }
}
