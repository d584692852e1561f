/*
 * Builds a Word report for one assessment by filling a template document with vulnerability data.
 * CreateReportAsync takes a global report lock through the configuration service, loads the
 * template's settings and the assessment's hosts, turns the hosts into query rows and passes the
 * template's main XML to Transform. Transform walks the XML recursively and replaces content
 * controls, chosen by keywords in their alias, with single values, repeated blocks, filled tables
 * or updated charts. Before each query it reloads the rows into a query table and then runs the
 * query text stored in the control. The result is saved back, severity colors are optionally
 * applied, and the lock is released on both success and failure.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Extensions.Logging;
using FenveTix.Entities;
using OpenXmlPowerTools;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;
using System.Data;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Table = ServiceLayer.Helpers.Table;
using ChartUpdater = ServiceLayer.Helpers.ChartUpdater;

namespace ServiceLayer.Services
{
    /// <summary>
    /// Keeps per-report state in ChangeCellSeverityColorOptions and in a static flag, so one
    /// report's settings stay in place until the next CreateReportAsync call overwrites them.
    /// </summary>
    public class ReportService : IReportService
    {
        /// <summary>
        /// WordprocessingML namespace; every element name Transform matches or builds (sdt, r, t,
        /// tbl, tr, tc, p) is formed from it.
        /// </summary>
        private static XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        private static XNamespace c = "http://schemas.openxmlformats.org/drawingml/2006/chart";
        private static XNamespace r = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private readonly IHostVulnerabilityService _hostVulnerabilityService;
        private readonly IReportQueryDataService _reportQueryDataService;
        private readonly ILogger<ReportService> _logger;
        private readonly IConfigurationService _configurationService;
        private readonly ITemplateService _templateService;
        /// <summary>
        /// Token written where a table name belongs in the queries built here, and passed with
        /// every query call, e.g. "SELECT * FROM %TABLENAME% WHERE Host=" in the repeat branch.
        /// </summary>
        private readonly string _tableNameString = "%TABLENAME%";
        /// <summary>
        /// Static, so it is shared by every ReportService instance; CreateReportAsync sets it from
        /// the current template before Transform reads it in the multicell branch.
        /// </summary>
        private static bool InsertNewLineAfterMultiCellTable = true;
        /// <summary>
        /// Built from the template in CreateReportAsync and read after the XML transform to decide
        /// whether severity cell colors are rewritten.
        /// </summary>
        public ChangeCellSeverityColorOptions ChangeCellSeverityColorOptions { get; set; }

        public ReportService(IHostVulnerabilityService hostVulnerabilityService, IReportQueryDataService reportQueryDataService, ILogger<ReportService> logger, IConfigurationService configurationService, ITemplateService templateService)
        {
            _hostVulnerabilityService = hostVulnerabilityService;
            _reportQueryDataService = reportQueryDataService;
            _logger = logger;
            _configurationService = configurationService;
            _templateService= templateService;
        }
        /// <summary>
        /// Returns the finished .docx bytes. Template settings come from the template service by
        /// templateId, while the document itself comes from templateByteArray, so both must refer
        /// to the same template. Any failure is logged and rethrown after the lock is released, so
        /// callers receive the original exception.
        /// </summary>
        public async Task<byte[]> CreateReportAsync(int assessmentId, int templateId, byte[] templateByteArray, bool userHasValidLicense)
        {
            // Only the request that took the lock releases it when it fails, so another user's
            // report keeps its lock.
            var reportLockTaken = false;
            try
            {
                _logger.LogDebug($"Creating report using template. Is user license valid?: {userHasValidLicense}");

                _logger.LogDebug($"Loading template with ID: {templateId}");
                var template = await _templateService.GetAsync(templateId);
                // A missing template throws before the lock is touched, so the catch block sees
                // reportLockTaken as false and leaves any existing lock alone.
                if (template == null)
                {
                    throw new Exception($"Could not find template with ID: {templateId}");
                }

                // While another report is being built, this throws with the lock information from
                // the configuration service in the message, and the existing lock is not released.
                var reportLockActive = await _configurationService.IsCreateReportLockedAsync();
                if (reportLockActive)
                {
                    var lockedMessageString = await _configurationService.GetReportLockInformationAsync();
                    string lockedMessage = "Can not create report. " + lockedMessageString;
                    _logger.LogError(lockedMessage);
                    throw new Exception(lockedMessage);
                }
                
                // Lock create report to make sure that other users can not create reports while the report is being generated.
                _logger.LogDebug($"Locking create report to make sure that other users can not create reports while the report is being generated.");
                // ReportLockAsync(true, ...) takes the lock and ReportLockAsync(false, ...)
                // releases it; a false result here is treated as failure, again without setting
                // reportLockTaken.
                var reportLockResult = await _configurationService.ReportLockAsync(true, "");
                if (!reportLockResult)
                {
                    _logger.LogError("Could not create report lock.");
                    throw new Exception("Could not create report lock .");
                }
                reportLockTaken = true;

                byte[] byteArray = null;

                // Copies the template option into the static flag that the multicell branch of
                // Transform reads for every table copy it emits.
                if (template.OptionInsertNewLineAfterMulticellBasedTable)
                {
                    InsertNewLineAfterMultiCellTable = true;
                }
                else
                {
                    InsertNewLineAfterMultiCellTable = false;
                }
                _logger.LogDebug($"Creating report for assessment {assessmentId}");
                // Hosts are filtered by assessment, and the license flag is passed through to the
                // host service.
                var hosts = await _hostVulnerabilityService.GetAsync(assessmentId, Enums.FilterType.Assessment, userHasValidLicense);



                // Only the severity colors and names are copied here; ChangeSeverityColors decides
                // at the end whether they are applied at all.
                ChangeCellSeverityColorOptions = new ChangeCellSeverityColorOptions()
                {
                    CriticalSeverityBackgroundColor = template.CriticalSeverityBackgroundColor,
                    CriticalSeverityTextColor = template.CriticalSeverityTextColor,
                    CriticalSeverityName = template.CriticalSeverityName,
                    HighSeverityBackgroundColor = template.HighSeverityBackgroundColor,
                    HighSeverityTextColor = template.HighSeverityTextColor,
                    HighSeverityName = template.HighSeverityName,
                    MediumSeverityBackgroundColor = template.MediumSeverityBackgroundColor,
                    MediumSeverityTextColor = template.MediumSeverityTextColor,
                    MediumSeverityName = template.MediumSeverityName,
                    LowSeverityBackgroundColor = template.LowSeverityBackgroundColor,
                    LowSeverityTextColor = template.LowSeverityTextColor,
                    LowSeverityName = template.LowSeverityName,
                    InformationalSeverityBackgroundColor = template.InformationalSeverityBackgroundColor,
                    InformationalSeverityTextColor = template.InformationalSeverityTextColor,
                    InformationalSeverityName = template.InformationalSeverityName,
                    ChangeSeverityColors = template.ChangeSeverityColors
                };

                // These rows are the data set that every content-control query runs against;
                // Transform reloads them into a query table before each query.
                var reportQueryData = _reportQueryDataService.GetReportQueryData(hosts);
                if (reportQueryData != null) { _logger.LogDebug($"Report query data size: {reportQueryData.Count}"); }

                // The template bytes are copied into an expandable MemoryStream because
                // WordprocessingDocument.Open with editing enabled writes the changed parts back
                // into the same stream on dispose.
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    memoryStream.Write(templateByteArray, 0, templateByteArray.Length);
                    using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(memoryStream, true))
                    {
                        XDocument xDoc = wordDoc.MainDocumentPart.GetXDocument();
                        // Transform returns a new tree instead of editing in place; the tree
                        // replaces the root of xDoc, and PutXDocument then saves the part's
                        // XDocument so the generated content is persisted.
                        var updatedDoc = await Transform(wordDoc, wordDoc.MainDocumentPart.GetXDocument().Root, reportQueryData, false);

                        xDoc.Elements().First().ReplaceWith(updatedDoc);
                        wordDoc.MainDocumentPart.PutXDocument();

                        // Runs after the transformed XML has been put back, so it operates on a
                        // document that already holds the generated content.
                        if (ChangeCellSeverityColorOptions.ChangeSeverityColors)
                        {
                            _logger.LogDebug("Changing severity colors in report");

                            ReportHelpers.ChangeCellSeverityColors(wordDoc, ChangeCellSeverityColorOptions);
                        }

                        // Force MS Word to reload all fiels in the doc.
                        // This is for example so that page number fields are updated
                        // before printed or saved as PDF.
                        wordDoc.MainDocumentPart.DocumentSettingsPart.Settings.Append(
                            new OpenXmlElement[1] {
                            new UpdateFieldsOnOpen(){ Val = true }
                            }
                            );

                        xDoc = null;

                    }
                    // Read only after the WordprocessingDocument is disposed, since disposing
                    // flushes the edited parts into memoryStream; reading earlier would return the
                    // unmodified template.
                    byteArray = memoryStream.ToArray();


                    var executionTimes = _reportQueryDataService.GetExecutionTimes();
                    

                    _logger.LogDebug($"Releasing create report lock");
                    // Release on the success path. If this call throws, the catch block attempts
                    // the release once more because reportLockTaken is still true.
                    reportLockResult = await _configurationService.ReportLockAsync(false, "");

                    return byteArray;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error while creating report. Error: {ex.Message}");

                // The lock is released only by the request that took it, per the flag set right
                // after ReportLockAsync(true, ...) succeeded.
                if (reportLockTaken)
                {
                    _logger.LogDebug($"Releasing create report lock");
                    var reportLockResult = await _configurationService.ReportLockAsync(false, "");
                }

                throw;
            }
        }

        /// <summary>
        /// Recursively rewrites one node. Returns an XElement, the unchanged node, a list of nodes,
        /// or null. The caller puts the result straight into an XElement constructor, which
        /// flattens lists and ignores null, so a failing control disappears from the output while
        /// the rest of the report is still produced. Content controls are dispatched on keywords in
        /// their alias; every other element is rebuilt with its children transformed.
        /// </summary>
        async Task<object> Transform(WordprocessingDocument wordDoc, XNode node, List<ReportQueryData> reportQueryData, bool insideRepeatClause)
        {
            // Holds the query text of the control being processed so the error log at the end can
            // name it; the placeholder remains if a failure happens before a query is read.
            string currentSelector = "Error";
            try
            {
                if (node is XElement element)
                {
                    if (element.Name == w + "sdt")
                    {
                        // The check runs on the serialized element including all descendants, so
                        // any content control whose markup contains that value anywhere skips the
                        // keyword handling and is copied through the generic path at the end.
                        if (!element.ToString().Contains("w:val=\"Table of Contents\""))
                        {
                            // Content controls inside the table of contents are not processed.
                            var tag = string.Empty;
                            try
                            {
                                // The keyword is read from the alias (w:sdtPr/w:alias/@w:val), not
                                // from w:tag; a control with no alias is returned as it is,
                                // including its children.
                                var tagInfo = element.Elements(w + "sdtPr").Elements(w + "alias").Attributes(w + "val").FirstOrDefault();
                                if (tagInfo == null)
                                {
                                    _logger.LogInformation("Could not find tag information. Returning element unchanged");
                                    return element;
                                }
                                tag = tagInfo.Value;
                            }
                            catch (Exception ex)
                            {
                                _logger.LogWarning(ex, "Could not find tag information. Returning element unchanged");
                                return element;
                            }

                            // Keywords are matched case-insensitively as substrings and tested in
                            // this order, so the first branch whose keyword appears in the alias
                            // wins; an alias that matches none falls through to the generic copy.
                            if (tag.Contains("selectvalue", StringComparison.OrdinalIgnoreCase))
                            {
                                // This local r shadows the relationships namespace field. The
                                // control's text is the query, and its first run supplies the
                                // formatting for the single run that replaces the whole content
                                // control.
                                var r = element.Element(w + "sdtContent").Element(w + "r");
                                currentSelector = ReportHelpers.GetContentControlContents(element);

                                // The query table is emptied and refilled on every control because
                                // reportQueryData is not always the full set: inside a repeat
                                // block it holds only the rows of the current group, so a value
                                // query there sees just that group.
                                await _reportQueryDataService.DeleteAllAsync(Table.ReportQueryData);
                                await _reportQueryDataService.AddAsync(reportQueryData, Table.ReportQueryData);
                                var newCellValue = await _reportQueryDataService.ReadOneAsync(currentSelector, _tableNameString);

                                return new XElement(w + "r",
                                        r.Elements().Where(e => e.Name != w + "t"),
                                        new XElement(w + "t", newCellValue)
                                );
                            }


                            if (tag.Contains("repeat", StringComparison.OrdinalIgnoreCase))
                            {
                                // The repeat control relies on two child controls found by
                                // GetContentControlByTag: Content holds the block to duplicate,
                                // and SelectRepeatingData holds the query whose column decides the
                                // groups.
                                var rowContent = ReportHelpers.GetContentControlByTag(element, "Content");
                                var selectRows = ReportHelpers.GetContentControlByTag(element, "SelectRepeatingData");
                                var repeatSelect = ReportHelpers.GetContentControlContents(selectRows);
                                currentSelector = repeatSelect;

                                var repeatTable = string.Empty;
                                var columnName = ReportHelpers.GetColumnNameFromQuery(repeatSelect);

                                // Main Repeating Queries
                                await _reportQueryDataService.DeleteAllAsync(Table.ReportQueryDataFullTable);
                                // The repeat loop queries Table.ReportQueryDataFullTable, while
                                // nested controls reload Table.ReportQueryData with a group's
                                // rows, so the two data sets stay apart while the loop is still
                                // running.
                                await _reportQueryDataService.AddAsync(reportQueryData, Table.ReportQueryDataFullTable);
                                var repeatingQuery = $"SELECT * FROM {_tableNameString} WHERE {columnName}=";
                                var newContent = new List<object>();
                                var columnRepeatValues = await _reportQueryDataService.GetRepeatingWhereClauseHostAsync(repeatSelect, columnName, _tableNameString, Table.ReportQueryDataFullTable);
                                foreach (var columnRepeatValue in columnRepeatValues)
                                {
                                    // Repeating queries based on the main ones
                                    var repeatRowQuery = repeatingQuery + columnRepeatValue;
                                    // Each group value is appended to the WHERE clause exactly as
                                    // returned, with no quoting added here; for columnName Host
                                    // and value v the query is "SELECT * FROM %TABLENAME% WHERE
                                    // Host=v".
                                    var reportQueryDataResult = await _reportQueryDataService.ExecuteQueryAndReadResultAsync(repeatRowQuery, _tableNameString, Table.ReportQueryDataFullTable);

                                    // The block's children are transformed once per group, with
                                    // that group's rows as their data set; because Transform
                                    // builds new elements, the template block is reused unchanged
                                    // for the next group.
                                    var repeatRowContent = rowContent.Element(w + "sdtContent").Elements().Select(e => Transform(wordDoc, e, reportQueryDataResult, true).Result).ToList();
                                    newContent.Add(repeatRowContent);
                                };
                                // The list replaces the whole repeat control, so no
                                // content-control wrapper remains around the generated blocks;
                                // zero groups leave nothing in its place.
                                return newContent;
                            }


                            if (tag.Contains("column-based-table", StringComparison.OrdinalIgnoreCase))
                            {
                                // These counters are shared by the cell lambda below, which
                                // XElement enumerates lazily but in document order, so they step
                                // through tableData row by row.
                                int currentRowNumber = 0;
                                int currentCellNumber = 0;

                                var rowContent = ReportHelpers.GetContentControlByTag(element, "Content");
                                var selectRows = ReportHelpers.GetContentControlByTag(element, "SelectRows");
                                var repeatSelect = ReportHelpers.GetContentControlContents(selectRows);
                                currentSelector = repeatSelect;

                                // Main Repeating Queries
                                await _reportQueryDataService.DeleteAllAsync(Table.ReportQueryData);
                                await _reportQueryDataService.AddAsync(reportQueryData, Table.ReportQueryData);

                                var tableData = await _reportQueryDataService.ExecuteQueryAndReadResultAsDataTableAsync(repeatSelect, _tableNameString, Table.ReportQueryData);

                                var dtRows = tableData.AsEnumerable().ToList();

                                // The template table's first row is kept as a header, and its
                                // second row is the prototype cloned once per result row; a
                                // missing table, or one without w:tr, throws here or at the
                                // division, and the catch drops the control.
                                var table = rowContent.Descendants(w + "tbl").FirstOrDefault();
                                var numberOfRows = table.Descendants(w + "tr").Count();
                                var numberOfCells = table.Descendants(w + "tc").Count();
                                // The counts include the rows and cells of nested tables; for a
                                // header and a prototype row with 3 cells each, 6 / 2 gives 3
                                // cells per row.
                                var numberOfCellsPerRow = numberOfCells / numberOfRows;

                                var protoRow = table.Elements(w + "tr").Skip(1).FirstOrDefault();
                                var lastRow = table.Elements(w + "tr").Skip(1).FirstOrDefault();

                                return new XElement(w + "tbl",
                                    table.Elements().Where(e => e.Name != w + "tr"),
                                    table.Elements(w + "tr").FirstOrDefault(),
                                        dtRows.Select(d =>
                                            new XElement(w + "tr",
                                                    protoRow.Elements().Where(r => r.Name != w + "tc"),
                                                    protoRow.Elements(w + "tc").Select(tc =>
                                                    {
                                                        var paragraph = tc.Elements(w + "p").FirstOrDefault();
                                                        var run = paragraph.Elements(w + "r").FirstOrDefault();

                                                        // With 3 cells per row and two result rows, the
                                                        // cells read items (0,0), (0,1), (0,2), then the
                                                        // counter wraps to (1,0), and so on, so cells map to
                                                        // result columns by position.
                                                        if (currentCellNumber == numberOfCellsPerRow)
                                                        {
                                                            currentRowNumber++;
                                                            currentCellNumber = 0;
                                                        }

                                                        // Each cell keeps its own properties and the
                                                        // properties of its first paragraph and first run,
                                                        // but all its paragraphs are replaced by one
                                                        // paragraph holding the value; a prototype cell
                                                        // without a paragraph or run throws and the control
                                                        // is dropped.
                                                        var result = new XElement(w + "tc",
                                                            tc.Elements().Where(z => z.Name != w + "p"),
                                                            new XElement(w + "p",
                                                                paragraph.Elements().Where(z1 => z1.Name != w + "r"),
                                                                     new XElement(w + "r",
                                                                        run.Elements().Where(z2 => z2.Name != w + "t"),
                                                                        new XElement(w + "t", tableData.Rows[currentRowNumber].ItemArray[currentCellNumber])
                                                                    )
                                                                )
                                                        );
                                                        currentCellNumber++;
                                                        return result;
                                                    })
                                                )
                                        ));
                            }

                            // Unlike the column-based table, the whole template table is repeated:
                            // one filled copy per result row, stacked one after another.
                            if (tag.Contains("multicell-based-table", StringComparison.OrdinalIgnoreCase))
                            {
                                var rowContent = ReportHelpers.GetContentControlByTag(element, "Content");
                                var selectRows = ReportHelpers.GetContentControlByTag(element, "SelectRows");
                                var repeatSelect = ReportHelpers.GetContentControlContents(selectRows);
                                currentSelector = repeatSelect;

                                // Main Repeating Queries
                                await _reportQueryDataService.DeleteAllAsync(Table.ReportQueryData);
                                await _reportQueryDataService.AddAsync(reportQueryData, Table.ReportQueryData);

                                DataTable tableData = await _reportQueryDataService.ExecuteQueryAndReadResultAsDataTableAsync(repeatSelect, _tableNameString, Table.ReportQueryData);

                                var dtRows = tableData.AsEnumerable().ToList();

                                var result = new List<object>();
                                foreach (var dr in dtRows)
                                {
                                    // Values are converted to strings in the query's column order,
                                    // which is also the order in which they are written into the
                                    // table copy.
                                    var datacolumns = new List<string>();
                                    foreach (DataColumn dc in tableData.Columns)
                                    {
                                        datacolumns.Add(dr[dc].ToString());
                                    }

                                    // Constructing a new XElement from the template table makes a
                                    // deep copy, so the template stays untouched for the next
                                    // result row.
                                    var slaveTableElement = new XElement(rowContent.Descendants(w + "tbl").FirstOrDefault());

                                    var numberOfCells = 0;
                                    var cellPosition = 0;
                                    var rowNumber = 0;
                                    foreach (XElement rowElement in slaveTableElement.Elements(w + "tr"))
                                    {
                                        // Cells are visited in document order across all rows,
                                        // nested tables included, and only cells whose first
                                        // paragraph has a run take a value; for values [a, b, c]
                                        // and a 2x2 template whose second cell has no run, the
                                        // cells receive a, nothing, b, c.
                                        foreach (XElement cellElement in rowElement.Descendants(w + "tc"))
                                        {
                                            // A cell with no w:p throws here, outside the inner
                                            // try, so the whole control is dropped by the outer
                                            // catch.
                                            XElement run = cellElement.Element(w + "p").Element(w + "r");

                                            try
                                            {
                                                if (run != null)
                                                {
                                                    XElement t = run.Element(w + "t");

                                                    // When there are more runs than values, the index
                                                    // throws for the extra cells; the catch logs it and
                                                    // leaves that cell's template text, and the loop
                                                    // continues with the next cell.
                                                    ReportHelpers.FormatTextForXml(run, t, datacolumns[numberOfCells]);

                                                    numberOfCells++;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                _logger.LogWarning(ex, "Could not fill a cell of the multicell based table from query: " + currentSelector);
                                            }
                                            cellPosition++;
                                        }

                                        rowNumber++;
                                    }

                                    result.Add(slaveTableElement);

                                    // The extra paragraph keeps consecutive table copies apart in
                                    // the document instead of placing them directly against each
                                    // other.
                                    if (InsertNewLineAfterMultiCellTable)
                                    {
                                        result.Add(new XElement(w + "p", new XElement(w + "r", new XElement(w + "t", Environment.NewLine))));
                                    }


                                }

                                return result;
                            }


                            // Pie chart
                            if (tag.Contains("pie-chart", StringComparison.OrdinalIgnoreCase))
                            {
                                var rowContent = ReportHelpers.GetContentControlByTag(element, "Content");
                                var selectRows = ReportHelpers.GetContentControlByTag(element, "SelectRows");
                                var repeatSelect = ReportHelpers.GetContentControlContents(selectRows);
                                currentSelector = repeatSelect;

                                // Main Repeating Queries
                                await _reportQueryDataService.DeleteAllAsync(Table.ReportQueryData);
                                await _reportQueryDataService.AddAsync(reportQueryData, Table.ReportQueryData);

                                var tableData = await _reportQueryDataService.ExecuteQueryAndReadResultAsDataTableAsync(repeatSelect, _tableNameString, Table.ReportQueryData);

                                var dbRows = tableData.AsEnumerable().ToList();

                                // Column names become the chart categories and each result row
                                // becomes one array of values; for columns Critical and High with
                                // one row holding 3 and 5, the categories are [Critical, High] and
                                // the values [[3, 5]].
                                var categories = new List<string>();
                                foreach (DataColumn column in tableData.Columns)
                                {
                                    categories.Add(column.ColumnName);
                                }

                                var categoryNames = categories.ToArray();
                                var values = new List<double[]>();
                                foreach (DataRow dbRow in dbRows)
                                {
                                    var rowValues = new List<double>();
                                    foreach (DataColumn dbColumn in tableData.Columns)
                                    {
                                        rowValues.Add(Convert.ToDouble(dbRow[dbColumn].ToString()));
                                    }
                                    values.Add(rowValues.ToArray());
                                }

                                // The chart relationship id is taken from the Content block;
                                // without a chart reference the data is computed but no chart part
                                // is changed.
                                var chartRelationId = (string)rowContent.Descendants(C.chart).Attributes(R.id).FirstOrDefault();
                                if (chartRelationId != null)
                                {
                                    var chartPart = (ChartPart)wordDoc.MainDocumentPart.GetPartById(chartRelationId);


                                    // The chart's own title is reused as the single series name.
                                    var seriesName = ReportHelpers.GetChartTitle(chartPart);

                                    ChartData data = new ChartData()
                                    {
                                        SeriesNames = new string[] { seriesName },
                                        CategoryNames = categoryNames,
                                        Values = values.ToArray()
                                    };

                                    ChartUpdater.UpdateChart(chartPart, data);
                                }
                                // Returns the first child of the Content block that holds a
                                // drawing, and that element replaces the whole control; the chart
                                // data itself lives in the chart part updated above. If no child
                                // has a drawing, null is returned and the control vanishes.
                                return rowContent.Element(w + "sdtContent").Elements().FirstOrDefault(e => e.DescendantsAndSelf(w + "drawing").Any());
                            }

                            // Bar chart
                            if (tag.Contains("bar-chart", StringComparison.OrdinalIgnoreCase))
                            {
                                var rowContent = ReportHelpers.GetContentControlByTag(element, "Content");
                                var selectRows = ReportHelpers.GetContentControlByTag(element, "SelectRows");
                                var repeatSelect = ReportHelpers.GetContentControlContents(selectRows);
                                currentSelector = repeatSelect;

                                // Main Repeating Queries
                                await _reportQueryDataService.DeleteAllAsync(Table.ReportQueryData);
                                await _reportQueryDataService.AddAsync(reportQueryData, Table.ReportQueryData);

                                var tableData = await _reportQueryDataService.ExecuteQueryAndReadResultAsDataTableAsync(repeatSelect, _tableNameString, Table.ReportQueryData);

                                var dbRows = tableData.AsEnumerable().ToList();

                                // Unlike the pie chart, each column becomes a series, and the
                                // chart title becomes the single category.
                                var seriesNames = new List<string>();
                                foreach (DataColumn column in tableData.Columns)
                                {
                                    seriesNames.Add(column.ColumnName);
                                }

                                var series = seriesNames.ToArray();
                                var values = new double[tableData.Columns.Count][];

                                foreach (DataRow dbRow in dbRows)
                                {
                                    var rowValues = new List<double>();
                                    foreach (DataColumn dbColumn in tableData.Columns)
                                    {
                                        rowValues.Add(Convert.ToDouble(dbRow[dbColumn].ToString()));

                                        // Change first dimension to last: each column is a series with a value for each row
                                        values[dbColumn.Ordinal] = [.. values[dbColumn.Ordinal] ?? [], Convert.ToDouble(dbRow[dbColumn].ToString())];
                                    }


                                }

                                var chartRelationId = (string)rowContent.Descendants(C.chart).Attributes(R.id).FirstOrDefault();
                                if (chartRelationId != null)
                                {
                                    var chartPart = (ChartPart)wordDoc.MainDocumentPart.GetPartById(chartRelationId);
                                    var title = ReportHelpers.GetChartTitle(chartPart);

                                    ChartData data = new ChartData()
                                    {
                                        SeriesNames = series,
                                        CategoryNames = new string[] { title },
                                        CategoryDataType = ChartDataType.String,
                                        Values = values
                                    };

                                    ChartUpdater.UpdateChart(chartPart, data);
                                }



                                // As with the pie chart, the element holding the drawing replaces
                                // the control, and null, when no child has a drawing, removes it.
                                return rowContent.Element(w + "sdtContent").Elements().FirstOrDefault(e => e.DescendantsAndSelf(w + "drawing").Any());
                            }
                        }
                    }

                    // Generic path: the element is rebuilt with its name and attributes, and each
                    // child is transformed with the same data set; .Result waits for each child,
                    // so children are processed one at a time, in order.
                    return new XElement(element.Name,
                        element.Attributes(),
                        element.Nodes().Select(n => Transform(wordDoc, n, reportQueryData, insideRepeatClause).Result)
                    );

                }
                // Text, comments and other non-element nodes are returned as they are.
                return node;
            }
            catch (Exception ex)
            {
                // Returning null instead of rethrowing lets the caller's XElement constructor skip
                // this node, so one failing query removes only its own control; at the root, null
                // is what CreateReportAsync receives.
                _logger.LogError(ex, "Error while creating report. Error occured running query: " + currentSelector);
                return null;
            }
        }

    }
}
