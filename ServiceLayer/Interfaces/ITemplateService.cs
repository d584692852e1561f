/*
 * Template operations: paged listing, add, update and delete, the template file and image stored
 * under a web root, per-user favourites and byte conversion of a template. The Add page treats an
 * id above zero from AddAsync as success. The Edit page ignores what UpdateAsync returns.
 */
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;

namespace ServiceLayer.Interfaces;

public interface ITemplateService
{
    Task<List<TemplateDto>> GetAsync(PaginationAndSortingParameters paginationAndSortingParameters);
    Task<TemplateDto> GetAsync(int id);
    Task<int> AddAsync(TemplateDto dto);
    Task<int> UpdateAsync(TemplateDto dto);
    Task<bool> DeleteAsync(TemplateDto dto);
    Task<int> SetImageUrlAsync(int id, string ImageName);
    /// <summary>
    /// This is synchronous and does no storage access.
    /// </summary>
    string GenerateFileName(string currentFileName);
    Task<byte[]> GetTemplateFileAsync(int id, string webroot);
    Task<byte[]> GetImageFileAsync(int id, string webroot);
    Task<int> DeleteTemplateImageAsync(int id, string webroot);
    /// <summary>
    /// addToFavorite chooses the direction: true adds and false removes.
    /// </summary>
    Task<bool> AddRemoveFavoriteAsync(bool addToFavorite, int templateId, string userId);
    Task<List<int>> GetFavoriteIdsAsync(string userId);
    Task<byte[]> ConvertMeldeVexScanReportAssistantTemplate(byte[] templateByteArray);
}
