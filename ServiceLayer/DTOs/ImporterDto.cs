/*
 * Describes one importer as stored in the Importers table. ImportService projects it by name.
 */
namespace ServiceLayer.DTOs;

public class ImporterDto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Version { get; set; }
    public string Description { get; set; }
    public string HelpText { get; set; }
    /// <summary>
    /// These three flags match the severity filter, CVSS v3 severity and duplicate filter options
    /// that IImportService.ImportCsvAsync accepts.
    /// </summary>
    public bool FeatureSupportedApplySeverityFilter { get; set; }
    public bool FeatureSupportedCalculateSeverityBasedOnCvssV3 { get; set; }
    public bool FeatureSupportedFilterDuplicateVulnerabilities { get; set; }
}
