/*
 * The GET handler only renders the empty form. The POST handler re-renders it with an error when
 * validation fails. Otherwise it adds the project and redirects to the project list with the new
 * ID in the success message.
 */
using Microsoft.AspNetCore.Mvc;
using PelvoZa.Helpers;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;

namespace PelvoZa.Pages.Projects;

/// <summary>
/// Adds a project and returns to the project list with the outcome.
/// </summary>
public class AddModel(IProjectService projectService, ILogger<AddModel> logger) : MeldeVexPageModel
{
    [BindProperty]
    public ProjectDto Project { get; set; }

    public void OnGet()
    {
    }

    public async Task<IActionResult> OnPostAsync()
    {
        if (!ModelState.IsValid)
        {
            ActionSuccessful = false;
            ResultMessage = LoggingHelpers.ErrorInvalidModelState(Project.Id, LoggingHelpers.ObjectType.Project, LoggingHelpers.OperationType.Add);
            logger.LogError(ResultMessage);
            return Page();
        }

        // Without a try/catch, an exception from the service leaves the handler instead of
        // becoming a result message.
        int id = await projectService.AddAsync(Project);
        ResultMessage = LoggingHelpers.InfoActionOnObject(id, LoggingHelpers.ObjectType.Project, LoggingHelpers.OperationType.Add, LoggingHelpers.OperationStatus.Successful);
        logger.LogInformation(ResultMessage);
        // Failures return earlier, so this path always reports success.
        return RedirectToPage(RedirectHelpers.ProjectRedirects.List, new { resultMessage = ResultMessage, actionSuccessful = true });
    }
}
