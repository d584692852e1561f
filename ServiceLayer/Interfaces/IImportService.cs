/*
 * Finds importers by name and runs a CSV import into an assessment.
 */
using ServiceLayer.DTOs;
using ServiceLayer.Importers;

namespace ServiceLayer.Interfaces;

public interface IImportService
{
    Task<ImporterDto> GetImporterInformationAsync(string name);
    IImporter GetImporter(string name);
    /// <summary>
    /// The delimiter, the target assessment, the CVSS v3 and duplicate options and five
    /// per-severity include flags are all passed in this single call.
    /// </summary>
    Task<ImportingResult> ImportCsvAsync(string targetFile, string delimiter, int assessmentId, bool calculateSeverityBasedOnCvssV3, bool filterDuplicateVulnerabilities, bool applySeverityFilter, bool includeInformationalSeverities, bool includeLowSeverities, bool includeMediumSeverities, bool includeHighSeverities, bool includeCriticalSeverities);
}
