/*
 * Lists projects page by page and adds a project, returning an int.
 */
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;

namespace ServiceLayer.Interfaces;

public interface IProjectService
{
    Task<List<ProjectDto>> GetAsync(PaginationAndSortingParameters paginationAndSortingParameters);
    Task<int> AddAsync(ProjectDto dto);
}
