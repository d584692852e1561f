/*
 * Manages template records through Entity Framework Core and AutoMapper, and converts Word
 * templates by rewriting the SQL held in their content controls. The record side covers paged and
 * single reads, add, update and delete, setting or removing an image or template file under a web
 * root, and per-user favorites. Conversion copies the bytes into a memory stream and opens it with
 * the Open XML SDK. For each top-level body element it runs five recursive passes in a fixed
 * order: alias and tag renaming, template-info removal, query text merging, column renaming and
 * severity sort reversal. The last four pass a parentName down the tree through GetParentName, so
 * a text node knows which recognised control encloses it.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EFCore.BulkExtensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using FenveTix;
using FenveTix.Entities;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ServiceLayer.Services
{
    public partial class TemplateService : ITemplateService
    {
        /// <summary>
        /// Every method shares this one context, and each writing method ends with its own
        /// SaveChangesAsync call, so each call saves its changes on its own.
        /// </summary>
        private readonly DataContext _dataContext;
        private readonly IMapper _mapper;
        private readonly ILogger<TemplateService> _logger;

        public TemplateService(DataContext dataContext, IMapper mapper, ILogger<TemplateService> logger)
        {
            _dataContext = dataContext;
            _mapper = mapper;
            _logger = logger;
        }

        /// <summary>
        /// Sorting comes before Skip and Take, so each page is cut from the sorted set. ProjectTo
        /// builds the DTO mapping into the query, so only mapped columns are read.
        /// </summary>
        public async Task<List<TemplateDto>> GetAsync(PaginationAndSortingParameters paginationAndSortingParameters)
        {
            return await _dataContext.Templates
                .Select(x => x)
                .SortColumns(paginationAndSortingParameters.SortColumn, paginationAndSortingParameters.SortDirection)
                .Skip(paginationAndSortingParameters.Skip)
                .Take(paginationAndSortingParameters.PageSize)
                .ProjectTo<TemplateDto>(_mapper.ConfigurationProvider)
                .ToListAsync();
        }
        /// <summary>
        /// Returns null when no template has this id, because FirstOrDefaultAsync yields the
        /// default value.
        /// </summary>
        public async Task<TemplateDto> GetAsync(int id)
        {
            return await _dataContext.Templates
                .Where(x => x.Id == id)
                .ProjectTo<TemplateDto>(_mapper.ConfigurationProvider)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Created gets only the date, at midnight, while Updated gets the full local time. The Id
        /// returned is the key that SaveChangesAsync fills in on the tracked entity.
        /// </summary>
        public async Task<int> AddAsync(TemplateDto dto)
        {
            Template c = new ();
            _mapper.Map(dto, c);
            c.Updated = DateTime.Now;
            c.Created = DateTime.Today;
            await _dataContext.Templates.AddAsync(c);
            await _dataContext.SaveChangesAsync();
            return c.Id;
        }

        /// <summary>
        /// FirstAsync throws when no template has the DTO's id. Created is read before mapping and
        /// written back after, so the DTO cannot change the creation date. The result is the row
        /// count from SaveChangesAsync.
        /// </summary>
        public async Task<int> UpdateAsync(TemplateDto dto)
        {
            Template c = await _dataContext.Templates.Where(x => x.Id == dto.Id).FirstAsync();
            var created = c.Created;
            _mapper.Map(dto, c);
            c.Updated = DateTime.Now;
            c.Created = created;
            _dataContext.Templates.Update(c);
            return await _dataContext.SaveChangesAsync();
        }

        /// <summary>
        /// Returns true after removing the record, and false when no record has the DTO's id.
        /// </summary>
        public async Task<bool> DeleteAsync(TemplateDto dto)
        {
            Template c = await _dataContext.Templates.Where(x => x.Id == dto.Id).FirstOrDefaultAsync();
            _mapper.Map(dto, c);
            if (c != null)
            {
                _dataContext.Templates.Remove(c);
                await _dataContext.SaveChangesAsync();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Stores the name on the record and stamps Updated. The result is always 0, not the saved
        /// row count.
        /// </summary>
        public async Task<int> SetImageUrlAsync(int id, string ImageName)
        {
            Template c = await _dataContext.Templates.Where(x => x.Id == id).FirstOrDefaultAsync();
            c.ImageName = ImageName;
            c.Updated = DateTime.Now;
            await _dataContext.SaveChangesAsync();
            return 0;
        }

        /// <summary>
        /// Stores the name on the record and stamps Updated. As with the image setter, the result
        /// is always 0.
        /// </summary>
        public async Task<int> SetTemplateFileNameAsync(int id, string fileName)
        {
            Template c = await _dataContext.Templates.Where(x => x.Id == id).FirstOrDefaultAsync();
            c.TemplateFileName = fileName;
            c.Updated = DateTime.Now;
            await _dataContext.SaveChangesAsync();
            return 0;
        }
        /// <summary>
        /// Builds a stored name from an uploaded one. Example: "report v1.docx" gives ext ".docx"
        /// and str "report v1". The space becomes "_", giving "report_v1", and the result is
        /// "report_v1_" followed by a 14-digit timestamp and ".docx".
        /// </summary>
        public string GenerateFileName(string currentFileName)
        {
            var ext = Path.GetExtension(currentFileName);
            var str = Path.GetFileNameWithoutExtension(currentFileName);
            // The invalid file-name characters, plus space and dot, are all turned into
            // underscores. Because dots go too, only the extension taken above keeps a dot.
            var blackList = new String(Path.GetInvalidFileNameChars()) + " .";
            foreach (var ch in blackList)
            {
                str = str.Replace(ch, '_');
            }
            // Collapses runs of underscores left by adjacent replaced characters. Example: "a..b
            // c" becomes "a__b_c" and then "a_b_c".
            str = Regex.Replace(str, "_+", "_");

            // No dots remain in str, so GetFileNameWithoutExtension returns it unchanged. The
            // timestamp has one-second resolution.
            return Path.GetFileNameWithoutExtension(str) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ext;
        }

        /// <summary>
        /// Reads the whole file into memory from webroot joined with the stored name. This needs a
        /// record with this id and a TemplateFileName set.
        /// </summary>
        public async Task<byte[]> GetTemplateFileAsync(int id, string webroot)
        {
            Template c = await _dataContext.Templates.Where(x => x.Id == id).FirstOrDefaultAsync();
            var file = Path.Combine(webroot, c.TemplateFileName);
            return File.ReadAllBytes(file);
        }

        /// <summary>
        /// Deletes the file only if it exists. The stored name is cleared and Updated stamped even
        /// when the file was already gone, and the saved row count is returned.
        /// </summary>
        public async Task<int> DeleteTemplateFileAsync(int id, string webroot)
        {
            Template c = await _dataContext.Templates.Where(x => x.Id == id).FirstOrDefaultAsync();
            var file = Path.Combine(webroot, c.TemplateFileName);
            if (File.Exists(file))
                File.Delete(file);

            c.TemplateFileName = string.Empty;
            c.Updated = DateTime.Now;
            return await _dataContext.SaveChangesAsync();
        }

        /// <summary>
        /// Same as the template file read, but uses the stored ImageName.
        /// </summary>
        public async Task<byte[]> GetImageFileAsync(int id, string webroot)
        {
            Template c = await _dataContext.Templates.Where(x => x.Id == id).FirstOrDefaultAsync();
            var file = Path.Combine(webroot, c.ImageName);
            return File.ReadAllBytes(file);
        }

        /// <summary>
        /// Deletes the image file if present, then clears ImageName and stamps Updated in either
        /// case.
        /// </summary>
        public async Task<int> DeleteTemplateImageAsync(int id, string webroot)
        {
            Template c = await _dataContext.Templates.Where(x => x.Id == id).FirstOrDefaultAsync();
            var file = Path.Combine(webroot, c.ImageName);
            if (File.Exists(file))
                File.Delete(file);

            c.ImageName = string.Empty;
            c.Updated = DateTime.Now;
            return await _dataContext.SaveChangesAsync();
        }
        /// <summary>
        /// The template is loaded with MadeFavoriteByUsers included, so Add and Remove act on a
        /// loaded collection and EF Core records the join-row change on save. SingleAsync throws
        /// when no template, or more than one, has the id. The result is true on success, and any
        /// exception is rethrown unchanged.
        /// </summary>
        public async Task<bool> AddRemoveFavoriteAsync(bool addToFavorite, int templateId, string userId)
        {
            try
            {
                ApplicationUser? user = await _dataContext.Users.Include(x => x.FavoriteImporters).Where(x => x.Id == userId).FirstOrDefaultAsync();
                Template template = await _dataContext.Templates.Include(x => x.MadeFavoriteByUsers).Where(x => x.Id == templateId).SingleAsync();
                if (addToFavorite)
                {
                    template.MadeFavoriteByUsers.Add(user);
                }
                else
                {
                    template.MadeFavoriteByUsers.Remove(user);
                }
                await _dataContext.SaveChangesAsync();
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Filters through the many-to-many navigation, so only ids of templates this user has
        /// favorited come back. The list is empty when there are none.
        /// </summary>
        public async Task<List<int>> GetFavoriteIdsAsync(string userId)
        {
            return await _dataContext.Templates
                .Where(x => x.MadeFavoriteByUsers.Any(u => u.Id == userId))
                .Select(x => x.Id)
                .ToListAsync();
        }
        /// <summary>
        /// Any failure is logged with its message and then rethrown, including the
        /// unsupported-field exceptions raised while renaming columns. The caller therefore gets
        /// either a fully converted template or an exception.
        /// </summary>
        public async Task<byte[]> ConvertMeldeVexScanReportAssistantTemplate(byte[] templateByteArray)
        {
            try
            {
                _logger.LogDebug("Convertering MeldeVex Scan Report Assistant template");
                using (MemoryStream stream = new MemoryStream())
                {
                    //copy the template to a stream from which we can read and write.
                    stream.Write(templateByteArray, 0, templateByteArray.Length);
                    // Opened for editing on the expandable stream. Disposing the document at the
                    // end of this block writes the edited parts back into the stream, which is why
                    // ToArray is called only after it closes.
                    using (var doc = WordprocessingDocument.Open(stream, true))
                    {
                        // ToList takes a snapshot of the body's children, because the
                        // template-info pass can detach elements while this loop runs.
                        foreach (OpenXmlElement element in doc.MainDocumentPart.Document.Body.Elements().ToList())
                        {
                            // Runs on the whole element before any pass works out parent names
                            // from it.
                            RenameAliasAndTag(element);

                            //Remove the TemplateInfo element and its children
                            var parentName = "Top";
                            // Each pass starts from "Top", which matches no name in GetParentName.
                            // Text outside any recognised control keeps "Top" and is never edited.
                            RemoveTemplateInfoElement(element, parentName);

                            //remove the SdtContentBlock and detype it
                            MergeTextElements(element, parentName);

                            // Runs after merging, so inside query controls the words it scans sit
                            // in one Text node and are not split across runs.
                            RenameSqlQueryClauses(element, parentName);

                            // Runs last, so it sees the query text after normalising and renaming.
                            ReverseOrderBySeverityNumber(element, parentName);
                        }
                    }

                    return stream.ToArray();
                }
            }
            catch (Exception ex)
            {
                var logMessage = $"Error while converting MeldeVex Scan Report Assistant template. Error: {ex.Message}";
                _logger.LogError(ex, logMessage);
                throw;
            }
        }

        #region Private Methods

        /// <summary>
        /// Edits only Text nodes under the selectrepeatingdata, selectrows or selectvalue controls.
        /// For each "order by" found, the clause runs to the first ")" or "limit", whichever comes
        /// first, or else to the end of the text. That span goes to
        /// ChangeSortOrderForSeverityNumber. Example: "order by severitynumber limit 5" has limit
        /// at 24, so "order by severitynumber " is reversed and the result is "order by
        /// SeverityNumber DESC limit 5".
        /// </summary>
        private void ReverseOrderBySeverityNumber(OpenXmlElement element, string parentName)
        {
            var name = CheckForAliasInChildElements(element);
            parentName = GetParentName(parentName, name);
            if (parentName.Equals("selectrepeatingdata", StringComparison.OrdinalIgnoreCase)
                || parentName.Equals("selectrows", StringComparison.OrdinalIgnoreCase)
                || parentName.Equals("selectvalue", StringComparison.OrdinalIgnoreCase))
            {
                if (element.GetType() == typeof(Text))
                {
                    var text = ((Text)element);
                    var indexOfOrderBy = 0;
                    var next = 0;
                    // next moves past the keyword just found, so each search starts after it. The
                    // loop ends once IndexOf finds no further "order by".
                    while (indexOfOrderBy > -1)
                    {
                        indexOfOrderBy = text.Text.IndexOf("order by", next, StringComparison.OrdinalIgnoreCase);
                        if (indexOfOrderBy > -1)
                        {
                            var updatedOrderByClause = text.Text.Substring(indexOfOrderBy);
                            next = indexOfOrderBy + "order by".Length;
                            int posLimit = updatedOrderByClause.IndexOf("limit", StringComparison.OrdinalIgnoreCase);

                            //Not all order by clause has to have limit clause
                            int posParenthesis = updatedOrderByClause.IndexOf(")", StringComparison.OrdinalIgnoreCase);
                            // With neither terminator, the clause is the rest of the text. Replace
                            // swaps it wherever it occurs, ignoring case.
                            if (posLimit == -1 && posParenthesis == -1)
                            {
                                var reversedOrderByClause = ChangeSortOrderForSeverityNumber(updatedOrderByClause);
                                text.Text = text.Text.Replace(updatedOrderByClause, reversedOrderByClause, StringComparison.OrdinalIgnoreCase);
                            }
                            else if (posParenthesis > 0 && (posLimit == -1 || posParenthesis < posLimit))
                            {
                                // The span before ")" is rewritten and the text from ")" onward is
                                // kept, so a subquery keeps its closing parenthesis.
                                var reversedOrderByClause = ChangeSortOrderForSeverityNumber(updatedOrderByClause.Substring(0, posParenthesis));
                                //A ")" character exists and the position of it appears before the position of "limit" character
                                text.Text = text.Text.Substring(0, indexOfOrderBy) + reversedOrderByClause + text.Text.Substring(indexOfOrderBy + posParenthesis);
                            }
                            else if (posLimit > 0 && (posParenthesis == -1 || posLimit < posParenthesis))
                            {
                                // The span before "limit" is rewritten and the limit clause is
                                // kept as it was.
                                var reversedOrderByClause = ChangeSortOrderForSeverityNumber(updatedOrderByClause.Substring(0, posLimit));
                                //A "Limit" character exists and the position of it appears before the position of ")" character
                                text.Text = text.Text.Substring(0, indexOfOrderBy) + reversedOrderByClause + text.Text.Substring(indexOfOrderBy + posLimit);
                            }
                        }
                    }
                }
            }
            // Children inherit the parentName worked out here, so every descendant of a query
            // control is visited with that name unless a nested recognised control replaces it.
            foreach (OpenXmlElement childElement in element.ChildElements)
            {
                ReverseOrderBySeverityNumber(childElement, parentName);
            }
        }

        /// <summary>
        /// Splits each query Text on comma, space and parentheses and maps known source column
        /// names to new names. The text is rebuilt by appending, after each word, the character
        /// that followed it in the source. Placeholders shield "','" and "' '" from the split and
        /// are restored at the end. Listed fields with no replacement throw, which stops the whole
        /// conversion.
        /// </summary>
        private void RenameSqlQueryClauses(OpenXmlElement element, string parentName)
        {
            var name = CheckForAliasInChildElements(element);
            parentName = GetParentName(parentName, name);
            if (parentName.Equals("selectrepeatingdata", StringComparison.OrdinalIgnoreCase)
                || parentName.Equals("selectrows", StringComparison.OrdinalIgnoreCase)
                || parentName.Equals("selectvalue", StringComparison.OrdinalIgnoreCase))
            {
                if (element.GetType() == typeof(Text))
                {
                    Text text = ((Text)element);
                    var delimiters = new char[] { ',', ' ', ')', '(' };

                    //avoid splitting on multi-word string literals e.g. pluginid in ('22964','24260','10785')
                    text.Text = text.Text.Replace("','", "###!!!");

                    //normalize white-space
                    text.Text = Regex.Replace(text.Text, @"\s+", " ").Trim();

                    //avoid splitting on multi-word string literals e.g. like '*Microsoft * .j* script%';
                    text.Text = text.Text.Replace("' '", "#@$!!!");

                    //Split each word in the SQL query with a delimiters
                    var words = text.Text.Split(delimiters);

                    // The output is built fresh here. The source text is only read to find where
                    // each word ends and which delimiter follows it.
                    StringBuilder sbWords = new StringBuilder();
                    //lastIndex is the position of the last character of the previous word, so a word starts at lastIndex + 2,
                    //after its delimiter; the first word starts at 0
                    var lastIndex = -2;

                    // Example: "select name, type from querytable" splits into select, name, an
                    // empty word, type, from and querytable. The empty word comes from the comma
                    // followed by a space. Each word is mapped and gets its following character,
                    // giving "select IssueName, IssueType from %TABLENAME%". The last word gets
                    // nothing because it ends the text.
                    for (int i = 0; i < words.Length; i++)
                    {
                        // Words match whole after lower-casing, so "NAME" maps too.
                        // "products.name" stays one word and is not renamed, since a dot is not a
                        // delimiter.
                        switch (words[i].ToLower())
                        {
                            case "querytable":
                                sbWords.Append("%TABLENAME%");
                                break;
                            case "service":
                                sbWords.Append("ServiceName");
                                break;
                            case "cvssvector":
                                sbWords.Append("Cvss2Vector");
                                break;
                            case "cvsstemporalvector":
                                sbWords.Append("Cvss2TemporalVector");
                                break;
                            case "type":
                                sbWords.Append("IssueType");
                                break;
                            case "name":
                                sbWords.Append("IssueName");
                                break;
                            case "cvssbasescore":
                                sbWords.Append("Cvss2BaseScore");
                                break;
                            case "cve_numbers":
                                sbWords.Append("CveNumbers");
                                break;
                            case "bid_numbers":
                                sbWords.Append("BidNumbers");
                                break;
                            case "osvdb_numbers":
                                sbWords.Append("OsvdbNumbers");
                                break;
                            case "sourcetool":
                                sbWords.Append("ScanTool");
                                break;
                            case "exploit_available":
                                sbWords.Append("ExploitAvailable");
                                break;
                            case "exploited_by_nessus":
                                sbWords.Append("ExploitedByNessus");
                                break;
                            case "exploited_by_malware":
                                sbWords.Append("ExploitedByMalware");
                                break;
                            case "exploit_framework_core":
                                sbWords.Append("ExploitFrameworkCore");
                                break;
                            case "exploit_framework_metasploit":
                                sbWords.Append("ExploitFrameworkMetasploit");
                                break;
                            case "exploitability_ease":
                                sbWords.Append("ExploitabilityEase");
                                break;
                            case "metasploit_name":
                                sbWords.Append("MetasploitName");
                                break;
                            case "cvss_temporal_score":
                                sbWords.Append("Cvss2TemporalScore");
                                break;
                            case "cvss3_temporal_score":
                                sbWords.Append("Cvss3TemporalScore");
                                break;
                            case "see_also":
                                sbWords.Append("MoreInformation");
                                break;
                            case "plugin_output":
                                sbWords.Append("PluginOutput");
                                break;
                            case "exploit_framework_canvas":
                                sbWords.Append("ExploitFrameworkCanvas");
                                break;
                            case "canvas_package":
                                sbWords.Append("CanvasPackage");
                                break;
                            case "compliance_info":
                                sbWords.Append("ComplianceInfo");
                                break;
                            case "compliance_result":
                                sbWords.Append("ComplianceResult");
                                break;
                            case "compliance_actual_value":
                                sbWords.Append("ComplianceActualValue");
                                break;
                            case "compliance_check_id":
                                sbWords.Append("ComplianceCheckId");
                                break;
                            case "compliance_audit_file":
                                sbWords.Append("ComplianceAuditFile");
                                break;
                            case "compliance_check_name":
                                sbWords.Append("ComplianceCheckName");
                                break;
                            case "compliance_policy_value":
                                sbWords.Append("CompliancePolicyValue");
                                break;
                            case "compliance_solution":
                                sbWords.Append("ComplianceSolution");
                                break;
                            case "compliance_reference":
                                sbWords.Append("ComplianceReference");
                                break;
                            case "compliance_see_also":
                                sbWords.Append("ComplianceMoreInformation");
                                break;

                            // Throw an exception if templates use fields that we don't have replacements columns for these field.
                            case "merge_history":
                                // These throws leave the conversion method after it logs them, so
                                // one unsupported field fails the whole template.
                                throw new Exception("Field merge_history is not supported in MeldeVex Portal");
                            case "vulnerability_fixed":
                                throw new Exception("Field vulnerability_fixed is not supported in MeldeVex Portal");
                            case "vulnerability_fixed_date":
                                throw new Exception("Field vulnerability_fixed_date is not supported in MeldeVex Portal");
                            case "sourcepath":
                                throw new Exception("Field SourcePath is not supported in MeldeVex Portal");
                            case "scanstarted":
                                throw new Exception("Field ScanStarted is not supported in MeldeVex Portal");
                            case "scanstartediso":
                                throw new Exception("Field ScanStartedIso is not supported in MeldeVex Portal");
                            case "scanended":
                                throw new Exception("Field ScanEnded is not supported in MeldeVex Portal");
                            case "scanendediso":
                                throw new Exception("Field ScanEndedIso is not supported in MeldeVex Portal");
                            case "reportname":
                                throw new Exception("Field ReportName is not supported in MeldeVex Portal");
                            default:
                                // Unlisted words, including empty ones between adjacent
                                // delimiters, are copied as they are.
                                sbWords.Append(words[i]);
                                break;
                        }

                        //determine word start position
                        if (string.IsNullOrEmpty(words[i]))
                        {
                            // An empty word stands for a second delimiter straight after the
                            // previous one, so the position moves by one to point at it.
                            lastIndex += 1;
                            //Next position and append a delimiter in the same position as the white space found
                        }
                        else
                        {
                            // Searching past the previous word and its delimiter means a repeated
                            // word, as in "name name", is found at its second occurrence and not
                            // its first.
                            lastIndex = text.Text.IndexOf(words[i], lastIndex + 2) + words[i].Length - 1;
                        }
                        //determine if we are at the end of the string and add delimiter
                        //we are appending the character immediately after the word end (one before the delimiter)
                        if (lastIndex + 1 < text.Text.Length)
                        {
                            // The character after a word is always a delimiter, since the split
                            // ended the word there.
                            var delimiter = text.Text[lastIndex + 1];
                            sbWords.Append(delimiter);
                        }
                    }

                    // Placeholders are restored on the built text after renaming, so quoted lists
                    // and quoted spaces return intact.
                    sbWords.Replace("###!!!", "','");
                    sbWords.Replace("#@$!!!", "' '");
                    var updatedText = sbWords.ToString();
                    // The Text now holds the renamed query, with every whitespace run, line breaks
                    // included, reduced to one space.
                    text.Text = updatedText;
                }
            }

            foreach (OpenXmlElement childElement in element.ChildElements)
            {
                RenameSqlQueryClauses(childElement, parentName);
            }
        }

        /// <summary>
        /// An element takes its own name when that name is one of the listed control names, and
        /// otherwise inherits the name passed down. Example: text under a selectrows control nested
        /// in a repeat control resolves to selectrows. A control with an unlisted name passes
        /// selectrows on unchanged.
        /// </summary>
        private string GetParentName(string currentParentName, string name)
        {
            //Identify the proper name to use for parentName to handle all child elements and grandchild elements properly. 
            var parentName = string.Empty;
            if (name.Equals("selectrepeatingdata", StringComparison.OrdinalIgnoreCase)
                 || name.Equals("selectrows", StringComparison.OrdinalIgnoreCase)
                 || name.Equals("selectvalue", StringComparison.OrdinalIgnoreCase)
                 || name.Equals("repeat", StringComparison.OrdinalIgnoreCase)
                 || name.Equals("column-based-table", StringComparison.OrdinalIgnoreCase)
                 || name.Equals("multicell-based-table", StringComparison.OrdinalIgnoreCase)
                 || name.Equals("bar-chart", StringComparison.OrdinalIgnoreCase)
                 || name.Equals("pie-chart", StringComparison.OrdinalIgnoreCase)
                 || name.Equals("content", StringComparison.OrdinalIgnoreCase)
                 || name.Equals("templateinfo", StringComparison.OrdinalIgnoreCase))//Remove the TemplateInfo element and its children
            {
                parentName = name;
            }
            else
            {
                parentName = currentParentName;
            }
            return parentName;
        }

        /// <summary>
        /// Inside query controls, joins all descendant Text values of a content block or content
        /// run and replaces the children with one Text, so the later passes see a single string. A
        /// block is rebuilt as one paragraph holding one run, and run content as one run. An
        /// element with a nested SdtContentBlock is left for the recursion to handle at the inner
        /// block.
        /// </summary>
        private void MergeTextElements(OpenXmlElement element, string parentName)
        {
            var name = CheckForAliasInChildElements(element);
            parentName = GetParentName(parentName, name);

            var processed = false;
            if (parentName.Equals("selectrepeatingdata", StringComparison.OrdinalIgnoreCase)
                || parentName.Equals("selectrows", StringComparison.OrdinalIgnoreCase)
                || parentName.Equals("selectvalue", StringComparison.OrdinalIgnoreCase))
            {
                //Handle content block.
                if (element.GetType() == typeof(SdtContentBlock))
                {
                    //Removes a content block that contains paragraphs from the SQL Query field to a paragraph content
                    //SqlQuery might contain <w:p> of the data query. This causes the markup error for some readers
                    //This code only merges multi paragraphs within a single word element but
                    //not paragraphs with multi-level(a paragraph nested inside another paragraph) SQL Query field
                    //for a query such as 
                    //SELECT QueryTable FROM products
                    //		WHERE products.productname like '*%'	
                    //		or products.productname like '*|*'	
                    //		or products.productname like '*.j* script%';
                    //needs a special manual handling.
                    var childs = element.Descendants<SdtContentBlock>();
                    // Only innermost blocks are flattened. An outer block holding another block is
                    // skipped, so its nested controls are not collapsed into plain text.
                    if (childs is null || !childs.Any())
                    {
                        processed = false;
                        // Text from separate paragraphs and runs is joined in document order with
                        // no separator between the pieces.
                        var texts = element.Descendants<Text>();
                        var sb = new StringBuilder();
                        foreach (var child in texts)
                        {
                            sb.Append(child.Text);
                        }
                        //Remove all existing contents under a sql query 
                        element.RemoveAllChildren();
                        // The single paragraph keeps the block well formed, since a content block
                        // holds block-level elements rather than bare runs.
                        var p = new Paragraph();
                        var r = new Run();
                        r.AppendChild(new Text(sb.ToString()));
                        p.AddChild(r, true);
                        element.AppendChild(p);
                    }
                }
                else if (element.GetType() == typeof(SdtContentRun))
                {
                    var childs = element.Descendants<SdtContentBlock>();
                    if (childs is null || !childs.Any())
                    {
                        // Sets the flag so the shared code below rebuilds run-level content as a
                        // single run, with no paragraph.
                        processed = true;
                    }
                }
                if (processed)
                {
                    var texts = element.Descendants<Text>();
                    var sb = new StringBuilder();
                    foreach (var child in texts)
                    {
                        sb.Append(child.Text);
                    }
                    //Remove all existing contents under a sql query 
                    element.RemoveAllChildren();
                    {
                        //Revert to the original structure
                        var r = new Run();
                        r.AppendChild(new Text(sb.ToString()));
                        element.AppendChild(r);
                    }
                }
            }
            // ChildElements is read after any rebuild, so the recursion walks the new paragraph,
            // run and text.
            foreach (OpenXmlElement childElement in element.ChildElements)
            {
                MergeTextElements(childElement, parentName);
            }
        }

        /// <summary>
        /// Removes every element whose resolved name is templateinfo. Once parentName becomes
        /// templateinfo, all descendants keep it, so the whole control goes. ToList takes a
        /// snapshot of the children before recursing, so removals do not disturb the loop.
        /// </summary>
        private void RemoveTemplateInfoElement(OpenXmlElement element, string parentName)
        {
            var name = CheckForAliasInChildElements(element);
            parentName = GetParentName(parentName, name);

            if (parentName.Equals("templateinfo", StringComparison.OrdinalIgnoreCase))//Remove the TemplateInfo element and its children
            {
                // The detached element's children are still visited and removed from it, which
                // leaves the document unchanged beyond this removal.
                element.Remove();
            }
            foreach (OpenXmlElement childElement in element.ChildElements.ToList())
            {
                RemoveTemplateInfoElement(childElement, parentName);
            }
        }

        /// <summary>
        /// Walks the whole tree with no parent tracking, handing every SdtAlias and Tag node to
        /// RenameAlias or RenameTag. The exact type checks match only those classes.
        /// </summary>
        private static void RenameAliasAndTag(OpenXmlElement element)
        {
            if (element.GetType() == typeof(SdtAlias))
            {
                RenameAlias(element);
            }
            else if (element.GetType() == typeof(Tag))
            {
                RenameTag(element);
            }
            foreach (OpenXmlElement childElement in element.ChildElements)
            {
                RenameAliasAndTag(childElement);
            }
        }

        /// <summary>
        /// Flips the sort on SeverityNumber. With no direction given it becomes DESC, DESC becomes
        /// ASC and ASC becomes DESC, and other columns are kept. Example: "order by severitynumber
        /// desc, name" splits into order, by, severitynumber, desc, an empty token and name. The
        /// next token is desc, so the result is "order by SeverityNumber ASC, name".
        /// </summary>
        private static string ChangeSortOrderForSeverityNumber(string orderByClause)
        {
            if (orderByClause.Contains("severitynumber", StringComparison.OrdinalIgnoreCase))
            {
                var orderByComponents = orderByClause.Split(new char[] { ',', ' ', ')', '(' });
                for (int i = 0; i < orderByComponents.Length; i++)
                {
                    if (orderByComponents[i].Equals("severitynumber", StringComparison.OrdinalIgnoreCase))
                    {
                        // The column is the last token, so it had no direction and is made DESC.
                        if (i + 1 == orderByComponents.Length)
                        {
                            orderByClause = orderByClause.Replace("severitynumber", "SeverityNumber DESC", StringComparison.OrdinalIgnoreCase);
                        }
                        else if (string.IsNullOrEmpty(orderByComponents[i + 1]))
                        {
                            // An empty next token means a delimiter followed, as in
                            // "severitynumber, name", so no direction was given.
                            orderByClause = orderByClause.Replace("severitynumber", "SeverityNumber DESC", StringComparison.OrdinalIgnoreCase);
                        }
                        else if (orderByComponents[i + 1].Equals("DESC", StringComparison.OrdinalIgnoreCase))
                        {
                            // Replace covers the whole clause and ignores case, so every
                            // "severitynumber desc" in it changes.
                            orderByClause = orderByClause.Replace("severitynumber desc", "SeverityNumber ASC", StringComparison.OrdinalIgnoreCase);
                        }
                        else if (orderByComponents[i + 1].Equals("ASC", StringComparison.OrdinalIgnoreCase))
                        {
                            // Likewise, every "severitynumber asc" in the clause becomes DESC.
                            orderByClause = orderByClause.Replace("severitynumber asc", "SeverityNumber DESC", StringComparison.OrdinalIgnoreCase);
                        }
                    }
                }
            }
            return orderByClause;
        }
        #endregion

    }
}
