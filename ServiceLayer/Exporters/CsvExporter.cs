using System.Globalization;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.Extensions.Logging;
using ServiceLayer.DTOs;

namespace ServiceLayer.Exporters;

/// <summary>
/// Writes the findings with their hosts as CSV, one column per HostVulnerabilityDto property,
/// which the CSV importer reads back.
/// </summary>
public class CsvExporter : ICsvExporter
{
    private readonly ILogger<CsvExporter> _logger;

    public CsvExporter(ILogger<CsvExporter> logger)
    {
        _logger = logger;
    }

    public string Name => Helpers.ExporterHelpers.Csv;

    public async Task<byte[]> ExportAsync(string delimiter, List<HostVulnerabilityDto> data)
    {
        _logger.LogDebug($"Exporting {data.Count} rows to CSV");
        using var writer = new StringWriter();
        using (var csv = new CsvWriter(writer, new CsvConfiguration(CultureInfo.InvariantCulture) { Delimiter = delimiter }))
        {
            await csv.WriteRecordsAsync(data);
        }
        return Encoding.UTF8.GetBytes(writer.ToString());
    }
}
