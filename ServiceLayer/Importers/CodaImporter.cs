/*
 * Imports vulnerability findings from the first worksheet of an .xlsx workbook into an assessment.
 * ImportAsync first calls ReadAsDataTable, which uses the Open XML SDK to build a DataTable. The
 * header row supplies the column names, and each later row's cells are placed by their column
 * letters through GetColumnName, GetColumnIndexFromName and GetValue. Each table row is then
 * matched to a host by IP through IHostService, and the host is created when none exists. The row
 * becomes a Vulnerability that is stored unless duplicate filtering is on and the host already has
 * it. Counts and elapsed time come back in an ImportingResult, also when the import stops partway.
 */
using DocumentFormat.OpenXml;
using Microsoft.Extensions.Logging;
using FenveTix.Entities;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ServiceLayer.Importers
{
    public class CodaImporter : IImporter
    {
        private readonly Microsoft.Extensions.Logging.ILogger<CodaImporter> _logger;
        private readonly IHostService _hostService;

        public CodaImporter(IHostService hostService, Microsoft.Extensions.Logging.ILogger<CodaImporter> logger)
        {
            _logger = logger;
            _hostService = hostService;
        }

        public string Name => ImporterHelpers.Coda;


        /// <summary>
        /// Rows are handled one at a time in sheet order, each awaiting its host lookup and store
        /// calls before the next. An exception on any row therefore ends the loop, and the result
        /// keeps the counts reached so far.
        /// </summary>
        public async Task<ImportingResult> ImportAsync(string targetFile, int assessmentId, bool calculateSeverityBasedOnCvssV3, bool filterDuplicateVulnerabilities,
            bool applySeverityFilter,
            bool includeInformationalSeverities,
            bool includeLowSeverities,
            bool includeMediumSeverities,
            bool includeHighSeverities,
            bool includeCriticalSeverities)
        {
            var stopwatchTotalExecutionTime = new Stopwatch();
            stopwatchTotalExecutionTime.Start();

            var importingResult = new ImportingResult();
            var importedHostIps = new List<string>();
            var identifiedHostIps = new List<string>();
            var duplicateHostIps = new List<string>();
            
            try
            {

                _logger.LogDebug($"Running importer {Name}. Importing file {targetFile}.");
                var fileName = Path.GetFileName(targetFile);

                var data = ReadAsDataTable(targetFile, out string errorMessage);

                var rows = data.AsEnumerable().ToList();
                foreach (var row in rows)
                {
                    var serverName = string.Empty;
                    var serverIp = string.Empty;
                    var port = string.Empty;
                    var cve = string.Empty;
                    var cvssScore = string.Empty;
                    var summary = string.Empty;
                    var remediation = string.Empty;
                    var attackVector = string.Empty;
                    var published = string.Empty;
                    var serverUrl = string.Empty;

                    // Every column is matched against the expected header names, ignoring case.
                    // Unknown columns are skipped, and a header absent from the sheet leaves its
                    // field as the empty string. Cells with no value hold DBNull, whose ToString
                    // is also empty.
                    foreach (DataColumn col in data.Columns)
                    {
                        var value = row[col].ToString();

                        if (string.Equals(col.ColumnName, "Server name", StringComparison.InvariantCultureIgnoreCase))
                        {
                            serverName = value;
                        }
                        else if (string.Equals(col.ColumnName, "Server IP", StringComparison.InvariantCultureIgnoreCase))
                        {
                            serverIp = value;
                        }
                        else if (string.Equals(col.ColumnName, "Port", StringComparison.InvariantCultureIgnoreCase))
                        {
                            port = value;
                        }
                        else if (string.Equals(col.ColumnName, "CVE", StringComparison.InvariantCultureIgnoreCase))
                        {
                            cve = value;
                        }
                        else if (string.Equals(col.ColumnName, "CVSS Score", StringComparison.InvariantCultureIgnoreCase))
                        {
                            cvssScore = value;
                        }
                        else if (string.Equals(col.ColumnName, "Summary", StringComparison.InvariantCultureIgnoreCase))
                        {
                            summary = value;
                        }
                        else if (string.Equals(col.ColumnName, "Remediation", StringComparison.InvariantCultureIgnoreCase))
                        {
                            remediation = value;
                        }
                        else if (string.Equals(col.ColumnName, "Attack Vector", StringComparison.InvariantCultureIgnoreCase))
                        {
                            attackVector = value;
                        }
                        else if (string.Equals(col.ColumnName, "Published", StringComparison.InvariantCultureIgnoreCase))
                        {
                            published = value;
                        }
                        else if (string.Equals(col.ColumnName, "Server URL", StringComparison.InvariantCultureIgnoreCase))
                        {
                            serverUrl = value;
                        }
                    }

                    // Hosts are keyed by IP within the assessment, so rows with the same Server IP
                    // but a different Server name share the host first found or created, and the
                    // later name is not applied.
                    var hostDto = await _hostService.GetAsync(serverIp, assessmentId);

                    if (hostDto == null)
                    {
                        hostDto = new HostDto();
                        hostDto.Ip = serverIp;
                        hostDto.Name = serverName;
                        hostDto.AssessmentId = assessmentId;
                        hostDto.Id = await _hostService.AddAsync(hostDto);

                        // The host is re-read by the id AddAsync returned. Its IP goes into both
                        // lists, so later rows for the same IP take the else branch without being
                        // counted as duplicates.
                        hostDto = await _hostService.GetAsync(hostDto.Id);
                        identifiedHostIps.Add(hostDto.Ip);
                        importedHostIps.Add(hostDto.Ip);
                    }
                    else
                    {
                        identifiedHostIps.Add(hostDto.Ip);

                        // An IP lands in duplicateHostIps only when the host existed before this
                        // import. For example, a host created on row 1 and seen again on row 5 is
                        // already in importedHostIps and is skipped here.
                        if (!importedHostIps.Contains(hostDto.Ip))
                        {
                            duplicateHostIps.Add(hostDto.Ip);
                        }
                    }

                    var vulnerability = new Vulnerability();
                    vulnerability.ScanTool = ImporterHelpers.Coda;
                    // The CVE column fills both PluginId and CveNumbers, and Summary fills both
                    // PluginName and Description, as the columns read above include no separate
                    // plugin id or name.
                    vulnerability.PluginId = cve;
                    vulnerability.PluginName = summary;
                    vulnerability.Description = summary;
                    vulnerability.Solution = remediation;
                    vulnerability.HostId = hostDto.Id;
                    // The score is parsed with the invariant culture, so "7.5" reads as 7.5
                    // whatever the server locale. An empty or non-numeric score throws, ending the
                    // whole import in the catch block below.
                    vulnerability.Cvss3BaseScore = decimal.Parse(cvssScore, System.Globalization.CultureInfo.InvariantCulture);
                    vulnerability.CveNumbers = cve;
                    vulnerability.SetSeverityBasedOnCvss(true);

                    // An empty or non-numeric Port, such as "" or "n/a", is stored as port 0.
                    if (int.TryParse(port, out int intPort))
                    {
                        vulnerability.Port = intPort;
                    }
                    else
                    {
                        vulnerability.Port = 0;
                    }
                    // The Attack Vector column is stored as the CVSS v3 vector, and Server URL as
                    // the vulnerability path.
                    vulnerability.Cvss3Vector = attackVector;
                    vulnerability.VulnerabilityPublicationDate = published;
                    vulnerability.Path = serverUrl;

                    var exists = await _hostService.HasVulnerabilityAsync(hostDto.Id, vulnerability);

                    // The row is stored when the host lacks an equal vulnerability or when
                    // duplicate filtering is off. Either way it counts as identified, so
                    // identified equals imported plus duplicates skipped.
                    if (!exists || !filterDuplicateVulnerabilities)
                    {
                        await _hostService.AddVulnerabilityAsync(hostDto, vulnerability);
                        importingResult.NumberOfImportedVulnerabilities++;
                        importingResult.NumberOfIdentifiedVulnerabilities++;
                    }
                    else
                    {
                        importingResult.NumberOfDuplicateVulnerabilitiesNotImported++;
                        importingResult.NumberOfIdentifiedVulnerabilities++;

                        importingResult.AddImportDetail($"Duplicate vulnerability not imported. Host: {hostDto.Name} / {hostDto.Ip}. Plugin id: {vulnerability.PluginId}, Port: {vulnerability.Port}, Protocol: {vulnerability.Protocol}, Path: {vulnerability.Path}");
                    }
                }

                importingResult.NumberOfIdentifiedHosts = identifiedHostIps.Distinct().Count();
                importingResult.NumberOfImportedHosts = importedHostIps.Distinct().Count();
                // Except drops IPs created in this run, so a host counts as a duplicate only if it
                // already existed. Distinct collapses the repeats each row adds: three rows for
                // one new IP give 1 identified, 1 imported and 0 duplicate hosts.
                importingResult.NumberOfDuplicateHostsNotImported = duplicateHostIps.Except(importedHostIps).Distinct().Count();

                importingResult.ActionSuccessful = true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while importing file " + targetFile + ".");

                // On failure the host counts reflect only rows handled before the exception, and
                // the vulnerability counters keep whatever was incremented so far.
                importingResult.ActionSuccessful = false;
                importingResult.ErrorMessage = ex.Message;
                importingResult.NumberOfIdentifiedHosts = identifiedHostIps.Distinct().Count();
                importingResult.NumberOfImportedHosts = importedHostIps.Distinct().Count();
                importingResult.NumberOfDuplicateHostsNotImported = duplicateHostIps.Except(importedHostIps).Distinct().Count();
            }

            // Timing stops after the try/catch, so TotalExecutionTime is filled on both success
            // and failure.
            stopwatchTotalExecutionTime.Stop();
            importingResult.TotalExecutionTime = stopwatchTotalExecutionTime.Elapsed;

            return importingResult;
        }

        /// <summary>
        /// Builds an untyped DataTable of strings from the first worksheet. Row 1 supplies the
        /// column names in cell order, and every other row becomes one DataTable row. On any
        /// exception it logs, sets errorMessage and returns null instead of throwing.
        /// </summary>
        private DataTable ReadAsDataTable(string fileName, out string errorMessage)
        {
            try
            {
                var dataTable = new DataTable();
                errorMessage = string.Empty;

                // Open the Excel file.
                using (FileStream fs = new System.IO.FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Open the document read-only.
                    using (DocumentFormat.OpenXml.Packaging.SpreadsheetDocument doc = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(fs, isEditable: false))
                    {
                        // GetFirstChild returns the first sheet element in workbook order, so only
                        // that sheet is read. Its Id is the relationship id used to find the
                        // worksheet part.
                        DocumentFormat.OpenXml.Spreadsheet.Sheet sheet = doc.WorkbookPart.Workbook.Sheets.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.Sheet>();

                        IEnumerable<DocumentFormat.OpenXml.Spreadsheet.Row> rows = ((DocumentFormat.OpenXml.Packaging.WorksheetPart)doc.WorkbookPart.GetPartById(sheet.Id)).Worksheet.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.SheetData>().Descendants<DocumentFormat.OpenXml.Spreadsheet.Row>();

                        var table = new DataTable();

                        foreach (DocumentFormat.OpenXml.Spreadsheet.Row row in rows)
                        {
                            // The header is found by its RowIndex attribute, so it must sit on the
                            // sheet's first row. Repeated header text makes Columns.Add throw,
                            // which lands in the catch below.
                            if (row.RowIndex == 1)
                            {
                                foreach (DocumentFormat.OpenXml.Spreadsheet.Cell cell in row.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>())
                                {
                                    table.Columns.Add(GetValue(doc, cell));
                                }
                            }
                            else
                            {
                                // A blank row is appended first and then filled by column
                                // position, so cells left out of the XML for empty values leave
                                // that column as DBNull.
                                table.Rows.Add();
                                for (int i = 0; i < row.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>().Count(); i++)
                                {
                                    DocumentFormat.OpenXml.Spreadsheet.Cell cell = row.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>().ElementAt(i);

                                    // The cell reference "C7" gives letters "C", column number 3
                                    // and zero-based index 2. This keeps each value under its
                                    // header even when earlier cells in the row are omitted.
                                    int cellIndex = GetColumnIndexFromName(GetColumnName(cell.CellReference)).Value - 1;

                                    table.Rows[table.Rows.Count - 1][cellIndex] = GetValue(doc, cell);
                                }
                            }
                        }

                        return table;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file, a file that is not a spreadsheet package,
                // or a cell beyond the header columns, is logged and reported through errorMessage
                // with a null table.
                const string caption = "Parsing of Excel file failed";
                _logger.LogError(ex, caption);
                errorMessage = caption;

                return null;
            }
        }

        /// <summary>
        /// Returns a cell's text, trimmed. CellValue holds the raw number or index; cells without
        /// one, such as inline strings, fall back to the cell's inner text.
        /// </summary>
        private static string GetValue(DocumentFormat.OpenXml.Packaging.SpreadsheetDocument doc, DocumentFormat.OpenXml.Spreadsheet.Cell cell)
        {
            var value = cell.CellValue == null ? cell.InnerText : cell.CellValue.Text;
            // For shared-string cells the CellValue is a zero-based index into the workbook's
            // shared string table. For example, "4" selects the fifth SharedStringItem, whose text
            // replaces the index.
            if (cell.DataType != null && cell.DataType == DocumentFormat.OpenXml.Spreadsheet.CellValues.SharedString)
            {
                value = doc.WorkbookPart.SharedStringTablePart.SharedStringTable
              .Elements<DocumentFormat.OpenXml.Spreadsheet.SharedStringItem>().ElementAt(Convert.ToInt32(cell.CellValue.Text)).InnerText;
            }
            // Trimming lets a header such as "Port " match the exact names compared in
            // ImportAsync.
            return (value ?? string.Empty).Trim();
        }

        /// <summary>
        /// Converts column letters to a one-based number in base 26 with A as 1. It reads right to
        /// left and ignores non-letters, so "AB12" also works: B gives 1*2, A gives 26*1, for a
        /// total of 28.
        /// </summary>
        private static int? GetColumnIndexFromName(string columnNameOrCellReference)
        {
            var columnReferenceAsNumber = 0;
            var sumLetterValue = 1;
            for (int i = columnNameOrCellReference.Length - 1; i >= 0; i--)
            {
                if (char.IsLetter(columnNameOrCellReference[i]))
                {
                    columnReferenceAsNumber += sumLetterValue * ((columnNameOrCellReference[i] - 'A') + 1);
                    sumLetterValue *= 26;
                }
            }

            return columnReferenceAsNumber;
        }

        /// <summary>
        /// Returns the first run of letters in a cell reference, so "AB12" yields "AB". A reference
        /// with no letters yields the empty string.
        /// </summary>
        private static string GetColumnName(string cellReference)
        {
            var regex = new Regex("[A-Za-z]+");
            return regex.Match(cellReference).Value;
        }
    }
}
