/*
 * Adds a report template. GET gives the form an empty template whose Created date is today. POST
 * checks the model state and passes the template to the template service. If the service returns a
 * positive id, the user is redirected to the templates list with the result message and success
 * flag as query values; any other id re-renders the page. Service exceptions are logged and
 * rethrown.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;
using PelvoZa.Helpers;

using static PelvoZa.Helpers.LoggingHelpers;
using static PelvoZa.Helpers.RedirectHelpers;
using System;

namespace PelvoZa.Pages.Report.Templates
{
    public class AddModel : MeldeVexPageModel
    {
        private readonly ITemplateService templateService;
        private readonly ILogger<AddModel> _logger;
        /// <summary>
        /// Fixed to Template so that every log and result message built here names the same kind of
        /// object.
        /// </summary>
        private readonly ObjectType _objectType = ObjectType.Template;

        public AddModel(ITemplateService templateService, ILogger<AddModel> logger)
        {
            this.templateService = templateService;
            _logger = logger;
        }

        public async Task<IActionResult> OnGetAsync()
        {
            _logger.LogDebug(InfoLoadingPage("add template", "N/A"));

            // DateTime.Today has a zero time part, so the form starts with today's date and
            // midnight.
            Template = new TemplateDto
            {
                Created = DateTime.Today
            };

            return Page();
        }

        public TemplateDto Template { get; set; }

        public async Task<IActionResult> OnPostAsync(TemplateDto template)
        {
            // An invalid post re-renders the form with its errors and never calls the service.
            if (!ModelState.IsValid)
            {
                _logger.LogError(ErrorInvalidModelState(template.Id, _objectType, OperationType.Add));

                return Page();
            }

            try
            {
                _logger.LogDebug(InfoActionOnObject(template.Id, _objectType, OperationType.Add, OperationStatus.Running));

                // The new id is the only success signal: a value above zero counts as added, and
                // zero or a negative value falls to the failure branch below.
                int templateId = await templateService.AddAsync(template);

                if (templateId > 0)
                {
                    ResultMessage = InfoActionOnObject(templateId, _objectType, OperationType.Add, OperationStatus.Successful);
                    ActionSuccessful = true;

                    _logger.LogInformation(ResultMessage);

                    // The message and the flag travel as route values so that the list page can
                    // show the outcome after the redirect.
                    return RedirectToPage(TemplatesRedirects.List, new { resultMessage = ResultMessage, actionSuccessful = ActionSuccessful });
                }

                ResultMessage = InfoActionOnObject(templateId, _objectType, OperationType.Add, OperationStatus.Failed);
                ActionSuccessful = false;

                _logger.LogError(ResultMessage);

                return Page();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, InfoActionOnObject(template.Id, _objectType, OperationType.Add, OperationStatus.Failed));

                // The exception is rethrown after logging, so no result message is set and the
                // framework's error handling takes over.
                throw;
            }
        }
    }
}
