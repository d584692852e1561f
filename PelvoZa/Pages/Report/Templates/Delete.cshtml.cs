/*
 * Confirms and deletes one report template: the GET handler loads it for display, and the POST
 * handler looks it up again by ID, deletes it and redirects to the template list with a message
 * naming it.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;
using static PelvoZa.Helpers.RedirectHelpers;

namespace PelvoZa.Pages.Report.Templates
{
    public class DeleteModel : PageModel
    {
        private readonly ITemplateService templateService;

        public DeleteModel(ITemplateService templateService)
        {
            this.templateService = templateService;
        }

        public TemplateDto Template { get; set; }

        public async Task<IActionResult> OnGetAsync(int id)
        {
            // ID 0 is treated as no template and answered with 404 before any lookup.
            if (id == 0)
            {
                return NotFound();
            }

            Template = await templateService.GetAsync(id);

            if (Template == null)
            {
                return NotFound();
            }

            return Page();
        }

        public async Task<IActionResult> OnPostAsync(int id)
        {
            if (id == 0)
            {
                return NotFound();
            }

            if (!ModelState.IsValid)
            {
                return Page();
            }

            // The template is fetched again from the service, so the delete and the message use
            // the stored record and its Name.
            var template = await templateService.GetAsync(id);

            if (template == null)
            {
                return NotFound();
            }

            bool deleted = await templateService.DeleteAsync(template);

            string resultMessage = string.Empty;

            if (deleted)
            {
                resultMessage = $"Template \"{template.Name}\" was deleted.";
            }
            else
            {
                // A false result from the service becomes an exception, so only a successful
                // delete reaches the redirect.
                throw new Exception("Error, Template could not be deleted.");
            }

            // assessmentId 0 opens the list without an assessment; actionSuccessful is always true
            // here because the false case threw above.
            return RedirectToPage(TemplatesRedirects.List, new { assessmentId = 0, actionSuccessful = deleted, resultMessage });
        }
    }
}
