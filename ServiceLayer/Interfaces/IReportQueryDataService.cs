/*
 * Converts host vulnerability rows into ReportQueryData and stores them in a table. Queries are
 * run against those rows, and results come back as one string, a list of strings, a DataTable or
 * rows. Execution times are also reported.
 */
using System.Data;
using FenveTix.Entities;
using ServiceLayer.DTOs;
using Table = ServiceLayer.Helpers.Table;

namespace ServiceLayer.Interfaces;

public interface IReportQueryDataService
{
    /// <summary>
    /// This is the only synchronous conversion here, and it does no table access.
    /// </summary>
    List<ReportQueryData> GetReportQueryData(List<HostVulnerabilityDto> hostVulnerabilitiesDtos);
    Task<bool> AddAsync(List<ReportQueryData> reportQueryData, Table targetTable);
    Task<bool> DeleteAllAsync(Table targetTable);
    Task<string?> ReadOneAsync(string query, string tempTableName);
    Task<List<string>?> GetRepeatingWhereClauseHostAsync(string query, string columnName, string tempTableName, Table targetTable);
    Task<DataTable> ExecuteQueryAndReadResultAsDataTableAsync(string query, string tempTableName, Table targetTable);
    Task<List<ReportQueryData>> ExecuteQueryAndReadResultAsync(string query, string tempTableName, Table targetTable);
    /// <summary>
    /// Execution times come back as one string.
    /// </summary>
    string GetExecutionTimes();
}
