/*
 * Manages the picture attached to a report template. GET loads the template or returns 404. The
 * Download and Delete handlers load it again, then read or remove the image file in a folder built
 * from the web root plus the TemplatesFolder and TemplatesImagesRelativeFolder settings. POST
 * checks the upload's extension, writes the file into that same folder under a name produced by
 * the template service, then records the name on the template. Upload outcomes go back to the edit
 * page as query values, while the GET handlers log failures and rethrow them.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;
using PelvoZa.Helpers;

using static PelvoZa.Helpers.LoggingHelpers;
using static PelvoZa.Helpers.RedirectHelpers;

namespace PelvoZa.Pages.Report.Templates
{
    public class EditImageModel : MeldeVexPageModel
    {
        private readonly ITemplateService _templateService;
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly IConfiguration _config;
        private readonly ILogger<EditImageModel> _logger;
        private readonly ObjectType _objectType = ObjectType.Template;
        // The image is saved in the public web root and served back by its extension, so only
        // these image types are taken.
        private static readonly string[] _imageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp" };

        public EditImageModel(ITemplateService templateService, IWebHostEnvironment webHostEnvironment,
            IConfiguration config, ILogger<EditImageModel> logger)
        {
            _templateService = templateService;
            _webHostEnvironment = webHostEnvironment;
            _config = config;
            _logger = logger;
        }

        /// <summary>
        /// Filled by every GET handler from the service. The page renders it, and Download uses its
        /// ImageName as the download file name.
        /// </summary>
        public TemplateDto Template { get; set; }

        [BindProperty]
        public IFormFile TemplateImage { get; set; }

        public async Task<IActionResult> OnGetAsync(int id)
        {
            try
            {
                _logger.LogDebug(InfoLoadingPage("edit template image", $"ID: {id}"));

                Template = await _templateService.GetAsync(id);

                // A missing template gives 404 before the image folder is touched.
                if (Template == null)
                {
                    _logger.LogError(ErrorObjectCouldNotBeFound(id, _objectType));

                    return NotFound();
                }

                _logger.LogInformation(InfoActionOnObject(id, _objectType, OperationType.Load, OperationStatus.Successful));

                return Page();
            }
            catch (Exception ex)
            {
                // This logs the not-found text whatever the failure was, then rethrows so ASP.NET
                // Core's error handling produces the response.
                _logger.LogError(ex, ErrorObjectCouldNotBeFound(id, _objectType));

                throw;
            }
        }

        public async Task<IActionResult> OnGetDownloadAsync(int id)
        {
            try
            {
                _logger.LogDebug($"Downloading image (ID: {id})");

                Template = await _templateService.GetAsync(id);

                if (Template == null)
                {
                    _logger.LogError(ErrorObjectCouldNotBeFound(id, _objectType));

                    return NotFound();
                }

                // The folder path is built the same way here, in Delete and in POST, so changing
                // either setting moves the folder for all three.
                byte[] fileContent = await _templateService.GetImageFileAsync(id,
                    Path.Combine(_webHostEnvironment.WebRootPath, _config["TemplatesFolder"], _config["TemplatesImagesRelativeFolder"]));

                _logger.LogInformation($"Downloaded image (ID: {id})");

                // Sent as octet-stream with a download name, so the browser saves the file rather
                // than displaying it.
                return File(fileContent, "application/octet-stream", Template.ImageName);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Could not download image ({id})");

                throw;
            }
        }

        public async Task<IActionResult> OnGetDeleteAsync(int id)
        {
            try
            {
                _logger.LogDebug($"Deleting image (ID: {id})");

                Template = await _templateService.GetAsync(id);

                if (Template == null)
                {
                    _logger.LogError(ErrorObjectCouldNotBeFound(id, _objectType));

                    return NotFound();
                }

                await _templateService.DeleteTemplateImageAsync(id,
                    Path.Combine(_webHostEnvironment.WebRootPath, _config["TemplatesFolder"], _config["TemplatesImagesRelativeFolder"]));

                _logger.LogInformation($"Deleted image (ID: {id})");

                // Redirecting back to this page makes the GET handler reload the template after
                // the deletion.
                return RedirectToPage("./EditImage", new { id = id });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Could not delete image ({id})");

                throw;
            }
        }

        public async Task<IActionResult> OnPostAsync(int id)
        {
            // Invalid binding redirects to the Edit page instead of re-rendering, carrying the
            // message and flag in the query string.
            if (!ModelState.IsValid)
            {
                ResultMessage = ErrorInvalidModelState(id, _objectType, OperationType.Edit);

                _logger.LogError(ResultMessage);

                ActionSuccessful = false;

                return RedirectToPage("./Edit", new { id = id, resultMessage = ResultMessage, actionSuccessful = ActionSuccessful });
            }

            try
            {
                _logger.LogDebug(InfoActionOnObject(id, _objectType, OperationType.Edit, OperationStatus.Running));

                // Only the lowercased extension is checked, so "Logo.PNG" passes and the file
                // contents are never inspected. A null TemplateImage throws here and ends in the
                // catch block.
                if (!_imageExtensions.Contains(Path.GetExtension(TemplateImage.FileName).ToLowerInvariant()))
                {
                    ResultMessage = $"Image (template ID: {id}) not changed: the file is not a PNG, JPEG, GIF, BMP or WebP image";

                    _logger.LogError(ResultMessage);

                    ActionSuccessful = false;

                    return RedirectToPage(TemplatesRedirects.Edit, new { id = id, resultMessage = ResultMessage, actionSuccessful = ActionSuccessful });
                }

                // The stored name comes from the service rather than from the upload, and it is
                // the value SetImageUrlAsync records below.
                string fileName = _templateService.GenerateFileName(TemplateImage.FileName);

                // File.Create overwrites any existing file with the same name. The using block
                // closes the handle before the template is updated.
                using (var fileStream = System.IO.File.Create(Path.Combine(_webHostEnvironment.WebRootPath,
                    _config["TemplatesFolder"], _config["TemplatesImagesRelativeFolder"], fileName)))
                {
                    TemplateImage.CopyTo(fileStream);

                    fileStream.Flush();
                }

                // This runs only after the file has been written, so a failed write never records
                // a new image name.
                await _templateService.SetImageUrlAsync(id, fileName);

                ResultMessage = $"Image (template ID: {id}) changed";

                _logger.LogInformation(ResultMessage);

                ActionSuccessful = true;

                return RedirectToPage(TemplatesRedirects.Edit, new { id = id, resultMessage = ResultMessage, actionSuccessful = ActionSuccessful });
            }
            catch (Exception ex)
            {
                // Unlike the GET handlers, this handler does not rethrow upload errors. The
                // exception detail goes only to the log, and the user sees this fixed text.
                ResultMessage = "Image upload/change failed";

                _logger.LogError(ex, ResultMessage);

                ActionSuccessful = false;

                return RedirectToPage(TemplatesRedirects.Edit, new { id = id, resultMessage = ResultMessage, actionSuccessful = ActionSuccessful });
            }
        }
    }
}
