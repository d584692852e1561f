using System.Net;
using System.Text.RegularExpressions;
using FenveTix;
using FenveTix.Entities;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ServiceLayer.Interfaces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelvoZa.Tests;

/// <summary>
/// The program as it starts itself (Program.cs), on a database of its own.
/// </summary>
public class PortalFactory : WebApplicationFactory<Program>
{
    public const string AdminEmail = "admin@portal.test";
    public const string Password = "Secret-pass1";

    private readonly string _database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
    private readonly Dictionary<string, string> _settings;

    public PortalFactory(Dictionary<string, string> settings = null)
    {
        _settings = settings ?? new Dictionary<string, string>();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        foreach (var setting in _settings)
        {
            builder.UseSetting(setting.Key, setting.Value);
        }
        builder.ConfigureServices(services =>
            services.ConfigureDbContext<DataContext>(options => options.UseSqlite("Data Source=" + _database)));
    }

    /// <summary>
    /// A service as a request gets it, from a scope of its own.
    /// </summary>
    public T Service<T>()
    {
        return Services.CreateScope().ServiceProvider.GetRequiredService<T>();
    }

    /// <summary>
    /// An account made as --restoreaccess makes it, optionally an administrator.
    /// </summary>
    public async Task<ApplicationUser> CreateUserAsync(string email, bool administrator = false)
    {
        var userService = Service<IUserService>();
        var user = (await userService.CreateUserAsync(email, Password)).Item1;
        if (administrator)
        {
            await userService.AddUserAdministratorRoleAsync(user.Id);
        }
        return user;
    }

    /// <summary>
    /// A new project with one assessment that holds these hosts and their findings.
    /// </summary>
    public int AddAssessment(params Host[] hosts)
    {
        var context = Service<DataContext>();
        var assessment = new Assessment { Name = "Assessment", Project = new Project { Name = "Project" }, Hosts = hosts.ToList() };
        context.Add(assessment);
        context.SaveChanges();
        return assessment.Id;
    }

    public HttpClient CreateBrowser()
    {
        return CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri("https://localhost"), AllowAutoRedirect = false });
    }

    public async Task<HttpClient> SignInAsync(string email, string password = Password)
    {
        var browser = CreateBrowser();
        var response = await browser.PostFormAsync("/User/Login", new() { ["Email"] = email, ["Password"] = password });
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return browser;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        foreach (var file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(_database) + "*"))
        {
            File.Delete(file);
        }
    }
}

public static class BrowserExtensions
{
    /// <summary>
    /// Opens the form's page first, as a user would, and posts the form with its anti-forgery
    /// token.
    /// </summary>
    public static async Task<HttpResponseMessage> PostFormAsync(this HttpClient browser, string url, Dictionary<string, string> fields, string formPage = null)
    {
        fields["__RequestVerificationToken"] = await browser.FormTokenAsync(formPage ?? url);
        return await browser.PostAsync(url, new FormUrlEncodedContent(fields));
    }

    /// <summary>
    /// The anti-forgery token of the form on this page.
    /// </summary>
    public static async Task<string> FormTokenAsync(this HttpClient browser, string formPage)
    {
        var page = await browser.GetStringAsync(formPage);
        return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
    }
}
