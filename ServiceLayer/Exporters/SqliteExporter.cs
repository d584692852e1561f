/*
 * Writes a list of report query rows into a new SQLite database file and returns that file's
 * bytes. ExportAsync maps each ReportQueryData to a QueryTable entity through AutoMapper, creates
 * the schema in a randomly named file and saves the rows in one call. It then reads the file back
 * and deletes it. Name gives the exporter's key from the helpers.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using FenveTix;
using FenveTix.Entities;
using FenveTix.SqliteExporterEntities;

namespace ServiceLayer.Exporters;

public class SqliteExporter : ISqliteExporter
{
    private readonly ILogger<SqliteExporter> _logger;
    private readonly IMapper _mapper;
    
    public SqliteExporter(ILogger<SqliteExporter> logger, IMapper mapper)
    {
        _logger = logger;
        _mapper = mapper;
    }
    public string Name => Helpers.ExporterHelpers.Sqlite;
    
    public async Task<byte[]> ExportAsync(List<ReportQueryData> reportQueryData)
    {
        _logger.LogDebug("Running export to SQLite method");

        // The random name's extension is dropped and "sqlite" is joined on, and the relative path
        // puts the file in the current working directory.
        var tempFileName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
        var dbFileName = string.Join(".", [tempFileName,"sqlite"]);
        
        _logger.LogDebug( $"Saving data with {reportQueryData.Count()} rows to the temporary file {dbFileName}");
        
        // Pooling is turned off so that closing the connection lets go of the file before it is
        // read and deleted below.
        var options = new DbContextOptionsBuilder<SqliteExporterDataContext>().UseSqlite("Data Source=" + dbFileName + ";Pooling=False").Options;
        
        using (var context = new SqliteExporterDataContext(options))
        {
            try
            {
                // Opening the connection first makes EnsureCreated and the save share it, and the
                // finally block closes it even if mapping or saving throws.
                context.Database.OpenConnection();
                context.Database.EnsureCreated();
                
                foreach (var item in reportQueryData)
                {
                    var entity = _mapper.Map<QueryTable>(item);
                    context.QueryTable.Add(entity);
                }

                // An empty list still leaves a file with the created, empty schema.
                await context.SaveChangesAsync();
            }
            finally
            {
                context.Database.CloseConnection();
            }
        }
        
        _logger.LogDebug("Data saved to temporary file " + dbFileName);
        // The file is read only after the context is disposed, so the saved rows are already on
        // disk.
        var result = await File.ReadAllBytesAsync(dbFileName);
        File.Delete(dbFileName);
        _logger.LogDebug("Deleted temporary file " + dbFileName);
        return result;
    }
}
