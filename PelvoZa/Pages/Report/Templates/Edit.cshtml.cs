/*
 * Edits an existing template. GET loads the template by id and answers 404 when the id is 0 or the
 * service finds nothing. POST checks the model state and saves through the template service.
 * Success and failure both redirect to the template's view page with a result message. Only an
 * exception counts as a failed save, because the service's return value is never checked.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;
using PelvoZa.Helpers;

using static PelvoZa.Helpers.LoggingHelpers;
using static PelvoZa.Helpers.RedirectHelpers;

namespace PelvoZa.Pages.Report.Templates
{
    public class EditModel : MeldeVexPageModel
    {
        private readonly ITemplateService templateService;
        private readonly ILogger<EditModel> _logger;
        private readonly ObjectType _objectType = ObjectType.Template;

        public EditModel(ITemplateService templateService, ILogger<EditModel> logger)
        {
            this.templateService = templateService;
            _logger = logger;
        }

        public TemplateDto Template { get; set; }

        public async Task<IActionResult> OnGetAsync(int id)
        {
            // A missing or unparsable id binds as 0, so it is rejected here without a call to the
            // service.
            if (id == 0)
            {
                _logger.LogError(ErrorObjectCouldNotBeFound(id, _objectType));

                return NotFound();
            }

            try
            {
                _logger.LogDebug(InfoLoadingPage("edit template", $"ID: {id}"));

                Template = await templateService.GetAsync(id);

                // The service returns null for an unknown id, and that becomes a 404.
                if (Template == null)
                {

                    _logger.LogError(ErrorObjectCouldNotBeFound(id, _objectType));

                    return NotFound();
                }

                _logger.LogInformation(InfoActionOnObject(id, _objectType, OperationType.Load, OperationStatus.Successful));

                return Page();
            }
            catch (System.Exception ex)
            {
                // Load failures are logged with the not-found message and then rethrown, so the
                // page does not render half-loaded.
                _logger.LogError(ex, ErrorObjectCouldNotBeFound(id, _objectType));

                throw;
            }
        }

        public async Task<IActionResult> OnPostAsync(TemplateDto template)
        {
            if (!ModelState.IsValid)
            {
                // An invalid post re-renders the form and never reaches the service.
                _logger.LogError(ErrorInvalidModelState(template.Id, _objectType, OperationType.Edit));

                return Page();
            }

            try
            {
                _logger.LogDebug(InfoActionOnObject(template.Id, _objectType, OperationType.Edit, OperationStatus.Running));

                // The returned int is discarded, so whatever value UpdateAsync returns is reported
                // as successful as long as it does not throw.
                await templateService.UpdateAsync(template);

                ResultMessage = InfoActionOnObject(template.Id, _objectType, OperationType.Edit, OperationStatus.Successful);

                _logger.LogInformation(ResultMessage);

                ActionSuccessful = true;
            }
            catch (System.Exception ex)
            {
                // The exception is swallowed here. The user still gets the redirect below,
                // carrying a failed message.
                ResultMessage = InfoActionOnObject(template.Id, _objectType, OperationType.Edit, OperationStatus.Failed);

                _logger.LogError(ex, ResultMessage);

                ActionSuccessful = false;
            }

            // The id for the redirect comes from the posted form, so it points at the template
            // that was submitted.
            return RedirectToPage(TemplatesRedirects.View, new { id = template.Id, resultMessage = ResultMessage, actionSuccessful = ActionSuccessful });
        }
    }
}
