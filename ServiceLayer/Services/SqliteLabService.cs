/*
 * Builds a throwaway SQLite copy of an assessment's host vulnerability data and runs a
 * caller-supplied SQL query against it. Hosts for the assessment are fetched, turned into report
 * query rows, mapped to SqliteLabData entities and bulk-inserted after the database is recreated
 * and emptied. The order matters: schema creation, delete, insert, then query. The result pairs a
 * DataTable with an error message.
 */
using AutoMapper;
using EFCore.BulkExtensions;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using FenveTix;
using FenveTix.Entities;
using FenveTix.SqliteLabDataEntities;
using ServiceLayer.Interfaces;
using System.Data;
using ServiceLayer.Enums;

namespace ServiceLayer.Services
{
    public class SqliteLabService : ISqliteLabService
    {
        private readonly ILogger<SqliteLabService> _logger;
        private readonly IMapper _mapper;
        private readonly SqliteLabDataContext _dataContext;
        private readonly IHostVulnerabilityService _hostVulnerabilityService;
        private readonly IReportQueryDataService _reportQueryDataService;

        public SqliteLabService(ILogger<SqliteLabService> logger, IMapper mapper,
            SqliteLabDataContext dataContext, IHostVulnerabilityService hostVulnerabilityService, IReportQueryDataService reportQueryDataService)
        {
            _logger = logger;
            _mapper = mapper;
            _dataContext = dataContext;
            _hostVulnerabilityService = hostVulnerabilityService;
            _reportQueryDataService = reportQueryDataService;
        }

        /// <summary>
        /// Returns the query's rows with an empty string on success, or a null table with the
        /// exception message when the query fails; failures in fetching, recreating or inserting
        /// are not caught here.
        /// </summary>
        public async Task<(DataTable, string)> PopulateSqliteLabAndRunQueryDataAsync(int assessmentId, string query)
        {
            var hosts = await _hostVulnerabilityService.GetAsync(assessmentId, FilterType.Assessment, true);

            var reportQueryData = _reportQueryDataService.GetReportQueryData(hosts);

            if (reportQueryData != null)
            {
                _logger.LogDebug($"Report query data size: {reportQueryData.Count}");
            }

            // Dropping and recreating the database gives a fresh schema on every call, so the
            // SqliteLabData table exists before the delete below runs.
            _dataContext.Database.EnsureDeleted();
            _dataContext.Database.EnsureCreated();

            // A second connection built from the context's connection string runs the raw delete
            // and the query, while the bulk insert goes through the context itself.
            string connectionStringToUse = _dataContext.Database.GetConnectionString();
            using SqliteConnection sqliteConnection = new SqliteConnection(connectionStringToUse);
            sqliteConnection.Open();

            // delete all existing sqlite lab data
            await DeleteAllSqliteLabDataAsync(sqliteConnection);

            //add report query data after deleting existing data
            await AddAsync(reportQueryData);

            var  result = await RunSqliteQueryAsync(query, sqliteConnection);
            sqliteConnection.Close();

            sqliteConnection.Dispose();

            return result;
        }

        private async Task<bool> DeleteAllSqliteLabDataAsync(SqliteConnection sqliteConnection)
        {
            var command = new SqliteCommand("DELETE FROM SqliteLabData", sqliteConnection);
            await command.ExecuteNonQueryAsync();

            return true;
        }

        private async Task<bool> AddAsync(List<ReportQueryData> reportQueryData)
        {
            var result = new List<SqliteLabData>();
            _mapper.Map(reportQueryData, result);
            // SetOutputIdentity false skips reading generated keys back into the entities;
            // PreserveInsertOrder keeps rows in the mapped order.
            await _dataContext.BulkInsertAsync(result, new BulkConfig { SetOutputIdentity = false, PreserveInsertOrder = true });

            return true;
        }

        private async Task<(DataTable, string)> RunSqliteQueryAsync(string sqliteQuery, SqliteConnection sqliteConnection)
        {
            var dt = new DataTable();

            try
            {
                // The whole reader is loaded into the DataTable before the reader is disposed, so
                // the table stays usable afterwards.
                using (var reader = await new SqliteCommand(sqliteQuery, sqliteConnection).ExecuteReaderAsync())
                {
                    dt.Load(reader);
                }
                return (dt, "");
            }
            catch (Exception e)
            {
                return (null, e.Message);
            }

        }
    }
}
