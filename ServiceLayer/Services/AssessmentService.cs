/*
 * Reads and writes Assessment rows through the injected DataContext. AutoMapper both projects
 * queries straight to DTOs and copies DTO values onto tracked entities. Reads filter by id or
 * project and return null or an empty list when nothing matches, while each write loads the
 * entity, changes it and calls SaveChangesAsync in the same method. An assessment can point to one
 * earlier assessment through PreviousAssessmentId, and the last four methods read, set or clear
 * that link. Lookups by a missing id give null or false, except in UpdateAsync, which throws.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using FenveTix;
using FenveTix.Entities;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;

namespace ServiceLayer.Services;

public class AssessmentService: IAssessmentService
{
    private readonly DataContext _dataContext;
    private readonly IMapper _mapper;
    
    public AssessmentService(DataContext dataContext, IMapper mapper)
    {
        _dataContext = dataContext;
        _mapper = mapper;
    }

    /// <summary>
    /// Filters to one project before sorting, and sorts before Skip/Take so each page is cut from
    /// the same order; ProjectTo comes last so the query selects only the columns AssessmentDto
    /// needs. Example: a Skip of 20 and a PageSize of 10 give the 21st to 30th rows of the sorted
    /// project set, or an empty list past the end.
    /// </summary>
    public async Task<List<AssessmentDto>> GetAsync(int projectId, PaginationAndSortingParameters paginationAndSortingParameters)
    {
        return await _dataContext.Assessments.Where(x => x.ProjectId == projectId)
            .SortColumns(paginationAndSortingParameters.SortColumn, paginationAndSortingParameters.SortDirection)
            .Skip(paginationAndSortingParameters.Skip).Take(paginationAndSortingParameters.PageSize)
            .ProjectTo<AssessmentDto>(_mapper.ConfigurationProvider).ToListAsync();
    }
    
    public async Task<AssessmentDto?> GetAsync(int id)
    {
        return await _dataContext.Assessments
            .Where(x => x.Id == id)
            .ProjectTo<AssessmentDto>(_mapper.ConfigurationProvider)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Counts every assessment across all projects; the overload below counts only one project's,
    /// which is the set GetAsync pages through.
    /// </summary>
    public async Task<int> CountAsync()
    {
        return await _dataContext.Assessments.CountAsync();
    }
    
    public async Task<int> CountAsync(int projectId)
    {
        return await _dataContext.Assessments.Where(x => x.ProjectId == projectId).CountAsync();
    }
    
    public async Task<int> UpdateAsync(AssessmentDto dto)
    {
        // FirstAsync throws InvalidOperationException when no row has dto.Id, unlike the other
        // lookups here, which return null or false.
        var entity = await _dataContext.Assessments.Where(x => x.Id == dto.Id).FirstAsync();
        _mapper.Map(dto, entity);
        // Set after mapping, so the stamp is the local time of this save whatever value the
        // mapping copied.
        entity.Updated = DateTime.Now;
        _dataContext.Assessments.Update(entity);
        // Returns the number of rows written, not the entity.
        return await _dataContext.SaveChangesAsync();
    }
    
    public async Task<bool> DeleteAsync(AssessmentDto dto)
    {
        // Only dto.Id is used; the rest of the DTO is ignored.
        var entity = await _dataContext.Assessments.Where(x => x.Id == dto.Id).FirstOrDefaultAsync();
        if (entity == null) return false;

        _dataContext.Assessments.Remove(entity);
        await _dataContext.SaveChangesAsync();
        return true;
    }

    public async Task<int> AddAsync(AssessmentDto dto)
    {
        var newAssessment = new Assessment();
        _mapper.Map(dto, newAssessment);
        newAssessment.Updated = DateTime.Now;
        newAssessment.Created = DateTime.Now;
        await _dataContext.Assessments.AddAsync(newAssessment);
        await _dataContext.SaveChangesAsync();
        // Read after SaveChangesAsync, by which point EF Core has filled in a key the store
        // generated.
        return newAssessment.Id;
    }
    
    public async Task<StatisticsDto?> GetStatisticsAsync(int id)
    {
        return await _dataContext.Assessments
            .Where(x => x.Id == id)
            .ProjectTo<StatisticsDto>(_mapper.ConfigurationProvider)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Returns null both when the assessment is missing and when it has no earlier assessment
    /// linked, so callers cannot tell these apart.
    /// </summary>
    public async Task<int?> GetPreviousAssessmentId(int currentAssessmentId)
    {
        var assessment = await _dataContext.Assessments.Where(x => x.Id == currentAssessmentId).FirstOrDefaultAsync();
        if (assessment == null)
        {
            return null;
        }

        return assessment.PreviousAssessmentId;
    }

    public async Task<AssessmentDto?> GetPreviousAssessment(int currentAssessmentId)
    {
        var currentAssessment = await _dataContext.Assessments.Where(x => x.Id == currentAssessmentId).FirstOrDefaultAsync();
        if (currentAssessment == null || !currentAssessment.PreviousAssessmentId.HasValue)
        {
            return null;
        }

        // The link is followed with a second query; if the linked row no longer exists,
        // FirstOrDefaultAsync yields null.
        return await _dataContext.Assessments.Where(x => x.Id == currentAssessment.PreviousAssessmentId)
            .ProjectTo<AssessmentDto>(_mapper.ConfigurationProvider)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Both ids must name existing rows, or nothing is saved and false is returned.
    /// </summary>
    public async Task<bool> ChangePreviousAssessment(int currentAssessmentId, int previousAssessmentId)
    {
        var currentAssessment = await _dataContext.Assessments.Where(x => x.Id == currentAssessmentId).FirstOrDefaultAsync();
        if (currentAssessment == null)
        {
            return false;
        }

        var previousAssessment = await _dataContext.Assessments.Where(x => x.Id == previousAssessmentId).FirstOrDefaultAsync();
        if (previousAssessment == null)
        {
            return false;
        }

        currentAssessment.PreviousAssessmentId = previousAssessmentId;
        
        _dataContext.Assessments.Update(currentAssessment);
        await _dataContext.SaveChangesAsync();
        return true;
    }

    public async Task<bool> ClearPreviousAssessment(int assessmentId)
    {
        var assessment = await _dataContext.Assessments.Where(x => x.Id == assessmentId)
            .FirstOrDefaultAsync();
        if (assessment == null)
        {
            return false;
        }

        assessment.PreviousAssessmentId = null;
        _dataContext.Assessments.Update(assessment);
        await _dataContext.SaveChangesAsync();
        return true;
    }
}
