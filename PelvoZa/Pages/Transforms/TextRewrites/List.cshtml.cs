/*
 * Loads every text rewrite on one page, ordered by the id column, along with any message and
 * success flag passed in by a redirect.
 */
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;

namespace PelvoZa.Pages.Transforms.TextRewrites;

/// <summary>
/// All text rewrites, each with a link to its delete page, which returns here.
/// </summary>
public class ListModel : MeldeVexPageModel
{
    private readonly ITransformTextRewriteService _textRewriteService;

    public ListModel(ITransformTextRewriteService textRewriteService)
    {
        _textRewriteService = textRewriteService;
    }

    public List<TransformTextRewriteDto> TextRewrites { get; set; }

    /// <summary>
    /// With no query values the defaults give an empty message marked successful, which is what a
    /// successful delete's redirect produces.
    /// </summary>
    public async Task OnGetAsync(string resultMessage = "", bool actionSuccessful = true)
    {
        ResultMessage = resultMessage;
        ActionSuccessful = actionSuccessful;
        TextRewrites = await _textRewriteService.GetAsync(new PaginationAndSortingParameters { SortColumn = "id", PageSize = int.MaxValue });
    }
}
