using AutoMapper;
using AutoMapper.QueryableExtensions;
using FenveTix;
using FenveTix.Entities;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace ServiceLayer.Services
{
    /// <summary>
    /// Service which handles all functionality regarding the project entity.
    /// </summary>
    public class ProjectService(DataContext dataContext, IMapper mapper) : IProjectService
    {
        private readonly DataContext _dataContext = dataContext;
        private readonly IMapper _mapper = mapper;

        /// <summary>
        /// Retrieves a list of project DTOs based on the specified pagination and sorting parameters.
        /// </summary>
        /// <param name="paginationAndSortingParameters">The parameters for pagination and sorting.</param>
        /// <returns>The list of project DTOs.</returns>
        public async Task<List<ProjectDto>> GetAsync(PaginationAndSortingParameters paginationAndSortingParameters)
        {
             // Sorting must come before Skip and Take, or the pages would be cut from an unordered
             // set. Example: Skip 20 with PageSize 10 returns rows 21 to 30 in the chosen order.
             return await _dataContext.Projects.Select(x => x).SortColumns(paginationAndSortingParameters.SortColumn, paginationAndSortingParameters.SortDirection).Skip(paginationAndSortingParameters.Skip).Take(paginationAndSortingParameters.PageSize).ProjectTo<ProjectDto>(_mapper.ConfigurationProvider).ToListAsync();
        }
        /// <summary>
        /// Retrieves a project DTO by its ID.
        /// </summary>
        /// <param name="id">The ID of the project.</param>
        /// <returns>The project DTO.</returns>
        public async Task<ProjectDto?> GetAsync(int id)
        {
            // Returns null when no project has this id.
            return await _dataContext.Projects.Where(x => x.Id == id).ProjectTo<ProjectDto>(_mapper.ConfigurationProvider).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Retrieves the total count of projects.
        /// </summary>
        /// <returns>The total count of projects.</returns>
        public async Task<int> Count()
        {
            // The total ignores paging, so callers can work out the page count.
            return await _dataContext.Projects.CountAsync();
        }

        /// <summary>
        /// Adds a new project based on the provided project DTO.
        /// </summary>
        /// <param name="dto">The project DTO to add.</param>
        /// <returns>The ID of the added project.</returns>
        public async Task<int> AddAsync(ProjectDto dto)
        {
            Project project = new Project();
            // Created and Updated are set after mapping, so any values in the DTO are overwritten.
            _mapper.Map(dto, project);
 
            project.Updated = DateTime.Now;
            project.Created = DateTime.Now;

            await _dataContext.Projects.AddAsync(project);
            await _dataContext.SaveChangesAsync();

            // The Id is filled in by SaveChangesAsync, so it is only available after the save.
            return project.Id;
        }

        /// <summary>
        /// Deletes a project based on the provided project DTO.
        /// </summary>
        /// <param name="dto">The project DTO to delete.</param>
        /// <returns>True if the project is deleted, false otherwise.</returns>
        public async Task<bool> DeleteAsync(ProjectDto dto)
        {
            // Assessments are loaded so that EF tracks them when the project is removed and can
            // apply the configured delete behaviour to them.
            var project = await _dataContext.Projects.Include(x => x.Assessments).Where(x => x.Id == dto.Id).FirstOrDefaultAsync();
            if (project != null)
            {
                _dataContext.Projects.Remove(project);
                await _dataContext.SaveChangesAsync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates a project based on the provided project DTO.
        /// </summary>
        /// <param name="dto">The project DTO to update.</param>
        /// <returns>The number of updated records.</returns>
        public async Task<int> UpdateAsync(ProjectDto dto)
        {
            // First throws when the id does not exist; it does not return 0.
            var project = await _dataContext.Projects.Where(x => x.Id == dto.Id).FirstAsync();
            _mapper.Map(dto, project);
            // Updated is stamped after mapping so that the DTO cannot set it.
            project.Updated = DateTime.Now;
            _dataContext.Projects.Update(project);
            return await _dataContext.SaveChangesAsync();
        }
          
    }
}
