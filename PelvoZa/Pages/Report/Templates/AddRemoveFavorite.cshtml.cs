/*
 * Adds or removes a template from the signed-in user's favourites, then always redirects to the
 * templates list for the given assessment. The user is identified by the NameIdentifier claim. A
 * failure is caught, logged and turned into a failed result message instead of an error page.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using ServiceLayer.Interfaces;
using PelvoZa.Helpers;

using static PelvoZa.Helpers.LoggingHelpers;
using static PelvoZa.Helpers.RedirectHelpers;

namespace PelvoZa.Pages.Report.Templates
{
    public class AddRemoveFavoriteModel : MeldeVexPageModel
    {
        private readonly ILogger<AddRemoveFavoriteModel> _logger;
        private readonly ITemplateService _templateService;
        private readonly ObjectType _objectType = ObjectType.Template;

        public AddRemoveFavoriteModel(ILogger<AddRemoveFavoriteModel> logger, ITemplateService templateService)
        {
            _logger = logger;
            _templateService = templateService;
        }

        public async Task<IActionResult> OnGetAsync(bool addToFavorite, int templateId, int assessmentId)
        {
            try
            {
                _logger.LogInformation(InfoActionOnObject(templateId, _objectType, OperationType.AddRemoveFavorite, OperationStatus.Running));

                // FindFirstValue returns null when the claim is absent, and that null is passed on
                // to the service unchanged.
                string userId = this.User.FindFirstValue(ClaimTypes.NameIdentifier);

                // addToFavorite picks the direction: true adds the template and false removes it.
                await _templateService.AddRemoveFavoriteAsync(addToFavorite, templateId, userId);

                _logger.LogInformation(InfoActionOnObject(templateId, _objectType, OperationType.AddRemoveFavorite, OperationStatus.Successful));
            }
            catch (Exception ex)
            {
                ActionSuccessful = false;

                ResultMessage = InfoActionOnObject(templateId, _objectType, OperationType.AddRemoveFavorite, OperationStatus.Failed);

                _logger.LogError(ex, ResultMessage);
            }

            // This line runs on both paths. Only the catch block sets ResultMessage and
            // ActionSuccessful, so after a success they keep whatever values they already had.
            return RedirectToPage(TemplatesRedirects.List, new { assessmentId = assessmentId, resultMessage = ResultMessage, actionSuccessful = ActionSuccessful });
        }
    }
}
