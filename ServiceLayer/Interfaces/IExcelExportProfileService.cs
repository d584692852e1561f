/*
 * Defines asynchronous list, fetch-by-id, add, update and delete operations on
 * ExcelExportProfileDto objects; delete takes the whole DTO rather than an id.
 */
using ServiceLayer.Helpers.Excel;

namespace ServiceLayer.Interfaces;
public interface IExcelExportProfileService {
    Task<List<ExcelExportProfileDto>> GetExcelExportProfilesAsync();
    Task<ExcelExportProfileDto> GetExcelExportProfileAsync(int profileId);
    Task<int> AddAsync(ExcelExportProfileDto dto);
    Task<int> UpdateAsync(ExcelExportProfileDto dto);
    Task<bool> DeleteAsync(ExcelExportProfileDto dto);
}
