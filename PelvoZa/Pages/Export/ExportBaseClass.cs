using ServiceLayer.DTOs;
using ServiceLayer.Helpers.Excel;

namespace PelvoZa.Pages.Export;

/// <summary>
/// Base of the export pages: the exporter and what the shared export form (_ExportPartial) shows.
/// </summary>
public class ExportBaseClass : MeldeVexPageModel
{
    public string Tool { get; set; }
    public ExporterDto ExporterDto { get; set; }
    public int AssessmentId { get; set; }
    public int ScanId { get; set; }
    public string Delimiter { get; set; }
    public bool HideDelimiter { get; set; }
    public List<ExcelExportProfileDto> ExcelExportProfiles { get; set; } = new List<ExcelExportProfileDto>();
}
