/*
 * Stores and retrieves Excel export profiles through the EF Core data context, using AutoMapper to
 * convert between the ExcelExportProfile entity and its DTO. Reads project straight to DTOs inside
 * the query. Writes copy the DTO onto a tracked entity, stamp it with local time and save at once,
 * so each call commits its own change.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using FenveTix.Entities;
using ServiceLayer.Helpers.Excel;
using ServiceLayer.Interfaces;

namespace ServiceLayer.Services;
public class ExcelExportProfileService(ILogger<ExcelExportProfileService> logger, FenveTix.DataContext dataContext, IMapper mapper) : IExcelExportProfileService
{
    private readonly ILogger<ExcelExportProfileService> _logger = logger;
    private readonly FenveTix.DataContext _dataContext = dataContext;
    private readonly IMapper _mapper = mapper;

    /// <summary>
    /// Sorting runs on the projected Name, so the order is by the DTO's name; with no profiles
    /// stored the list is empty.
    /// </summary>
    public async Task<List<ExcelExportProfileDto>> GetExcelExportProfilesAsync()
    {
        return await _dataContext.ExcelExportProfiles
            .ProjectTo<ExcelExportProfileDto>(_mapper.ConfigurationProvider)
            .OrderBy(x=>x.Name)
            .ToListAsync();
    }
    /// <summary>
    /// An unknown id gives the default value instead of throwing.
    /// </summary>
    public async Task<ExcelExportProfileDto> GetExcelExportProfileAsync(int profileId)
    {
        return await _dataContext.ExcelExportProfiles
            .ProjectTo<ExcelExportProfileDto>(_mapper.ConfigurationProvider)
            .FirstOrDefaultAsync(x => x.Id == profileId);
    }
    public async Task<int> AddAsync(ExcelExportProfileDto dto)
    {
        ExcelExportProfile profile = new();
        _mapper.Map(dto,profile);
        // The timestamps are set after the map, so they replace any Created or Updated values the
        // DTO carried.
        profile.Updated = DateTime.Now;
        profile.Created = DateTime.Now;
        await _dataContext.ExcelExportProfiles.AddAsync(profile);
        await _dataContext.SaveChangesAsync();

        // The Id is read after SaveChangesAsync, so a key generated by the store is already filled
        // in.
        return profile.Id;
    }
    public async Task<int> UpdateAsync(ExcelExportProfileDto dto)
    {
        // FirstAsync throws InvalidOperationException when no profile has this Id.
        var data = await _dataContext.ExcelExportProfiles
            .Where(x => x.Id == dto.Id)
            .FirstAsync();

        // This stamp is set before the map, so a mapping that writes Updated from the DTO would
        // replace it.
        data.Updated = DateTime.Now;


        _mapper.Map(dto, data);

        _dataContext.ExcelExportProfiles.Update(data);

        // Returns the count of written rows reported by SaveChangesAsync, not the profile id.
        return await _dataContext.SaveChangesAsync();
    }

    public async Task<bool> DeleteAsync(ExcelExportProfileDto dto)
    {
        var excelExportProfile = await _dataContext.ExcelExportProfiles
            .Where(x => x.Id == dto.Id)
            .FirstOrDefaultAsync();


        // A missing profile returns false instead of throwing.
        if (excelExportProfile is null) return false;

        _dataContext.ExcelExportProfiles.Remove(excelExportProfile);
        await _dataContext.SaveChangesAsync();
        
        return true;
        
    }




}
