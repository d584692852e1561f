using AutoMapper;
using AutoMapper.QueryableExtensions;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using FenveTix;

namespace ServiceLayer.Services
{
    /// <summary>
    /// Service which handles all functionality regarding metadata.
    /// </summary>
    public class MetadataService(ILogger<MetadataService> logger, DataContext dataContext, IMapper mapper) : IMetadataService
    {
        private readonly DataContext _dataContext = dataContext;
        private readonly IMapper _mapper = mapper;
        private readonly ILogger<MetadataService> _logger = logger;

        /// <summary>
        /// Retrieves breadcrumb information related to a vulnerability Id
        /// </summary>
        /// <param name="id">The vulnerability Id.</param>
        /// <returns>The breadcrumb information for the specified vulnerability Id.</returns>
        public async Task<BreadcrumbDto> GetBreadcrumbFromVulnerabilityIdAsync(int id)
        {
            // All four breadcrumb lookups follow the same pattern. A missing id yields null from
            // FirstOrDefaultAsync, while a query or mapping failure yields an empty BreadcrumbDto.
            // Callers therefore have to handle both results.
            try
            {
                // ProjectTo turns the mapping into SQL, so only the columns the breadcrumb needs
                // are read.
                return await _dataContext.Vulnerabilities.Where( x => x.Id == id).ProjectTo<BreadcrumbDto>(_mapper.ConfigurationProvider).FirstOrDefaultAsync();
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed here, so the caller never sees the error.
                _logger.LogError(ex, "Error while generating breadcrumb");
                return new BreadcrumbDto();
            }
        }
        /// <summary>
        /// Retrieves breadcrumb information related to a host Id
        /// </summary>
        /// <param name="id">The host Id.</param>
        /// <returns>The breadcrumb information for the specified host Id.</returns>
        public async Task<BreadcrumbDto> GetBreadcrumbFromHostIdAsync(int id)
        {
            try
            {
                // The host breadcrumb is mapped from the host entity through the configured
                // profile.
                return await _dataContext.Hosts.Where(x => x.Id == id).ProjectTo<BreadcrumbDto>(_mapper.ConfigurationProvider).FirstOrDefaultAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while generating breadcrumb");
                return new BreadcrumbDto();
            }
        }
        /// <summary>
        /// Retrieves breadcrumb information related to an assessment Id
        /// </summary>
        /// <param name="id">The assessment Id.</param>
        /// <returns>The breadcrumb information for the specified assessment Id.</returns>
        public async Task<BreadcrumbDto> GetBreadcrumbFromAssessmentIdAsync(int id)
        {
            try
            {
                // The assessment breadcrumb is mapped from the assessment entity through the
                // configured profile.
                return await _dataContext.Assessments.Where(x => x.Id == id).ProjectTo<BreadcrumbDto>(_mapper.ConfigurationProvider).FirstOrDefaultAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while generating breadcrumb");
                return new BreadcrumbDto();
            }
        }
        /// <summary>
        /// Retrieves breadcrumb information related to a project Id
        /// </summary>
        /// <param name="id">the projectId Id.</param>
        /// <returns>The breadcrumb information for the specified projectId Id.</returns>
        public async Task<BreadcrumbDto> GetBreadcrumbFromProjectIdAsync(int id)
        {
            try
            {
                // The project breadcrumb is mapped from the project entity through the configured
                // profile.
                return await _dataContext.Projects.Where(x => x.Id == id).ProjectTo<BreadcrumbDto>(_mapper.ConfigurationProvider).FirstOrDefaultAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while generating breadcrumb");
                return new BreadcrumbDto();
            }
        }
    }
}
