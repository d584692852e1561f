/*
 * Manages Transform records, their TransformInput children and an optional linked text rewrite,
 * all through one DataContext and an AutoMapper IMapper. Adding and reading transforms first calls
 * CleanUpTemporaryTransformsAsync, which deletes every transform flagged IsTemporary together with
 * its loaded inputs and rewrite. Because of this, even a read can change the database. Most
 * lookups by id use FirstAsync and throw when the id does not exist. Update-style methods return
 * the SaveChangesAsync entry count rather than an id.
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

public class TransformService : ITransformService
{
    private readonly DataContext _dataContext;
    private readonly IMapper _mapper;

    public TransformService(DataContext dataContext, IMapper mapper)
    {
        _dataContext = dataContext;
        _mapper = mapper;
    }

    public async Task<int> AddAsync(TransformDto dto)
    {
        // Cleanup runs before the insert, so a transform added here with IsTemporary set survives
        // until the next AddAsync or GetAsync call.
        await CleanUpTemporaryTransformsAsync();

        var transform = new Transform();

        _mapper.Map(dto, transform);
        // Created and Updated come from two separate DateTime.Now calls in local time, so they can
        // differ by a few ticks.
        transform.Updated = DateTime.Now;
        transform.Created = DateTime.Now;

        await _dataContext.Transforms.AddAsync(transform);
        await _dataContext.SaveChangesAsync();

        return transform.Id;
    }

    public async Task<bool> DeleteAsync(TransformDto dto)
    {
        var transform = await _dataContext.Transforms
            .Include(x => x.Inputs)
            .Where(x => x.Id == dto.Id)
            .FirstOrDefaultAsync();

        if(transform is not null)
        {
            _dataContext.Transforms.Remove(transform);
            await _dataContext.SaveChangesAsync();
            return true;
        }

        return false;
    }

    public async Task<int> UpdateAsync(TransformDto dto)
    {
        var transform = await _dataContext.Transforms
            .Where(x => x.Id == dto.Id)
            .FirstAsync();

        _mapper.Map(dto, transform);
        transform.Updated = DateTime.Now;

        _dataContext.Transforms.Update(transform);

        return await _dataContext.SaveChangesAsync();
    }

    /// <summary>
    /// The paged read first deletes temporary transforms, so they never show up in the list.
    /// Sorting runs before Skip and Take.
    /// </summary>
    public async Task<List<TransformDto>> GetAsync(PaginationAndSortingParameters paginationAndSortingParameters)
    {
        await CleanUpTemporaryTransformsAsync();

        return await _dataContext.Transforms
            .Include(x => x.Inputs)
            .Include(x => x.TextRewrite)
            .Select(x => x)
            .SortColumns(paginationAndSortingParameters.SortColumn, paginationAndSortingParameters.SortDirection)
            .Skip(paginationAndSortingParameters.Skip)
            .Take(paginationAndSortingParameters.PageSize)
            .ProjectTo<TransformDto>(_mapper.ConfigurationProvider)
            .ToListAsync();
    }

    public async Task<TransformDto> GetAsync(int id)
    {
        await CleanUpTemporaryTransformsAsync();

        return await _dataContext.Transforms
            .Include(x => x.Inputs)
            .Include(x => x.TextRewrite)
            .Where(x => x.Id == id)
            .ProjectTo<TransformDto>(_mapper.ConfigurationProvider)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// When filterRequired is true, the IsRequired filter is applied before paging, so Skip and
    /// PageSize count only required inputs. With five inputs of which two are required, Skip 0 and
    /// PageSize 10 return two rows.
    /// </summary>
    public async Task<List<TransformInputDto>> GetTransformInputsAsync(int transformId, PaginationAndSortingParameters paginationAndSortingParameters, bool filterRequired = false)
    {
        IQueryable<TransformInput> queryable;

        if(!filterRequired)
        {
            queryable = _dataContext.Transforms
            .Where(x => x.Id == transformId)
            .SelectMany(x => x.Inputs)
            .SortColumns(paginationAndSortingParameters.SortColumn, paginationAndSortingParameters.SortDirection);
        }
        else
        {
            queryable = _dataContext.Transforms
            .Where(x => x.Id == transformId)
            .SelectMany(x => x.Inputs)
            .Where(x=> x.IsRequired)
            .SortColumns(paginationAndSortingParameters.SortColumn, paginationAndSortingParameters.SortDirection);
        }

        return await queryable
            .Skip(paginationAndSortingParameters.Skip)
            .Take(paginationAndSortingParameters.PageSize)
            .ProjectTo<TransformInputDto>(_mapper.ConfigurationProvider)
            .ToListAsync();
    }

    /// <summary>
    /// Counts every input of the transform whatever its IsRequired value, so with filterRequired
    /// this total can exceed what GetTransformInputsAsync pages through.
    /// </summary>
    public async Task<int> CountTransformInputsAsync(int transformId)
    {
        return await _dataContext.Transforms
           .Where(x => x.Id == transformId)
           .SelectMany(x => x.Inputs)
           .CountAsync();
    }

    public async Task<TransformTextRewriteDto> GetTransformTextRewriteAsync(int transformId)
    {
        var transform = await _dataContext.Transforms
            .Include(x => x.TextRewrite)
            .Where(x => x.Id == transformId)
            .FirstOrDefaultAsync();

        // A transform with no linked rewrite yields null. Otherwise the loaded TextRewrite is
        // mapped onto a new DTO.
        if (transform.TextRewriteId == null)
        {
            return null;
        }

        var textRewriteDto = new TransformTextRewriteDto();
        _mapper.Map(transform.TextRewrite, textRewriteDto);
        return textRewriteDto;
    }

    public async Task<bool> RemoveTransformTextRewriteAsync(int transformId)
    {
        var transform = await _dataContext.Transforms
            .Include(x => x.TextRewrite)
            .Where(x => x.Id == transformId)
            .FirstAsync();

        // Only a linked rewrite triggers a save and an Updated stamp. When none is linked, the
        // method returns false and writes nothing.
        if (transform.TextRewrite is not null)
        {
            transform.Updated = DateTime.Now;
            transform.TextRewrite = null;
            _dataContext.Transforms.Update(transform);
            await _dataContext.SaveChangesAsync();
            return true;
        }

        return false;
    }

    /// <summary>
    /// The new input joins the loaded Inputs collection, and Update then saves it along with the
    /// transform. The result is the number of entries written, not the new input's Id.
    /// </summary>
    public async Task<int> AddTransformInputAsync(int transformId, string pluginId, bool isRequired)
    {
        var transform = await _dataContext.Transforms
            .Include(x => x.Inputs)
            .Where(x => x.Id == transformId)
            .FirstAsync();

        transform.Inputs.Add(new TransformInput
        {
            TransformId = transformId,
            PluginId = pluginId,
            IsRequired = isRequired
        });

        _dataContext.Transforms.Update(transform);

        return await _dataContext.SaveChangesAsync();
    }

    public async Task<bool> DeleteTransformInputsAsync(int transformId, TransformInputDto transformInputDto)
    {
        // FirstAsync makes the call throw when transformId does not exist, even though the input
        // itself is then looked up by its own Id.
        var transform = await _dataContext.Transforms
            .Include(x => x.Inputs)
            .Where(x => x.Id == transformId)
            .FirstAsync();

        var transformInput = await _dataContext.TransformInputs
            .Where(x => x.Id == transformInputDto.Id)
            .FirstOrDefaultAsync();

        if (transformInput is not null)
        {
            _dataContext.TransformInputs.Remove(transformInput);
            await _dataContext.SaveChangesAsync();
            return true;
        }

        return false;
    }

    /// <summary>
    /// The count includes temporary transforms, because no cleanup runs here.
    /// </summary>
    public async Task<int> CountAsync()
    {
        return await _dataContext.Transforms.CountAsync();
    }

    /// <summary>
    /// Loads each IsTemporary transform with its Inputs and TextRewrite so that RemoveRange acts on
    /// the tracked graph.
    /// </summary>
    public async Task<bool> CleanUpTemporaryTransformsAsync()
    {
        var temporaryTransforms = await _dataContext.Transforms
            .Include(x => x.Inputs)
            .Include(x => x.TextRewrite)
            .Where(x => x.IsTemporary == true)
            .ToListAsync();

        // ToListAsync returns an empty list rather than null when nothing matches. The branch
        // therefore still runs, SaveChangesAsync is called with nothing to remove, and the method
        // returns true.
        if (temporaryTransforms != null)
        {
            _dataContext.Transforms.RemoveRange(temporaryTransforms);
            await _dataContext.SaveChangesAsync();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Both lookups use FirstAsync, so a missing transform or rewrite id throws before anything is
    /// changed. Unlike RemoveTransformTextRewriteAsync, this does not stamp Updated.
    /// </summary>
    public async Task<int> LinkTransformWithTextRewriteAsync(int transformId, int textRewriteId)
    {
        var transform = await _dataContext.Transforms
            .Include(x => x.Inputs)
            .Where(x => x.Id == transformId)
            .FirstAsync();

        var textRewrite = await _dataContext.TransformTextRewrites
            .Where(x => x.Id == textRewriteId)
            .FirstAsync();

        transform.TextRewrite = textRewrite;

        _dataContext.Transforms.Update(transform);

        return await _dataContext.SaveChangesAsync();
    }

    /// <summary>
    /// Saves even when no rewrite was linked. In that case the returned count reflects only what
    /// Update marked, and Updated is left unchanged.
    /// </summary>
    public async Task<int> UnlinkTransformTextRewriteAsync(int transformId)
    {
        var transform = await _dataContext.Transforms
            .Include(x => x.Inputs)
            .Include(x => x.TextRewrite)
            .Where(x => x.Id == transformId)
            .FirstAsync();

        transform.TextRewrite = null;
        _dataContext.Transforms.Update(transform);

        return await _dataContext.SaveChangesAsync();
    }
}
