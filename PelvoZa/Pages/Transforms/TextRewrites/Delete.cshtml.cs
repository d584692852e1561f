/*
 * Backs a delete-confirmation page for a text rewrite transform. GET loads the item through the
 * page service so it can be shown, and returns 404 when nothing is found. POST asks the same
 * service to delete it and then always redirects to the list page.
 */
#nullable disable

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Configuration;
using PelvoZa.Helpers;
using ServiceLayer;
using ServiceLayer.CombinedClasses;

namespace PelvoZa.Pages.Transforms.TextRewrites
{
    public class DeleteModel : PageModel
    {
        private readonly TextRewritePageService _apiClientService;
        private readonly IConfiguration _configuration;

        public DeleteModel(TextRewritePageService apiClientService, IConfiguration configuration)
        {
            _apiClientService = apiClientService;
            _configuration = configuration;
        }

        public TransformTextRewriteDtoEdit TransformTextRewrite { get; set; }



        public IActionResult OnGet(int id)
        {

            // Blocks on the service call through Result. A null result means no transform with
            // that id exists, which leads to the 404.
            TransformTextRewrite = _apiClientService.GetTransformTextRewrite(id).Result;

            if (TransformTextRewrite == null)
            {
                return NotFound();
            }
            return Page();
        }

        public IActionResult OnPost(int id)
        {
            var result = false;
            try
            {
                // If this throws, including an exception raised from the task, the catch leaves
                // result false. The user then gets the failure message on the list instead of an
                // error page.
                result = _apiClientService.DeleteTransformTextRewrite(id).Result;
            }
            catch (Exception)
            {
            }

            // A failed delete is shown on the list; a successful one passes nothing on.
            return RedirectToPage(RedirectHelpers.TransformsTextRewritesRedirects.List,
                result ? null : new { resultMessage = $"Text rewrite (ID: {id}) could not be deleted", actionSuccessful = false });
        }
    }
}
