/*
 * Turns host and vulnerability data into the bytes of an export file, in CSV, Nessus, SQLite or
 * Excel format. Each format has its own interface, so each one is injected on its own.
 */
using FenveTix.Entities;
using ServiceLayer.DTOs;

namespace ServiceLayer.Exporters;

public interface ICsvExporter
{
    /// <summary>
    /// CSV and Nessus take the delimiter from the caller, while SQLite and Excel take none.
    /// </summary>
    Task<byte[]> ExportAsync(string delimiter, List<HostVulnerabilityDto> data);
}

public interface INessusExporter
{
    Task<byte[]> ExportAsync(string delimiter, List<HostDto> hosts, List<VulnerabilityDto> vulnerabilities);
}

public interface ISqliteExporter
{
    Task<byte[]> ExportAsync(List<ReportQueryData> reportQueryData);
}

public interface IExcelExporter
{
    /// <summary>
    /// The two flags and selectedColumns together decide which columns the workbook gets.
    /// </summary>
    Task<byte[]> ExportAsync(List<HostVulnerabilityDto> items, bool includeAllColumnsExcept, bool excludeAllColumnsExcept, List<string> selectedColumns);
}
