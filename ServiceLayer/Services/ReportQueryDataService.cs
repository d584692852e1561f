/*
 * Moves host-vulnerability rows into one of two SQLite report tables and runs caller-supplied SQL
 * over them. Bulk inserts go through the EF Core context. Deletes and most reads go through a
 * separate raw connection that the constructor opens and Dispose closes, and both paths reach the
 * same database because they share one connection string. The query methods take SQL written
 * against a placeholder table name and swap in the real table chosen by the Table argument before
 * running it. Most methods add their elapsed milliseconds to running totals that GetExecutionTimes
 * reports.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using EFCore.BulkExtensions;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using FenveTix;
using FenveTix.Entities;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Threading.Tasks;

namespace ServiceLayer.Services
{
    public class ReportQueryDataService : IReportQueryDataService, IDisposable
    {
        private readonly DataContext _dataContext;
        private readonly IMapper _mapper;
        private SqliteConnection _sqliteConnection;
        /// <summary>
        /// These totals are never reset, so they build up across every call for the lifetime of
        /// this instance.
        /// </summary>
        private long _addAsyncTime;
        private long _deleteAllAsyncTime;
        private long _readOneAsyncTime;
        private long _getRepeatingWhereClauseHostTime;
        private long _executeQueryAndReadResultTime;

        public ReportQueryDataService(DataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;

            // The raw connection reuses the context's connection string, so its commands see the
            // same database that BulkInsertAsync writes to.
            string? connectionString = _dataContext.Database.GetConnectionString();

            _sqliteConnection = new SqliteConnection(connectionString);
            // The connection is opened once and shared by every command until Dispose.
            _sqliteConnection.Open();
        }

        public List<ReportQueryData> GetReportQueryData(List<HostVulnerabilityDto> hostVulnerabilitiesDtos)
        {
            List<ReportQueryData> reportQueryDataList = new();
            // Maps every element into the new list, so an empty input gives an empty list.
            _mapper.Map(hostVulnerabilitiesDtos, reportQueryDataList);
            return reportQueryDataList;
        }

        public async Task<bool> AddAsync(List<ReportQueryData> reportQueryData, Table targetTable)
        {
            Stopwatch stopWatch = new();
            stopWatch.Start();

            // Any Table value other than ReportQueryData is treated as the full table.
            if (targetTable == Table.ReportQueryData)
            {
                // SetOutputIdentity false skips reading generated keys back into the entities, and
                // PreserveInsertOrder keeps the rows in list order.
                await _dataContext.BulkInsertAsync(reportQueryData, new BulkConfig { SetOutputIdentity = false, PreserveInsertOrder = true });
            }
            else
            {
                List<ReportQueryDataFullTable> fullTableData = new();
                // The full table has its own entity type, so the rows are mapped into it before
                // the insert.
                _mapper.Map(reportQueryData, fullTableData);
                await _dataContext.BulkInsertAsync(fullTableData, new BulkConfig { SetOutputIdentity = false, PreserveInsertOrder = true });
            }

            stopWatch.Stop();
            _addAsyncTime += stopWatch.ElapsedMilliseconds;

            // Always returns true, because failures surface as exceptions from the bulk insert.
            return true;
        }

        public async Task<bool> DeleteAllAsync(Table targetTable)
        {
            Stopwatch stopWatch = new();
            stopWatch.Start();

            // The raw DELETE removes every row without loading any entities into the context.
            if (targetTable == Table.ReportQueryData)
            {
                using SqliteCommand command = new("DELETE FROM ReportQueryData", _sqliteConnection);
                await command.ExecuteNonQueryAsync();
            }
            else
            {
                using SqliteCommand command = new("DELETE FROM ReportQueryDataFullTable", _sqliteConnection);
                await command.ExecuteNonQueryAsync();
            }

            stopWatch.Stop();
            _deleteAllAsyncTime += stopWatch.ElapsedMilliseconds;

            return true;
        }

        public async Task<string?> ReadOneAsync(string query, string tempTableName)
        {
            Stopwatch stopWatch = new();
            stopWatch.Start();

            // This always substitutes ReportQueryData, whatever table the caller works with
            // elsewhere.
            query = query.Replace(tempTableName, nameof(ReportQueryData));

            // Text without SELECT is treated as a bare expression, so "COUNT(*)" becomes "SELECT
            // COUNT(*) FROM ReportQueryData".
            if (query.IndexOf("SELECT", StringComparison.OrdinalIgnoreCase) < 0)
            {
                query = "SELECT " + query + $" FROM {nameof(ReportQueryData)}";
            }

            using SqliteCommand command = new(query, _sqliteConnection);
            using var reader = await command.ExecuteReaderAsync();

            while (reader.Read())
            {
                // Only the first column of the first row is returned, converted to text.
                string result = reader[0].ToString()!;
                command.Dispose();
                reader.Dispose();

                stopWatch.Stop();
                _readOneAsyncTime += stopWatch.ElapsedMilliseconds;

                return result;
            }

            // A query that returns no rows gives this fixed message rather than null.
            return "Error, the query yielded no result.";
        }

        public async Task<List<string>?> GetRepeatingWhereClauseHostAsync(string query, string columnName, string tempTableName, Table targetTable)
        {
            Stopwatch stopWatch = new();
            stopWatch.Start();

            if (targetTable == Table.ReportQueryData)
            {
                query = query.Replace(tempTableName, nameof(ReportQueryData));
            }
            else
            {
                query = query.Replace(tempTableName, nameof(ReportQueryDataFullTable));
            }

            try
            {
                using SqliteCommand command = new(query, _sqliteConnection);
                using var reader = await command.ExecuteReaderAsync();
                List<string>? results = new();

                // When the column name is "*", no row is read and the list comes back empty.
                if (columnName != "*")
                {
                    while (reader.Read())
                    {
                        var result = reader[columnName];
                        // Each value is wrapped in single quotes and its embedded quotes are
                        // doubled, so O'Neil becomes 'O''Neil', ready to be joined into an SQL
                        // list.
                        results.Add("'" + result.ToString()!.Replace("'", "''") + "'");
                    }
                }

                command.Dispose();
                reader.Dispose();

                stopWatch.Stop();
                _getRepeatingWhereClauseHostTime = _getRepeatingWhereClauseHostTime + stopWatch.ElapsedMilliseconds;

                return results;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<DataTable> ExecuteQueryAndReadResultAsDataTableAsync(string query, string tempTableName, Table targetTable)
        {
            DataTable dt = new DataTable();
            
            // Uses the same placeholder swap as the other query methods, but this method is not
            // timed.
            query = query.Replace(tempTableName, targetTable == Table.ReportQueryData ? nameof(ReportQueryData) : nameof(ReportQueryDataFullTable));

            try
            {
                using (SqliteCommand command = new SqliteCommand(query, _sqliteConnection))
                using (SqliteDataReader reader = await command.ExecuteReaderAsync())
                {
                    // Load takes its column names and types from the reader, so the table's shape
                    // follows whatever the query selects.
                    dt.Load(reader);
                }

                return dt;
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<List<ReportQueryData>> ExecuteQueryAndReadResultAsync(string query, string tempTableName, Table targetTable)
        {
            Stopwatch stopWatch = new();
            stopWatch.Start();

            if (targetTable == Table.ReportQueryData)
            {
                query = query.Replace(tempTableName, nameof(ReportQueryData));
            }
            else
            {
                query = query.Replace(tempTableName, nameof(ReportQueryDataFullTable));
            }

            try
            {
                // This read goes through EF Core rather than the raw connection. FromSqlRaw needs
                // the query to return the columns of ReportQueryDataFullTable, and ProjectTo
                // composes the mapping to ReportQueryData onto that query. AsNoTracking keeps the
                // rows out of the change tracker.
                List<ReportQueryData> results = await _dataContext.ReportQueryDataFullTable.FromSqlRaw(query).AsNoTracking().ProjectTo<ReportQueryData>(_mapper.ConfigurationProvider).ToListAsync();

                stopWatch.Stop();
                _executeQueryAndReadResultTime = _executeQueryAndReadResultTime + stopWatch.ElapsedMilliseconds;

                return results;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public string GetExecutionTimes()
        {
            // All five totals are in milliseconds.
            return $"AddAsync: {_addAsyncTime}, DeleteAllAsync: {_deleteAllAsyncTime}, ReadOneAsync: {_readOneAsyncTime}, GetRepeatingWhereClauseHost: {_getRepeatingWhereClauseHostTime}, ExecuteQueryAndReadResult: {_executeQueryAndReadResultTime}";
        }

        /// <summary>
        /// Closes the connection the constructor opened; the request scope calls this at its end.
        /// </summary>
        public void Dispose()
        {
            // Only the raw connection is released here; the injected context is not disposed by
            // this class.
            _sqliteConnection.Dispose();
        }
    }
}
