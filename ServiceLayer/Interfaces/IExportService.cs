using ServiceLayer.DTOs;

namespace ServiceLayer.Interfaces;
/// <summary>
/// Exports an assessment's findings to several formats and manages favourite exporters.
/// </summary>
public interface IExportService {
    /// <summary>
    /// This method gets the list of exporters registered
    /// with the application.  It's used to know where to
    /// export data.
    /// </summary>
    /// <returns></returns>
    Task<List<ExporterDto>> ListExportersAsync();

    /// <summary>
    /// This method gets information about an exporter by name.  It
    /// should only be used by ListExportersAsync.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    Task<ExporterDto> GetExporterInformationAsync(string name);

    /// <summary>
    /// This method exports data in CSV format.
    /// </summary>
    /// <param name="assessmentId"></param>
    /// <param name="delimiter"></param>
    /// <param name="userHasValidLicense"></param>
    /// <returns></returns>
    Task<byte[]> ExportToCsvAsync(int assessmentId, string delimiter, bool userHasValidLicense);

    /// <summary>
    /// This method exports data in Nessus format.
    /// </summary>
    /// <param name="assessmentId"></param>
    /// <param name="userHasValidLicense"></param>
    /// <returns></returns>
    Task<byte[]> ExportToNessusAsync(int assessmentId, bool userHasValidLicense);

    /// <summary>
    /// This method exports data in SQlite.
    /// </summary>
    /// <param name="assessmentId"></param>
    /// <param name="userHasValidLicense"></param>
    /// <returns></returns>
    Task<byte[]> ExportToSqliteAsync(int assessmentId, bool userHasValidLicense);

    /// <summary>
    /// This method exports data to Excel.
    /// </summary>
    /// <param name="assessmentId"></param>
    /// <param name="userHasValidLicense"></param>
    /// <param name="includeAllColumnsExcept"></param>
    /// <param name="excludeAllColumnsExcept"></param>
    /// <param name="selectedColumns"></param>
    /// <returns></returns>
    Task<byte[]> ExportToExcelAsync(int assessmentId, bool userHasValidLicense, bool includeAllColumnsExcept, bool excludeAllColumnsExcept, List<string> selectedColumns);

    /// <summary>
    /// This method sets/unsets an exporter as a favorite.  It receives
    /// the exporter name and a true / false for adding to or removing
    /// it from the favorite.
    /// </summary>
    /// <param name="addToFavorite"></param>
    /// <param name="exporterName"></param>
    /// <param name="userId"></param>
    /// <returns></returns>
    Task<bool> AddRemoveFavoriteAsync(bool addToFavorite, string exporterName, string userId);
}
