/*
 * Applies a text rewrite to a vulnerability, synchronously, and returns a bool. It also lists,
 * finds and deletes text rewrites.
 */
using FenveTix.Entities;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;

namespace ServiceLayer.Interfaces;

public interface ITransformTextRewriteService
{
    /// <summary>
    /// This takes entities rather than DTOs, and the bool reports the outcome.
    /// </summary>
    bool ApplyTextRewriteToVulnerability(TransformTextRewrite textRewrite, Vulnerability vulnerability);
    Task<List<TransformTextRewriteDto>> GetAsync(PaginationAndSortingParameters paginationAndSortingParameters);
    Task<TransformTextRewriteDto> GetAsync(int id);
    Task<bool> DeleteAsync(TransformTextRewriteDto dto);
}
