using ServiceLayer.Importers;

namespace ServiceLayer.Interfaces;

/// <summary>
/// One way in for scan results: reads a saved file into an assessment.
/// </summary>
public interface IImporter
{
    string Name { get; }
    Task<ImportingResult> ImportAsync(string targetFile, int assessmentId, bool calculateSeverityBasedOnCvssV3, bool filterDuplicateVulnerabilities, bool applySeverityFilter, bool includeInformationalSeverities, bool includeLowSeverities, bool includeMediumSeverities, bool includeHighSeverities, bool includeCriticalSeverities);
}
