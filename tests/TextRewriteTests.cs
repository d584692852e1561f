/*
 * Tests the text rewrite pages of the transforms area, and the delete answers of the transform
 * service, against a portal with seeded rewrites. xUnit creates a new instance for each test. So
 * InitializeAsync seeds and signs in again for every test, and DisposeAsync drops that test's
 * portal.
 */
using System.Net;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;
using ServiceLayer.Services;
using Xunit;

namespace PelvoZa.Tests;

/// <summary>
/// Each test starts with a signed-in user and two text rewrites, added through the service as
/// nothing in the site adds one.
/// </summary>
public class TextRewriteTests : IAsyncLifetime
{
    private readonly PortalFactory _portal = new();
    private HttpClient _browser;
    /// <summary>
    /// Id of the first rewrite, the one the delete tests target. The second rewrite stays to show
    /// that only one is removed.
    /// </summary>
    private int _deleted;

    public async Task InitializeAsync()
    {
        var service = (TransformTextRewriteService)_portal.Service<ITransformTextRewriteService>();
        // The int that AddAsync answers with is kept as the id used in the delete URLs.
        _deleted = await service.AddAsync(new TransformTextRewriteDto { TextRewriteDescription = "Rename TLS findings", Description = "The server accepts TLS 1.0." });
        await service.AddAsync(new TransformTextRewriteDto { TextRewriteDescription = "Merge SMB signing" });
        await _portal.CreateUserAsync(PortalFactory.AdminEmail);
        _browser = await _portal.SignInAsync(PortalFactory.AdminEmail);
    }

    public Task DisposeAsync()
    {
        _portal.Dispose();
        return Task.CompletedTask;
    }

    [Fact]
    public async Task ListShowsBothTextRewrites()
    {
        var list = await _browser.GetStringAsync("/Transforms/TextRewrites/List");

        Assert.Contains("Rename TLS findings", list);
        Assert.Contains("Merge SMB signing", list);
    }

    [Fact]
    public async Task DeletePageShowsTheTextRewriteAndAsks()
    {
        // A known id shows the confirmation page, with the rewrite's Description in a table cell.
        var page = await _browser.GetStringAsync($"/Transforms/TextRewrites/Delete/{_deleted}");

        Assert.Contains("Are you sure you want to delete this transform rewrite?", page);
        Assert.Contains("<td>The server accepts TLS 1.0.</td>", page);
    }

    [Fact]
    public async Task ConfirmingDeletesAndLandsOnTheListOfTheOther()
    {
        // Posting an empty form to the same URL confirms the delete. The redirect's Location is
        // then followed to the list.
        var response = await _browser.PostFormAsync($"/Transforms/TextRewrites/Delete/{_deleted}", new());

        var list = await _browser.GetStringAsync(response.Headers.Location);
        Assert.DoesNotContain("Rename TLS findings", list);
        Assert.Contains("Merge SMB signing", list);
    }

    [Fact]
    public async Task DeletingAnUnknownTransformOrInputAnswersFalse()
    {
        var service = (TransformService)_portal.Service<ITransformService>();
        var transform = await service.AddAsync(new TransformDto { Name = "Merge TLS findings", OutputPluginId = "tls-merged" });

        // Id 999 matches no transform, nor any input of the transform just added. Both deletes
        // must therefore answer false rather than throw.
        Assert.False(await service.DeleteAsync(new TransformDto { Id = 999 }));
        Assert.False(await service.DeleteTransformInputsAsync(transform, new TransformInputDto { Id = 999 }));
    }

    [Fact]
    public async Task DeletePageOfAnUnknownIdAnswers404()
    {
        var response = await _browser.GetAsync("/Transforms/TextRewrites/Delete/999");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }
}
