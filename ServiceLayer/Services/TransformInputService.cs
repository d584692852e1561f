/*
 * Creates, reads, updates and deletes TransformInput rows through the shared DataContext, using
 * AutoMapper to copy between TransformInputDto and the entity. Writes map the DTO onto a new or
 * loaded entity and save at once. Reads project straight to DTOs inside the query, so no entities
 * are tracked for them.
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

public class TransformInputService : ITransformInputService
{
    private readonly DataContext _dataContext;
    private readonly IMapper _mapper;

    public TransformInputService(DataContext dataContext, IMapper mapper)
    {
        _dataContext = dataContext;
        _mapper = mapper;
    }

    public async Task<int> AddAsync(TransformInputDto dto)
    {
        var transformInput = new TransformInput();

        _mapper.Map(dto, transformInput);

        await _dataContext.TransformInputs.AddAsync(transformInput);
        await _dataContext.SaveChangesAsync();

        // The Id is read only after SaveChangesAsync, once the database-generated key has been
        // written back onto the entity.
        return transformInput.Id;
    }

    public async Task<bool> DeleteAsync(TransformInputDto dto)
    {
        var transformInput = await _dataContext.TransformInputs
            .Where(x => x.Id == dto.Id)
            .FirstAsync();

        if (transformInput is not null)
        {
            _dataContext.TransformInputs.Remove(transformInput);
            await _dataContext.SaveChangesAsync();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sorting runs before Skip and Take so pages follow a fixed order. For example, Skip 20 with
    /// PageSize 10 returns the 21st to 30th rows in that order.
    /// </summary>
    public async Task<List<TransformInputDto>> GetAsync(PaginationAndSortingParameters paginationAndSortingParameters)
    {
        return await _dataContext.TransformInputs
        .Select(x => x)
        .SortColumns(paginationAndSortingParameters.SortColumn, paginationAndSortingParameters.SortDirection)
        .Skip(paginationAndSortingParameters.Skip)
        .Take(paginationAndSortingParameters.PageSize)
        .ProjectTo<TransformInputDto>(_mapper.ConfigurationProvider)
        .ToListAsync();
    }

    /// <summary>
    /// Yields null when no row has this id, because FirstOrDefaultAsync is used.
    /// </summary>
    public async Task<TransformInputDto> GetAsync(int id)
    {
        return await _dataContext.TransformInputs
            .Where(x => x.Id == id)
            .ProjectTo<TransformInputDto>(_mapper.ConfigurationProvider)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// FirstAsync throws InvalidOperationException when no row has dto.Id. The return value is the
    /// count of entries SaveChangesAsync wrote, not an Id.
    /// </summary>
    public async Task<int> UpdateAsync(TransformInputDto dto)
    {
        var transformInput = await _dataContext.TransformInputs
            .Where(x => x.Id == dto.Id)
            .FirstAsync();

        _mapper.Map(dto, transformInput);

        _dataContext.TransformInputs.Update(transformInput);

        return await _dataContext.SaveChangesAsync();
    }
}
