/*
 * Shows one template by ID together with any outcome message from a redirect; an ID the service
 * resolves to null gets a 404 instead of the page.
 */
using Microsoft.AspNetCore.Mvc;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;

namespace PelvoZa.Pages.Report.Templates;

public class ViewModel(ITemplateService templateService) : MeldeVexPageModel
{
    public TemplateDto Template { get; private set; }

    public async Task<IActionResult> OnGetAsync(int id, string resultMessage = "", bool actionSuccessful = true)
    {
        ResultMessage = resultMessage;
        ActionSuccessful = actionSuccessful;
        Template = await templateService.GetAsync(id);
        return Template == null ? NotFound() : Page();
    }
}
