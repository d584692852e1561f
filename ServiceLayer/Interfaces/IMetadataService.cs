/*
 * Builds the breadcrumb for a page from the id of a vulnerability, host, assessment or project.
 */
using ServiceLayer.DTOs;

namespace ServiceLayer.Interfaces;

public interface IMetadataService
{
    Task<BreadcrumbDto> GetBreadcrumbFromVulnerabilityIdAsync(int id);
    Task<BreadcrumbDto> GetBreadcrumbFromHostIdAsync(int id);
    Task<BreadcrumbDto> GetBreadcrumbFromAssessmentIdAsync(int id);
    Task<BreadcrumbDto> GetBreadcrumbFromProjectIdAsync(int id);
}
