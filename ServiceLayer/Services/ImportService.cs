/*
 * Finds importers in two places. The descriptive record comes from the database's Importers table,
 * projected to ImporterDto by AutoMapper. The working IImporter comes from the set registered for
 * injection. ImportCsvAsync picks the CSV importer from that set, gives it the delimiter and hands
 * the import over to it.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using FenveTix;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Importers;
using ServiceLayer.Interfaces;

namespace ServiceLayer.Services;

/// <summary>
/// Finds the registered importers and their seeded descriptions by name, ignoring case.
/// </summary>
public class ImportService : IImportService
{
	private readonly DataContext _dataContext;
	private readonly IMapper _mapper;
	/// <summary>
	/// Every registered IImporter is injected as one sequence, and GetImporter searches it by name.
	/// </summary>
	private readonly IEnumerable<IImporter> _importers;

	public ImportService(DataContext dataContext, IMapper mapper, IEnumerable<IImporter> importers)
	{
		_dataContext = dataContext;
		_mapper = mapper;
		_importers = importers;
	}

	public async Task<ImporterDto> GetImporterInformationAsync(string name)
	{
		// Lower-casing both sides makes the database comparison ignore case. SingleOrDefault
		// returns null when nothing matches and throws when two rows match.
		return await _dataContext.Importers
			.Where(x => x.Name.ToLower() == name.ToLower())
			.ProjectTo<ImporterDto>(_mapper.ConfigurationProvider)
			.SingleOrDefaultAsync();
	}

	public IImporter GetImporter(string name)
	{
		// Returns the first importer whose name matches ignoring case, or null when none does.
		return _importers.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
	}

	public async Task<ImportingResult> ImportCsvAsync(string targetFile, string delimiter, int assessmentId, bool calculateSeverityBasedOnCvssV3, bool filterDuplicateVulnerabilities, bool applySeverityFilter, bool includeInformationalSeverities, bool includeLowSeverities, bool includeMediumSeverities, bool includeHighSeverities, bool includeCriticalSeverities)
	{
		// The cast throws if the importer registered under that name is not a CsvImporter. If none
		// is found, the null passes through and the next line throws.
		var csvImporter = (CsvImporter)GetImporter(ImporterHelpers.Csv);
		// The delimiter is not an argument of ImportAsync, so it has to be set on the importer
		// before the call.
		csvImporter.Delimiter = delimiter;
		return await csvImporter.ImportAsync(targetFile, assessmentId, calculateSeverityBasedOnCvssV3, filterDuplicateVulnerabilities, applySeverityFilter, includeInformationalSeverities, includeLowSeverities, includeMediumSeverities, includeHighSeverities, includeCriticalSeverities);
	}
}
