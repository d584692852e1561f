/*
 * Gives each import page the import service, the importer, the severity and duplicate options with
 * their Hide switches, and an upload folder. The constructor resolves UploadFolder under the
 * content root and creates it. GetRandomFilePathInUploadFolder names a fresh file there, and
 * DeleteFile removes a file by path.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;

namespace PelvoZa.Pages.Import;

/// <summary>
/// Base of the import pages: the importer, the options its form shows, and the upload folder
/// (setting UploadFolder, under the content root) that uploads are copied to before importing.
/// </summary>
public class ImportBaseClass : MeldeVexPageModel
{
    private readonly string _uploadFolder;

    public ImportBaseClass(IWebHostEnvironment webHostEnvironment, IImportService importService, IConfiguration config)
    {
        ImportService = importService;
        _uploadFolder = Path.Combine(webHostEnvironment.ContentRootPath, config["UploadFolder"]);
        // CreateDirectory does nothing when the folder exists, so only the first page model built
        // actually creates it.
        Directory.CreateDirectory(_uploadFolder);
    }

    public IImportService ImportService { get; }
    public string Tool { get; set; }
    public ImporterDto ImporterDto { get; set; }
    public IImporter ImporterTool { get; set; }
    public int AssessmentId { get; set; }

    public bool HideCalculateSeverityBasedOnCvssV3 { get; set; }
    public bool CalculateSeverityBasedOnCvssV3 { get; set; }
    public bool HideFilterDuplicateVulnerabilities { get; set; }
    public bool FilterDuplicateVulnerabilities { get; set; }
    public bool ApplySeverityFilter { get; set; }
    public bool IncludeInformationalSeverities { get; set; }
    public bool IncludeLowSeverities { get; set; }
    public bool IncludeMediumSeverities { get; set; }
    public bool IncludeHighSeverities { get; set; }
    public bool IncludeCriticalSeverities { get; set; }

    public string GetRandomFilePathInUploadFolder()
    {
        // A random 8.3 name such as "x2k9q1ab.t3z" makes clashes between concurrent uploads
        // unlikely without any locking.
        return Path.Combine(_uploadFolder, Path.GetRandomFileName());
    }

    public void DeleteFile(string filePath)
    {
        // File.Delete raises no error when the file is already gone, but does when its folder is
        // missing.
        System.IO.File.Delete(filePath);
    }
}
