/*
 * Assessment operations: paged listing per project, a count, add, update and delete, statistics,
 * and a link to a previous assessment that can be read, changed or cleared.
 */
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;

namespace ServiceLayer.Interfaces;

public interface IAssessmentService
{
    Task<List<AssessmentDto>> GetAsync(int projectId, PaginationAndSortingParameters paginationAndSortingParameters);
    /// <summary>
    /// Lookups by id return nullable types, so callers must handle an id that does not exist.
    /// </summary>
    Task<AssessmentDto?> GetAsync(int id);
    Task<int> CountAsync(int projectId);
    Task<int> UpdateAsync(AssessmentDto dto);
    Task<bool> DeleteAsync(AssessmentDto dto);
    Task<int> AddAsync(AssessmentDto dto);
    Task<StatisticsDto?> GetStatisticsAsync(int id);
    /// <summary>
    /// Null means no previous assessment is set. The page tests expect null after
    /// ClearPreviousAssessment.
    /// </summary>
    Task<int?> GetPreviousAssessmentId(int currentAssessmentId);
    Task<AssessmentDto?> GetPreviousAssessment(int currentAssessmentId);
    Task<bool> ChangePreviousAssessment(int currentAssessmentId, int previousAssessmentId);
    Task<bool> ClearPreviousAssessment(int assessmentId);
}
