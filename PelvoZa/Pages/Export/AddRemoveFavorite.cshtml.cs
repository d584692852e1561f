/*
 * Passes the flag, the exporter name and the user's NameIdentifier claim to the export service. It
 * then redirects to the exporter index for the same assessment, with the outcome as route values,
 * whether the call succeeded or threw.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using ServiceLayer.Interfaces;

using static PelvoZa.Helpers.LoggingHelpers;
using static PelvoZa.Helpers.RedirectHelpers;

namespace PelvoZa.Pages.Export;

/// <summary>
/// Marks or unmarks an exporter as a favourite of the signed-in user, then returns to the list of
/// exporters.
/// </summary>
public class AddRemoveFavoriteModel : MeldeVexPageModel
{
    private readonly ILogger<AddRemoveFavoriteModel> _logger;
    private readonly IExportService _exportService;

    public AddRemoveFavoriteModel(ILogger<AddRemoveFavoriteModel> logger, IExportService exportService)
    {
        _logger = logger;
        _exportService = exportService;
    }

    public async Task<IActionResult> OnGetAsync(bool addToFavorite, string exporterName, int assessmentId)
    {
        try
        {
            // true adds the mark and false removes it, for the user whose ID is the NameIdentifier
            // claim.
            await _exportService.AddRemoveFavoriteAsync(addToFavorite, exporterName, User.FindFirstValue(ClaimTypes.NameIdentifier));
            ActionSuccessful = true;
            // With exporterName "Nessus" the message reads "Add remove favorite exporter with ID
            // Nessus: successful.".
            ResultMessage = InfoActionOnObject(exporterName, ObjectType.Exporter, OperationType.AddRemoveFavorite, OperationStatus.Successful);
            _logger.LogInformation(ResultMessage);
        }
        catch (Exception ex)
        {
            ResultMessage = InfoActionOnObject(exporterName, ObjectType.Exporter, OperationType.AddRemoveFavorite, OperationStatus.Failed);
            _logger.LogError(ex, ResultMessage);
        }

        return RedirectToPage(ExportRedirects.Index, new { assessmentId, resultMessage = ResultMessage, actionSuccessful = ActionSuccessful });
    }
}
