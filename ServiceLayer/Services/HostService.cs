/*
 * Stores and queries hosts and their vulnerabilities through an EF Core DataContext, and uses
 * AutoMapper to convert between Host entities and HostDto or VulnerabilityDto. Single-record
 * writes go through the change tracker and SaveChangesAsync, while list imports use
 * EFCore.BulkExtensions inserts that bypass it. Reads project to DTOs inside the query, so only
 * mapped columns are fetched. The assessment comparison matches hosts by their (Ip, Name) pair.
 * Current hosts with no earlier match get a New tag, and earlier hosts missing from the current
 * assessment are copied in with a Decommissioned tag and a placeholder vulnerability.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using ServiceLayer.DTOs;
using AutoMapper.QueryableExtensions;
using EFCore.BulkExtensions;
using FenveTix;
using FenveTix.Entities;
using ServiceLayer.Enums;
using ServiceLayer.Helpers;
using FenveTix.Helpers.EnumCollection;
using ServiceLayer.Interfaces;

namespace ServiceLayer.Services;

public class HostService : IHostService
{
    private readonly DataContext _dataContext;
    private readonly IMapper _mapper;

    public HostService(DataContext dataContext, IMapper mapper) {
        _dataContext = dataContext;
        _mapper = mapper;
    }

    /// <summary>
    /// The Id is read only after SaveChangesAsync, so a key generated by the database is already
    /// set on the entity.
    /// </summary>
    public async Task<int> AddAsync(HostDto dto)
	{
		Host host = new();
		
		_mapper.Map(dto, host);
		
		await _dataContext.Hosts.AddAsync(host);
		await _dataContext.SaveChangesAsync();

		return host.Id;
	}

	/// <summary>
	/// Returns the number of rows SaveChangesAsync wrote, not the host id, or 0 when no host has
	/// the dto's Id.
	/// </summary>
	public async Task<int> AddVulnerabilityAsync(HostDto dto, Vulnerability vulnerability)
	{
		var host = await _dataContext.Hosts.Where(x => x.Id == dto.Id)
			.FirstOrDefaultAsync();
		if (host == null)
		{
			return 0;
		}

		// An Id of 0 makes EF treat the vulnerability as a new row, even if the caller passed one
		// with an existing key.
		vulnerability.Id = 0;
		vulnerability.HostId = host.Id;
		vulnerability.Host = host;
		_dataContext.Vulnerabilities.Add(vulnerability);

		return await _dataContext.SaveChangesAsync();
	}

	/// <summary>
	/// Returns the host id, not the number of saved rows, or 0 when no host has the dto's Id.
	/// </summary>
	public async Task<int> AddVulnerabilitiesAsync(HostDto dto, List<Vulnerability> vulnerabilities)
    {
	    var host = await _dataContext.Hosts.Where(x => x.Id == dto.Id)
		    .FirstOrDefaultAsync();
	    if (host == null)
	    {
		    return 0;
	    }

	    foreach (var vulnerability in vulnerabilities)
	    {
		    vulnerability.HostId = host.Id;
		    vulnerability.Host = host;
		    host.Vulnerabilities.Add(vulnerability);
	    }
	    
	    // Update on the tracked host also picks up the vulnerabilities just added to its
	    // collection, so one save writes them all.
	    _dataContext.Hosts.Update(host);

	    await _dataContext.SaveChangesAsync();

	    return host.Id;
    }

	/// <summary>
	/// The host is never loaded, so dto.Id is written as HostId and returned whether or not such a
	/// host exists.
	/// </summary>
	public async Task<int> AddVulnerabilitiesAsync(HostDto dto, List<VulnerabilityDto> vulnerabilitiesDto)
	{
		List<Vulnerability> vulnerabilities = new List<Vulnerability>();
		_mapper.Map(vulnerabilitiesDto, vulnerabilities);
		foreach (var t in vulnerabilities)
		{
			t.HostId = dto.Id;
		}

		_dataContext.BulkInsert(vulnerabilities);
		
		return dto.Id;
	}

	public async Task<List<VulnerabilityDto>> GetVulnerabilitiesAsync(int id)
    {
	    return await _dataContext.Vulnerabilities.Where(x => x.HostId == id)
		    .ProjectTo<VulnerabilityDto>(_mapper.ConfigurationProvider)
		    .ToListAsync();
    }

	/// <summary>
	/// SetOutputIdentity writes the database ids back onto the host objects, and
	/// PreserveInsertOrder keeps them matched to list order. The loop then copies each id onto its
	/// vulnerabilities before the second bulk insert, and both inserts share one transaction.
	/// </summary>
	public async Task<bool> AddAsync(List<Host> hosts)
	{
		using var transaction = _dataContext.Database.BeginTransaction();
		await _dataContext.BulkInsertAsync(hosts, new BulkConfig {SetOutputIdentity = true, PreserveInsertOrder = true});
		
		List<Vulnerability> vulnerabilities = [];
		
		foreach (var host in hosts)
		{
			foreach (var vulnerability in host.Vulnerabilities)
			{
				vulnerability.Host = host;
				vulnerability.HostId = host.Id;
			}
			vulnerabilities.AddRange(host.Vulnerabilities);
		}
		_dataContext.BulkInsert(vulnerabilities);
		
		transaction.Commit();
		
		return true;
	}
	
	/// <summary>
	/// The host is removed by the key mapped from the dto, without first loading it from the
	/// database.
	/// </summary>
	public async Task<bool> DeleteAsync(HostDto dto)
	{
		var host = new Host();
		
		_mapper.Map(dto, host);
		
		if (host != null)
		{
			_dataContext.Hosts.Remove(host);
			await _dataContext.SaveChangesAsync();
			return true;
		}
		
		return false;
	}

	public async Task<bool> ExistsAsync(string ip, int assessmentId)
	{
		return await _dataContext.Hosts
			.AnyAsync(x => x.AssessmentId == assessmentId && x.Ip == ip);
	}

	/// <summary>
	/// A vulnerability counts as present only when all five fields match those of vuln on the host
	/// with this id.
	/// </summary>
	public async Task<bool> HasVulnerabilityAsync(int id, Vulnerability vuln)
	{
		return await _dataContext.Hosts
			.Where(x => x.Id == id)
			.SelectMany(x => x.Vulnerabilities)
			.AnyAsync(x => x.PluginId == vuln.PluginId && x.Port == vuln.Port && x.Path == vuln.Path &&
			               x.Protocol == vuln.Protocol && x.SerialNumber == vuln.SerialNumber);
	}

	public async Task<HostDto> GetAsync(int id)
	{
		return await _dataContext.Hosts
			.Where(x => x.Id == id)
			.ProjectTo<HostDto>(_mapper.ConfigurationProvider)
			.SingleOrDefaultAsync();
	}

	/// <summary>
	/// SingleOrDefaultAsync throws if the same ip occurs more than once in the assessment.
	/// </summary>
	public async Task<HostDto> GetAsync(string ip, int assessmentId)
	{
		return await _dataContext.Hosts
			.Where(x => x.Ip == ip)
			.Where(x => x.AssessmentId == assessmentId)
			.ProjectTo<HostDto>(_mapper.ConfigurationProvider)
			.SingleOrDefaultAsync();
	}

	public async Task<List<HostDto>> GetAsync(PaginationAndSortingParameters paginationAndSortingParameters)
	{
		return await _dataContext.Hosts
			.Select(x => x)
			.SortColumns(paginationAndSortingParameters.SortColumn, paginationAndSortingParameters.SortDirection)
			.Skip(paginationAndSortingParameters.Skip)
			.Take(paginationAndSortingParameters.PageSize)
			.ProjectTo<HostDto>(_mapper.ConfigurationProvider)
			.ToListAsync();
	}

	/// <summary>
	/// Only FilterType.Assessment narrows and sorts the query, and any other filter pages over
	/// every host unsorted.
	/// </summary>
	public async Task<List<HostDto>> GetAsync(int assessmentId, FilterType filterType, bool userHasValidLicense, PaginationAndSortingParameters paginationAndSortingParameters)
	{
		IQueryable<Host> query = _dataContext.Hosts;

		if (filterType == FilterType.Assessment)
		{
			query = _dataContext.Hosts
				.Where(x => x.AssessmentId == assessmentId)
				.SortColumns(paginationAndSortingParameters.SortColumn,
					paginationAndSortingParameters.SortDirection);
		}

		// This is to cover the case where a user has an expired subscription.
		// They should be allowed to view their current data till it is cleared out.
		// When that happens we then limit the number of items returned before they renew their license To 5
		if (!userHasValidLicense)
		{
			// This sets PageSize on the caller's object, so the caller sees the change. For
			// example, with Skip 20 and PageSize 50, an unlicensed user gets at most 5 rows after
			// skipping 20.
			paginationAndSortingParameters.PageSize = 5;
		}

		return await query.Skip(paginationAndSortingParameters.Skip)
			.Take(paginationAndSortingParameters.PageSize)
			.ProjectTo<HostDto>(_mapper.ConfigurationProvider)
			.ToListAsync();
	}

	public async Task<int> CountAsync()
	{
		return await _dataContext.Hosts
			.CountAsync();
	}

	/// <summary>
	/// Returns 0 whenever isAssessment is false, without querying.
	/// </summary>
	public async Task<int> CountAsync(int id, bool isAssessment)
	{
		var count = 0;

		if (isAssessment)
		{
			count = await _dataContext.Hosts.Where(x => x.AssessmentId == id)
				.CountAsync();
		}

		return count;
	}

	/// <summary>
	/// FirstAsync throws if no host has the dto's Id. The method returns the number of rows saved.
	/// </summary>
	public async Task<int> UpdateAsync(HostDto dto)
	{
		var host = await _dataContext.Hosts.Where(x => x.Id == dto.Id)
			.FirstAsync();

		_mapper.Map(dto, host);
		
		_dataContext.Hosts.Update(host);

		return await _dataContext.SaveChangesAsync();
	}
	
	/// <summary>
	/// Returns 0 when the host is not found, and AsNoTracking leaves the context's tracked entities
	/// unchanged.
	/// </summary>
	public async Task<int> GetAssessmentIdAsync(int hostId)
	{
		var host = await _dataContext.Hosts.AsNoTracking()
			.FirstOrDefaultAsync(x => x.Id == hostId);

		return host?.AssessmentId ?? 0;
	}

	/// <summary>
	/// Returns the row count of the final save, which covers the tag updates and the inserted
	/// placeholder hosts and vulnerabilities.
	/// </summary>
	public async Task<int> IdentifyNewAndDecommissionedHostsAsync(int currentAssessmentId, int previousAssessmentId)
	{
		// The previous hosts are loaded before any deletion, so placeholders in the current
		// assessment never affect this list.
		var hostsInPreviousAssessment = await _dataContext.Assessments
			.Where(x => x.Id == previousAssessmentId)
			.SelectMany(x => x.Hosts).ToListAsync();

		// Matches the tag text case-insensitively in the current assessment, and removes the
		// placeholders of an earlier run before new ones are created.
		var decommissionedHosts =  _dataContext.Hosts
			.Where(x => x.AssessmentId == currentAssessmentId && x.Tags.ToLower().Contains(Tag.Decommissioned.ToString().ToLower()))
			.ToList();

		foreach (var decommissionedHost in decommissionedHosts)
		{
			_dataContext.Hosts.Remove(decommissionedHost);
		}

		// Saving here means the reload below reads the current hosts without the placeholders just
		// removed.
		await _dataContext.SaveChangesAsync();
		
		var hostsInCurrentAssessment = await _dataContext.Assessments
			.Where(x => x.Id == currentAssessmentId)
			.SelectMany(x => x.Hosts).ToListAsync();

		// ToDictionary throws if two hosts in the previous assessment share the same Ip and Name.
		var previousAssessmentHosts = hostsInPreviousAssessment.ToDictionary(
			x => (x.Ip, x.Name),
			x => x
		);

		var newHostCount = 0;
		
		// An earlier New tag and the status tags are cleared on every current host, so a host seen
		// in both assessments loses its New tag and a run repeated adds it only once.
		foreach (var currentAssessmentHost in hostsInCurrentAssessment)
		{
			TagHelpers.RemoveTag(currentAssessmentHost, Tag.New.ToString());
			if (previousAssessmentHosts.ContainsKey((currentAssessmentHost.Ip, currentAssessmentHost.Name)))
			{
				TagHelpers.RemoveStatusTags(currentAssessmentHost);
			}
			else
			{
				TagHelpers.RemoveStatusTags(currentAssessmentHost);
				TagHelpers.AddTag(currentAssessmentHost, Tag.New.ToString());

				newHostCount++;
			}

			_dataContext.Update(currentAssessmentHost);
		}

		var currentAssessmentHosts = hostsInCurrentAssessment.ToDictionary(
			x => (x.Ip, x.Name),
			x => x
		);

		int decommissionedHostCount = 0;
		
		// For example, if the previous hosts are {A, B} and the current hosts are {B, C}, then C
		// was tagged New above. Here only A is copied into the current assessment as
		// decommissioned, and B only had its status tags cleared.
		foreach (var previousAssessmentHost in hostsInPreviousAssessment)
		{
			if (!currentAssessmentHosts.ContainsKey((previousAssessmentHost.Ip, previousAssessmentHost.Name)))
			{
				// Only the identifying fields are copied; the earlier host's vulnerabilities and
				// tags are not carried over.
				var hostToAdd = new Host
				{
					Name = previousAssessmentHost.Name,
					Ip = previousAssessmentHost.Ip,
					OperatingSystem = previousAssessmentHost.OperatingSystem,
					Fqdn = previousAssessmentHost.Fqdn,
					NetbiosName = previousAssessmentHost.NetbiosName,
					MacAddress = previousAssessmentHost.MacAddress,
					SystemType = previousAssessmentHost.SystemType,
					AssessmentId = currentAssessmentId,
					
					Description = "Host has been decommissioned since last assessment"
				};

				TagHelpers.RemoveStatusTags(hostToAdd);
				TagHelpers.AddTag(hostToAdd, Tag.Decommissioned.ToString());
				
				// This placeholder with plugin id "0" gives the decommissioned host a single
				// informational finding.
				Vulnerability hostDecommissionedVulnerability = new Vulnerability
					{
						PluginId = "0",
						PluginName = "This host has been decommissioned",
						Port = 0,
						Protocol = "N/A"
					};
				// Linking by navigation lets EF fill HostId at save time, after the new host gets
				// its key.
				hostDecommissionedVulnerability.Host = hostToAdd;
				hostDecommissionedVulnerability.SetSeverity((int)Severity.Informational);
				
				hostToAdd.Vulnerabilities.Add(hostDecommissionedVulnerability);

				// Adding the host also adds its placeholder vulnerability, and the final save
				// writes both together with the tag updates.
				_dataContext.Hosts.Add(hostToAdd);
				decommissionedHostCount++;
			}
		}

		return await _dataContext.SaveChangesAsync();
	}
}
