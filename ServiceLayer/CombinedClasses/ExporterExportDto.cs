using ServiceLayer.DTOs;
using ServiceLayer.Helpers.Excel;

namespace ServiceLayer.CombinedClasses;

/// <summary>
/// What the shared export form shows: the exporter, and which of its fields are hidden.
/// </summary>
public class ExporterExportDto
{
    public ExporterDto Exporter { get; set; }
    public string Delimiter { get; set; }
    public bool HideDelimiter { get; set; }
    public int AssessmentId { get; set; }
    public int ScanId { get; set; }
    public bool HideExportProfile { get; set; }
    public List<ExcelExportProfileDto> ExcelExportProfiles { get; set; }
}
