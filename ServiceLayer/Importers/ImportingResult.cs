/*
 * Carries the outcome of one import run: counters that importers raise as they go, a success flag
 * with its error message, timings, and a line-per-item log of skipped entries.
 */
using System;

namespace ServiceLayer.Importers
{
    public class ImportingResult
    {
        public int NumberOfIdentifiedHosts { get; set; }
        public int NumberOfIdentifiedVulnerabilities { get; set; }
        public int NumberOfDuplicateHostsNotImported { get; set; }
        public int NumberOfDuplicateVulnerabilitiesNotImported { get; set; }
        public int NumberOfImportedHosts { get; set; }
        public int NumberOfImportedVulnerabilities { get; set; }
        public int NumberOfFilteredVulnerabilities { get; set; }
        public bool ActionSuccessful { get; set; }
        public string ErrorMessage { get; set; }
        public string ImportDetails { get; private set; }
        public string OtherInformation { get; set; }
        public TimeSpan TotalExecutionTime { get; set; }
        public TimeSpan SaveToDatabaseExecutionTime { get; set; }

        /// <summary>
        /// The first call sets the text and each later call appends after Environment.NewLine, so
        /// "a" then "b" gives two lines with no trailing separator.
        /// </summary>
        public void AddImportDetail(string detail)
        {
            if(string.IsNullOrEmpty(ImportDetails))
            {
                ImportDetails = detail;
            }
            else
            {
                ImportDetails = ImportDetails + Environment.NewLine + detail;
            }
        }
    }
}
