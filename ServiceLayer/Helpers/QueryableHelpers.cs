/*
 * Adds a sort order to queries over nine entity types, taking the key from a grid's column header
 * text and the direction from a second string. Every overload has the same shape: lower-case both
 * inputs, switch on the column to choose a key expression, use OrderBy when the direction is "asc"
 * and OrderByDescending otherwise, then return the reassigned query. The overloads share no state,
 * and the compiler picks one by the element type of the IQueryable the caller passes. Filtering
 * and paging stay with the caller, and Skip and Take belong after this call so that they see
 * ordered rows.
 */
using FenveTix.Entities;
using FenveTix.Helpers.EnumCollection;

namespace ServiceLayer.Helpers
{
    /// <summary>
    /// Each overload turns a data grid's column header and direction into an OrderBy on the query.
    /// It only composes the query, so the sort runs in the database when the caller enumerates it.
    /// Column names are matched in lower case. An unknown name never throws and falls back to that
    /// entity's default order.
    /// </summary>
    public static class QueryableHelpers
    {
        /// <summary>
        /// Column keys are the grid's header texts, spaces and "#" included, so renaming a header
        /// in the grid means changing its case label here as well.
        /// </summary>
        public static IQueryable<Host> SortColumns(this IQueryable<Host> hostData, string sortColumn, string sortDirection)
        {
            // Only "asc" sorts ascending. Any other value, including an empty string or a misspelt
            // direction, sorts descending. A null direction or column throws at ToLower.
            sortDirection = sortDirection.ToLower();

            // ToLower uses the current culture, so keys should stay plain ASCII letters to keep
            // matching the same way on every server.
            switch (sortColumn.ToLower())
            {
                // Each case below writes its key expression twice, once for each branch of the
                // conditional. A change to a key must be made in both the OrderBy and the
                // OrderByDescending arm, or the two directions will sort on different values.
                case "id":
                    // A single-key sort leaves rows with equal values in no fixed database order,
                    // so rows with duplicate values can shift between pages.
                    hostData = sortDirection == "asc"
                        ? hostData.OrderBy(x => x.Id)
                        : hostData.OrderByDescending(x => x.Id);
                    // C# does not allow control to fall from one non-empty case into the next, so
                    // every case that has a body ends with break.
                    break;
                // Tags is used directly as the key, with no splitting or counting, so each host is
                // placed by its whole stored Tags value.
                case "tags":
                    hostData = sortDirection == "asc"
                        ? hostData.OrderBy(x => x.Tags)
                        : hostData.OrderByDescending(x => x.Tags);
                    break;
                // Once the query is translated, text columns such as Name are compared by the
                // database. Case and accent handling then follow the column's collation rather
                // than .NET string rules.
                case "name":
                    hostData = sortDirection == "asc"
                        ? hostData.OrderBy(x => x.Name)
                        : hostData.OrderByDescending(x => x.Name);
                    break;
                // This uses IpSortValue, the same key as the default branch. The only difference
                // is that this case follows the requested direction.
                case "ip":
                    hostData = sortDirection == "asc"
                        ? hostData.OrderBy(x => x.IpSortValue)
                        : hostData.OrderByDescending(x => x.IpSortValue);
                    break;
                // Description is compared as one whole value. No part of the text is singled out
                // as a key.
                case "description":
                    hostData = sortDirection == "asc"
                        ? hostData.OrderBy(x => x.Description)
                        : hostData.OrderByDescending(x => x.Description);
                    break;
                // A key with a space must match the lowered header exactly, so "operatingsystem"
                // without the space falls through to the default address order.
                case "operating system":
                    hostData = sortDirection == "asc"
                        ? hostData.OrderBy(x => x.OperatingSystem)
                        : hostData.OrderByDescending(x => x.OperatingSystem);
                    break;
                case "netbios name":
                    hostData = sortDirection == "asc"
                        ? hostData.OrderBy(x => x.NetbiosName)
                        : hostData.OrderByDescending(x => x.NetbiosName);
                    break;
                // FQDN sorts on the stored Fqdn value alone. Hosts that share a value keep no
                // fixed order among themselves.
                case "fqdn":
                    hostData = sortDirection == "asc"
                        ? hostData.OrderBy(x => x.Fqdn)
                        : hostData.OrderByDescending(x => x.Fqdn);
                    break;
                // EF Core turns Count inside an ordering into a correlated subquery per host, so
                // this sort costs more than sorting on a plain column.
                case "# vulnerabilities":
                    // Count here includes findings of every severity. For any host, this key is
                    // therefore at least as large as each of the five per-severity keys below.
                    hostData = sortDirection == "asc"
                        ? hostData.OrderBy(x => x.Vulnerabilities.Count)
                        : hostData.OrderByDescending(x => x.Vulnerabilities.Count);
                    break;
                // Severity counts filter on SeverityNumber: 4 for critical, 3 for high, 2 for
                // medium, 1 for low and 0 for informational, going by the case labels. A host with
                // no matching findings counts as 0 and sorts with the lowest.
                case "# critical":
                    // Descending lists the hosts with the most critical findings first. Hosts with
                    // 3, 0 and 1 critical findings come out as 3, 1, 0.
                    hostData = sortDirection == "asc"
                        ? hostData.OrderBy(x => x.Vulnerabilities.Where(v => v.SeverityNumber == (int)Severity.Critical).Count())
                        : hostData.OrderByDescending(x => x.Vulnerabilities.Where(v => v.SeverityNumber == (int)Severity.Critical).Count());
                    break;
                // The severity cases differ only in the enum member passed to the filter. If a
                // copied case changes the member in one branch only, asc and desc will count
                // different severities.
                case "# high":
                    hostData = sortDirection == "asc"
                        ? hostData.OrderBy(x => x.Vulnerabilities.Where(v => v.SeverityNumber == (int)Severity.High).Count())
                        : hostData.OrderByDescending(x => x.Vulnerabilities.Where(v => v.SeverityNumber == (int)Severity.High).Count());
                    break;
                // The enum member is cast to int so that it can be compared with the integer
                // SeverityNumber. The rows counted therefore follow the numeric values defined on
                // Severity.
                case "# medium":
                    hostData = sortDirection == "asc"
                        ? hostData.OrderBy(x => x.Vulnerabilities.Where(v => v.SeverityNumber == (int)Severity.Medium).Count())
                        : hostData.OrderByDescending(x => x.Vulnerabilities.Where(v => v.SeverityNumber == (int)Severity.Medium).Count());
                    break;
                case "# low":
                    hostData = sortDirection == "asc"
                        ? hostData.OrderBy(x => x.Vulnerabilities.Where(v => v.SeverityNumber == (int)Severity.Low).Count())
                        : hostData.OrderByDescending(x => x.Vulnerabilities.Where(v => v.SeverityNumber == (int)Severity.Low).Count());
                    break;
                // A host with findings of other severities but none at this one still gets a key
                // of 0 here.
                case "# informational":
                    hostData = sortDirection == "asc"
                        ? hostData.OrderBy(x => x.Vulnerabilities.Where(v => v.SeverityNumber == (int)Severity.Informational).Count())
                        : hostData.OrderByDescending(x => x.Vulnerabilities.Where(v => v.SeverityNumber == (int)Severity.Informational).Count());
                    break;
                // Scan start and end sort on the stored values. If a column allows nulls, where
                // null rows land depends on the database's null ordering, which varies between
                // providers.
                case "host scan start":
                    hostData = sortDirection == "asc"
                        ? hostData.OrderBy(x => x.HostScanStart)
                        : hostData.OrderByDescending(x => x.HostScanStart);
                    break;
                // Start and end are separate keys. Sorting by end leaves the start times of hosts
                // with equal end values in no particular order.
                case "host scan end":
                    hostData = sortDirection == "asc"
                        ? hostData.OrderBy(x => x.HostScanEnd)
                        : hostData.OrderByDescending(x => x.HostScanEnd);
                    break;
                // Hosts default to address order, ascending, whatever the requested direction.
                default:
                    // The default has no descending arm, so an unknown column cannot produce
                    // reverse address order. A caller that wants that must send "ip" with a
                    // non-"asc" direction.
                    hostData = hostData
                        .OrderBy(x => x.IpSortValue);
                    break;
            }

            // The returned query has not run yet. Its static type is IQueryable, so a caller that
            // wants a tie-breaker cannot chain ThenBy without a cast to IOrderedQueryable.
            return hostData;
        }


        /// <summary>
        /// Vulnerabilities are keyed by the vulnerability grid's headers. The default orders by
        /// vulnerability Id ascending.
        /// </summary>
        public static IQueryable<Vulnerability> SortColumns(this IQueryable<Vulnerability> hostVulnData, string sortColumn, string sortDirection)
        {
            // Because the direction is lowered before the comparisons below, "ASC", "Asc" and
            // "asc" all choose the ascending branch.
            sortDirection = sortDirection.ToLower();

            // The column is matched after lowering, so the grid can send "Host Name" or "HOST
            // NAME" and either reaches the same case.
            switch (sortColumn.ToLower())
            {
                // HostId is read from the vulnerability row itself. Unlike the host-name cases
                // further down, it goes through no Host navigation.
                case "host id":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.HostId)
                        : hostVulnData.OrderByDescending(x => x.HostId);
                    break;
                // This is the vulnerability's own Tags value, not the Tags of the host it belongs
                // to.
                case "tags":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Tags)
                        : hostVulnData.OrderByDescending(x => x.Tags);
                    break;
                // Host name, operating system and IP sort value come from the joined Host row, not
                // from the vulnerability itself.
                case "host name":
                    // All findings from one host share this key, so the database decides their
                    // order within that host.
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Host.Name)
                        : hostVulnData.OrderByDescending(x => x.Host.Name);
                    break;
                case "operating system":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Host.OperatingSystem)
                        : hostVulnData.OrderByDescending(x => x.Host.OperatingSystem);
                    break;
                // The list's "IP" header sorts by the host's IP sort value, as does the key "ip sort value".
                case "ip":
                case "ip sort value":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Host.IpSortValue)
                        : hostVulnData.OrderByDescending(x => x.Host.IpSortValue);
                    break;
                // This sorts on Id, the same key as the default branch, but this case follows the
                // requested direction where the default always ascends.
                case "vulnerability id":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Id)
                        : hostVulnData.OrderByDescending(x => x.Id);
                    break;
                // Sorting on length first gives numeric-looking order for digit-only ids: "99"
                // (length 2) comes before "100" (length 3), where plain text order would put "100"
                // first. Ids of equal length then compare as text. The descending branch reverses
                // both keys so that longer ids come first.
                case "plugin id":
                    // Descending on the ids "98", "100" and "99" gives "100", "99", "98", and
                    // ascending gives "98", "99", "100". A mixed id such as "9a" has length 2, so
                    // it sorts among the two-digit ids and comes after "10" by text comparison.
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.PluginId.Length)
                            .ThenBy(x => x.PluginId)
                        : hostVulnData.OrderByDescending(x => x.PluginId.Length)
                            .ThenByDescending(x => x.PluginId);
                    break;
                // Plugin name has no length-first step, so any digits inside a name compare
                // character by character.
                case "plugin name":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.PluginName)
                        : hostVulnData.OrderByDescending(x => x.PluginName);
                    break;
                // Both header texts sort on the number, not on a severity label. Ascending runs
                // from the lowest SeverityNumber, so the values 4, 1, 3 come out as 1, 3, 4.
                case "severity number":
                case "severity":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.SeverityNumber)
                        : hostVulnData.OrderByDescending(x => x.SeverityNumber);
                    break;
                // Rows that share a port keep no fixed order among themselves, because no second
                // key is added.
                case "port":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Port)
                        : hostVulnData.OrderByDescending(x => x.Port);
                    break;
                case "protocol":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Protocol)
                        : hostVulnData.OrderByDescending(x => x.Protocol);
                    break;
                case "service name":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ServiceName)
                        : hostVulnData.OrderByDescending(x => x.ServiceName);
                    break;
                // The key "description" also appears in other overloads. Which property it sorts
                // depends only on the element type of the query passed in, since that decides
                // which overload is called.
                case "description":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Description)
                        : hostVulnData.OrderByDescending(x => x.Description);
                    break;
                case "solution":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Solution)
                        : hostVulnData.OrderByDescending(x => x.Solution);
                    break;
                case "notes":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Notes)
                        : hostVulnData.OrderByDescending(x => x.Notes);
                    break;
                // The two publication-date headers differ only in their first word. A bare
                // "publication date" matches neither and falls through to the Id default.
                case "vulnerability publication date":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.VulnerabilityPublicationDate)
                        : hostVulnData.OrderByDescending(x => x.VulnerabilityPublicationDate);
                    break;
                case "patch publication date":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.PatchPublicationDate)
                        : hostVulnData.OrderByDescending(x => x.PatchPublicationDate);
                    break;
                case "more information":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.MoreInformation)
                        : hostVulnData.OrderByDescending(x => x.MoreInformation);
                    break;
                case "scan tool":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ScanTool)
                        : hostVulnData.OrderByDescending(x => x.ScanTool);
                    break;
                // Risk factor is its own key. To order findings by severity, the grid should send
                // "severity", which sorts on SeverityNumber.
                case "risk factor":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.RiskFactor)
                        : hostVulnData.OrderByDescending(x => x.RiskFactor);
                    break;
                case "vpr score":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.VprScore)
                        : hostVulnData.OrderByDescending(x => x.VprScore);
                    break;
                // The header keys are spelt "cvssv3" while the properties are named Cvss3, so the
                // lowered key has to keep the "v" to match.
                case "cvssv3 vector":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Cvss3Vector)
                        : hostVulnData.OrderByDescending(x => x.Cvss3Vector);
                    break;
                case "cvssv3 temporal vector":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Cvss3TemporalVector)
                        : hostVulnData.OrderByDescending(x => x.Cvss3TemporalVector);
                    break;
                // Scores sort on the score properties, while the vector cases above sort on vector
                // text. The two can order the same rows quite differently.
                case "cvssv3 base score":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Cvss3BaseScore)
                        : hostVulnData.OrderByDescending(x => x.Cvss3BaseScore);
                    break;
                case "cvssv3 temporal score":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Cvss3TemporalScore)
                        : hostVulnData.OrderByDescending(x => x.Cvss3TemporalScore);
                    break;
                // The CVSSv2 group mirrors the v3 group key for key. A change to how one group's
                // headers are named needs the same change here.
                case "cvssv2 vector":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Cvss2Vector)
                        : hostVulnData.OrderByDescending(x => x.Cvss2Vector);
                    break;
                case "cvssv2 temporal vector":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Cvss2TemporalVector)
                        : hostVulnData.OrderByDescending(x => x.Cvss2TemporalVector);
                    break;
                case "cvssv2 base score":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Cvss2BaseScore)
                        : hostVulnData.OrderByDescending(x => x.Cvss2BaseScore);
                    break;
                case "cvssv2 temporal score":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Cvss2TemporalScore)
                        : hostVulnData.OrderByDescending(x => x.Cvss2TemporalScore);
                    break;
                case "stig severity":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.StigSeverity)
                        : hostVulnData.OrderByDescending(x => x.StigSeverity);
                    break;
                // CVE, BID and OSVDB numbers each sort on the whole stored value of the row, with
                // no splitting into separate numbers.
                case "cve numbers":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.CveNumbers)
                        : hostVulnData.OrderByDescending(x => x.CveNumbers);
                    break;
                case "bid numbers":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.BidNumbers)
                        : hostVulnData.OrderByDescending(x => x.BidNumbers);
                    break;
                case "osvdb numbers":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.OsvdbNumbers)
                        : hostVulnData.OrderByDescending(x => x.OsvdbNumbers);
                    break;
                case "in the news":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.InTheNews)
                        : hostVulnData.OrderByDescending(x => x.InTheNews);
                    break;
                case "plugin output":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.PluginOutput)
                        : hostVulnData.OrderByDescending(x => x.PluginOutput);
                    break;
                case "plugin family":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.PluginFamily)
                        : hostVulnData.OrderByDescending(x => x.PluginFamily);
                    break;
                case "plugin type":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.PluginType)
                        : hostVulnData.OrderByDescending(x => x.PluginType);
                    break;
                case "plugin version":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.PluginVersion)
                        : hostVulnData.OrderByDescending(x => x.PluginVersion);
                    break;
                // These plugin dates have headers of their own, separate from the vulnerability
                // and patch publication dates above. Each key names exactly one property.
                case "plugin publication date":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.PluginPublicationDate)
                        : hostVulnData.OrderByDescending(x => x.PluginPublicationDate);
                    break;
                case "plugin modification date":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.PluginModificationDate)
                        : hostVulnData.OrderByDescending(x => x.PluginModificationDate);
                    break;
                // Each compliance header maps to the property whose name is the header with its
                // spaces removed. A new compliance column can follow the same pattern.
                case "compliance info":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ComplianceInfo)
                        : hostVulnData.OrderByDescending(x => x.ComplianceInfo);
                    break;
                case "compliance result":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ComplianceResult)
                        : hostVulnData.OrderByDescending(x => x.ComplianceResult);
                    break;
                case "compliance actual value":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ComplianceActualValue)
                        : hostVulnData.OrderByDescending(x => x.ComplianceActualValue);
                    break;
                case "compliance check name":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ComplianceCheckName)
                        : hostVulnData.OrderByDescending(x => x.ComplianceCheckName);
                    break;
                case "compliance check id":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ComplianceCheckId)
                        : hostVulnData.OrderByDescending(x => x.ComplianceCheckId);
                    break;
                case "compliance audit file":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ComplianceAuditFile)
                        : hostVulnData.OrderByDescending(x => x.ComplianceAuditFile);
                    break;
                case "compliance policy value":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.CompliancePolicyValue)
                        : hostVulnData.OrderByDescending(x => x.CompliancePolicyValue);
                    break;
                case "compliance solution":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ComplianceSolution)
                        : hostVulnData.OrderByDescending(x => x.ComplianceSolution);
                    break;
                case "compliance reference":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ComplianceReference)
                        : hostVulnData.OrderByDescending(x => x.ComplianceReference);
                    break;
                case "compliance more information":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ComplianceMoreInformation)
                        : hostVulnData.OrderByDescending(x => x.ComplianceMoreInformation);
                    break;
                case "exploited by nessus":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ExploitedByNessus)
                        : hostVulnData.OrderByDescending(x => x.ExploitedByNessus);
                    break;
                case "exploited by malware":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ExploitedByMalware)
                        : hostVulnData.OrderByDescending(x => x.ExploitedByMalware);
                    break;
                case "exploit framework core":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ExploitFrameworkCore)
                        : hostVulnData.OrderByDescending(x => x.ExploitFrameworkCore);
                    break;
                case "exploit available":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ExploitAvailable)
                        : hostVulnData.OrderByDescending(x => x.ExploitAvailable);
                    break;
                case "exploitability ease":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ExploitabilityEase)
                        : hostVulnData.OrderByDescending(x => x.ExploitabilityEase);
                    break;
                // "metasploit name" and "canvas package" sort on the name fields, not on the
                // framework values in the cases beside them.
                case "exploit framework metasploit":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ExploitFrameworkMetasploit)
                        : hostVulnData.OrderByDescending(x => x.ExploitFrameworkMetasploit);
                    break;
                case "metasploit name":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.MetasploitName)
                        : hostVulnData.OrderByDescending(x => x.MetasploitName);
                    break;
                case "exploit framework canvas":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ExploitFrameworkCanvas)
                        : hostVulnData.OrderByDescending(x => x.ExploitFrameworkCanvas);
                    break;
                case "canvas package":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.CanvasPackage)
                        : hostVulnData.OrderByDescending(x => x.CanvasPackage);
                    break;
                // No host key is combined with the web-finding columns from path through issue
                // name. The same path on different hosts therefore ends up side by side.
                case "path":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Path)
                        : hostVulnData.OrderByDescending(x => x.Path);
                    break;
                case "location":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Location)
                        : hostVulnData.OrderByDescending(x => x.Location);
                    break;
                case "request":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Request)
                        : hostVulnData.OrderByDescending(x => x.Request);
                    break;
                case "response":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.Response)
                        : hostVulnData.OrderByDescending(x => x.Response);
                    break;
                case "response display":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.ResponseDisplay)
                        : hostVulnData.OrderByDescending(x => x.ResponseDisplay);
                    break;
                case "remediation background":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.RemediationBackground)
                        : hostVulnData.OrderByDescending(x => x.RemediationBackground);
                    break;
                case "remediation detail":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.RemediationDetail)
                        : hostVulnData.OrderByDescending(x => x.RemediationDetail);
                    break;
                case "issue background":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.IssueBackground)
                        : hostVulnData.OrderByDescending(x => x.IssueBackground);
                    break;
                case "issue detail":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.IssueDetail)
                        : hostVulnData.OrderByDescending(x => x.IssueDetail);
                    break;
                case "serial number":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.SerialNumber)
                        : hostVulnData.OrderByDescending(x => x.SerialNumber);
                    break;
                case "issue type":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.IssueType)
                        : hostVulnData.OrderByDescending(x => x.IssueType);
                    break;
                case "issue name":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.IssueName)
                        : hostVulnData.OrderByDescending(x => x.IssueName);
                    break;
                // A grid column with no case above this default silently comes back in Id order,
                // so each new vulnerability column needs its own case.
                case "vulnerability classifications":
                    hostVulnData = sortDirection == "asc"
                        ? hostVulnData.OrderBy(x => x.VulnerabilityClassifications)
                        : hostVulnData.OrderByDescending(x => x.VulnerabilityClassifications);
                    break;
                // Ids that are not recognised, including "host id" spelt differently, land here
                // and sort by Id ascending.
                default:
                    hostVulnData = hostVulnData
                        .OrderBy(x => x.Id);
                    break;
            }

            // Every path, the default included, leaves an ordering on the query, so the caller can
            // page the result straight away.
            return hostVulnData;
        }

        /// <summary>
        /// Assessments accept both "startdate"/"enddate" and "start"/"end" as names for the same
        /// two date columns, so either header text sorts the same way.
        /// </summary>
        public static IQueryable<Assessment> SortColumns(this IQueryable<Assessment> assessmentData, string sortColumn, string sortDirection)
        {
            // Only the lowered direction is compared, so "DESC", "desc" and any other text all
            // take the descending arm.
            sortDirection = sortDirection.ToLower();

            switch (sortColumn.ToLower())
            {
                case "id":
                    assessmentData = sortDirection == "asc"
                        ? assessmentData.OrderBy(x => x.Id)
                        : assessmentData.OrderByDescending(x => x.Id);
                    break;
                case "name":
                    assessmentData = sortDirection == "asc"
                        ? assessmentData.OrderBy(x => x.Name)
                        : assessmentData.OrderByDescending(x => x.Name);
                    break;
                case "customer":
                    assessmentData = sortDirection == "asc"
                        ? assessmentData.OrderBy(x => x.Customer)
                        : assessmentData.OrderByDescending(x => x.Customer);
                    break;
                case "description":
                    assessmentData = sortDirection == "asc"
                        ? assessmentData.OrderBy(x => x.Description)
                        : assessmentData.OrderByDescending(x => x.Description);
                    break;
                case "notes":
                    assessmentData = sortDirection == "asc"
                        ? assessmentData.OrderBy(x => x.Notes)
                        : assessmentData.OrderByDescending(x => x.Notes);
                    break;
                // Updated and Created are independent keys. Sorting by one leaves the other in no
                // particular order.
                case "updated":
                    assessmentData = sortDirection == "asc"
                        ? assessmentData.OrderBy(x => x.Updated)
                        : assessmentData.OrderByDescending(x => x.Updated);
                    break;
                case "created":
                    assessmentData = sortDirection == "asc"
                        ? assessmentData.OrderBy(x => x.Created)
                        : assessmentData.OrderByDescending(x => x.Created);
                    break;
                // Stacked labels share one body, so "startdate" and "start date" cannot drift
                // apart. The separate "start" case below repeats the same body, so it is the one
                // that can.
                case "startdate":
                case "start date":
                    assessmentData = sortDirection == "asc"
                        ? assessmentData.OrderBy(x => x.StartDate)
                        : assessmentData.OrderByDescending(x => x.StartDate);
                    break;
                case "enddate":
                // "end date" with a space and "enddate" without one share this body. The separate
                // "end" case below sorts on the same EndDate.
                case "end date":
                    assessmentData = sortDirection == "asc"
                        ? assessmentData.OrderBy(x => x.EndDate)
                        : assessmentData.OrderByDescending(x => x.EndDate);
                    break;
                // This is an alias of "startdate". Keep the two in step if either one changes.
                case "start":
                    assessmentData = sortDirection == "asc"
                        ? assessmentData.OrderBy(x => x.StartDate)
                        : assessmentData.OrderByDescending(x => x.StartDate);
                    break;
                // This is an alias of "enddate".
                case "end":
                    assessmentData = sortDirection == "asc"
                        ? assessmentData.OrderBy(x => x.EndDate)
                        : assessmentData.OrderByDescending(x => x.EndDate);
                    break;
                // The default is Id ascending, whatever the direction.
                default:
                    // An unrecognised spelling, such as "start_date" with an underscore, gives Id
                    // ascending instead of a date order.
                    assessmentData = assessmentData.OrderBy(x => x.Id);
                    break;
            }

            // The query is returned unexecuted, so filters the caller adds afterwards still become
            // part of the same database query.
            return assessmentData;
        }

        /// <summary>
        /// Projects default to Id ascending when the column is not recognised.
        /// </summary>
        public static IQueryable<Project> SortColumns(this IQueryable<Project> projectData, string sortColumn, string sortDirection)
        {
            sortDirection = sortDirection.ToLower();

            // Projects use the same scheme as assessments but have no date-range keys, so "start"
            // or "end" here falls through to the default.
            switch (sortColumn.ToLower())
            {
                case "id":
                    projectData = sortDirection == "asc"
                        ? projectData.OrderBy(x => x.Id)
                        : projectData.OrderByDescending(x => x.Id);

                    break;
                case "name":
                    projectData = sortDirection == "asc"
                        ? projectData.OrderBy(x => x.Name)
                        : projectData.OrderByDescending(x => x.Name);

                    break;
                // Status sorts on its stored value, so ascending follows the order of that value,
                // not of any display text.
                case "status":
                    projectData = sortDirection == "asc"
                        ? projectData.OrderBy(x => x.Status)
                        : projectData.OrderByDescending(x => x.Status);

                    break;
                case "description":
                    projectData = sortDirection == "asc"
                        ? projectData.OrderBy(x => x.Description)
                        : projectData.OrderByDescending(x => x.Description);

                    break;
                case "notes":
                    projectData = sortDirection == "asc"
                        ? projectData.OrderBy(x => x.Notes)
                        : projectData.OrderByDescending(x => x.Notes);

                    break;
                case "updated":
                    projectData = sortDirection == "asc"
                        ? projectData.OrderBy(x => x.Updated)
                        : projectData.OrderByDescending(x => x.Updated);

                    break;
                case "created":
                    projectData = sortDirection == "asc"
                        ? projectData.OrderBy(x => x.Created)
                        : projectData.OrderByDescending(x => x.Created);

                    break;
                default:
                    // The default ignores the direction, so "desc" with an unknown column still
                    // returns the lowest Id first.
                    projectData = projectData.OrderBy(x => x.Id);

                    break;
            }

            // The returned query is always ordered, because every case, the default included,
            // applies OrderBy or OrderByDescending.
            return projectData;
        }

        /// <summary>
        /// Templates fall back to a two-key order, so the default list is stable by name within
        /// each favourite group.
        /// </summary>
        public static IQueryable<Template> SortColumns(this IQueryable<Template> templateData, string sortColumn, string sortDirection)
        {
            sortDirection = sortDirection.ToLower();

            switch (sortColumn.ToLower())
            {
                case "id":
                    templateData = sortDirection == "asc"
                        ? templateData.OrderBy(x => x.Id)
                        : templateData.OrderByDescending(x => x.Id);
                    break;
                // Name is the single key here. Templates with the same name come back in no fixed
                // order.
                case "name":
                    templateData = sortDirection == "asc"
                        ? templateData.OrderBy(x => x.Name)
                        : templateData.OrderByDescending(x => x.Name);
                    break;
                // For booleans, ascending puts false before true, so non-favourites come first. A
                // descending sort puts favourites on top.
                case "isfavorite":
                    templateData = sortDirection == "asc"
                        ? templateData.OrderBy(x => x.IsFavorite)
                        : templateData.OrderByDescending(x => x.IsFavorite);
                    break;
                default:
                    // The default order puts non-favourites first (false before true), then sorts
                    // by name within each group. It ignores the requested direction.
                    templateData = templateData.OrderBy(x => x.IsFavorite).ThenBy(x => x.Name);
                    break;
            }
        
            // A request on "isfavorite" uses one key only, so templates in the same favourite
            // group come back in no fixed order, unlike the default with its name tie-break.
            return templateData;
        }

        /// <summary>
        /// Transform inputs default to PluginId ascending rather than Id.
        /// </summary>
        public static IQueryable<TransformInput> SortColumns(this IQueryable<TransformInput> inputData, string sortColumn, string sortDirection)
        {
            sortDirection = sortDirection.ToLower();

            // Keys here use spaces, as in "is required", while the template overload uses
            // "isfavorite" with none. Each must match the header text of its own grid.
            switch (sortColumn.ToLower())
            {
                case "id":
                    inputData = sortDirection == "asc"
                        ? inputData.OrderBy(x => x.Id)
                        : inputData.OrderByDescending(x => x.Id);
                    break;
                // This is a plain comparison on PluginId. Unlike the vulnerability grid, there is
                // no length-first ordering here.
                case "plugin id":
                    // If PluginId holds text here as it does on Vulnerability, ascending on "99",
                    // "100" and "5" gives "100", "5", "99", because the first characters are
                    // compared before any length.
                    inputData = sortDirection == "asc"
                        ? inputData.OrderBy(x => x.PluginId)
                        : inputData.OrderByDescending(x => x.PluginId);
                    break;
                // Besides the two id columns, IsRequired is the only key. Rows with equal values
                // keep no fixed order.
                case "is required":
                    inputData = sortDirection == "asc"
                        ? inputData.OrderBy(x => x.IsRequired)
                        : inputData.OrderByDescending(x => x.IsRequired);
                    break;
                default:
                    // The default sorts on PluginId, not on Id, so an unknown column gives the
                    // same order as "plugin id" ascending.
                    inputData = inputData.OrderBy(x => x.PluginId);
                    break;
            }

            // The returned query still runs in the database. Sorting happens only when the caller
            // enumerates it.
            return inputData;
        }

        /// <summary>
        /// Keys carry the "textrewrite" prefix exactly as the grid sends them. The default is Id
        /// ascending.
        /// </summary>
        public static IQueryable<TransformTextRewrite> SortColumns(this IQueryable<TransformTextRewrite> textRewriteData, string sortColumn, string sortDirection)
        {
            sortDirection = sortDirection.ToLower();

            // Only the three keys listed are recognised. A plain "description" or "notes" without
            // the "textrewrite" prefix falls through to the Id default.
            switch (sortColumn.ToLower())
            {
                case "id":
                    textRewriteData = sortDirection == "asc"
                        ? textRewriteData.OrderBy(x => x.Id)
                        : textRewriteData.OrderByDescending(x => x.Id);
                    break;
                // The header and the property both carry the TextRewrite prefix, so the lowered
                // key is the property name with a space after "textrewrite".
                case "textrewrite description":
                    textRewriteData = sortDirection == "asc"
                        ? textRewriteData.OrderBy(x => x.TextRewriteDescription)
                        : textRewriteData.OrderByDescending(x => x.TextRewriteDescription);
                    break;
                case "textrewrite notes":
                    textRewriteData = sortDirection == "asc"
                        ? textRewriteData.OrderBy(x => x.TextRewriteNotes)
                        : textRewriteData.OrderByDescending(x => x.TextRewriteNotes);
                    break;
                default:
                    textRewriteData = textRewriteData.OrderBy(x => x.Id);
                    break;
            }

            return textRewriteData;
        }

        /// <summary>
        /// Transforms default to Id ascending when the column is not recognised.
        /// </summary>
        public static IQueryable<Transform> SortColumns(this IQueryable<Transform> transformData, string sortColumn, string sortDirection)
        {
            sortDirection = sortDirection.ToLower();

            switch (sortColumn.ToLower())
            {
                case "id":
                    transformData = sortDirection == "asc"
                        ? transformData.OrderBy(x => x.Id)
                        : transformData.OrderByDescending(x => x.Id);
                    break;
                case "name":
                    transformData = sortDirection == "asc"
                        ? transformData.OrderBy(x => x.Name)
                        : transformData.OrderByDescending(x => x.Name);
                    break;
                case "description":
                    transformData = sortDirection == "asc"
                        ? transformData.OrderBy(x => x.Description)
                        : transformData.OrderByDescending(x => x.Description);
                    break;
                case "notes":
                    transformData = sortDirection == "asc"
                        ? transformData.OrderBy(x => x.Notes)
                        : transformData.OrderByDescending(x => x.Notes);
                    break;
                // Output plugin id compares as a plain value with no length-first step, so it does
                // not follow the vulnerability grid's numeric-looking order.
                case "output plugin id":
                    transformData = sortDirection == "asc"
                        ? transformData.OrderBy(x => x.OutputPluginId)
                        : transformData.OrderByDescending(x => x.OutputPluginId);
                    break;
                default:
                    // Like most overloads, the default is Id ascending and does not follow the
                    // direction.
                    transformData = transformData.OrderBy(x => x.Id);
                    break;
            }

            // The grid receives the result as an IQueryable, so any ThenBy it wants to add needs a
            // cast first.
            return transformData;
        }

        /// <summary>
        /// Log entries default to TimeStamp ascending, oldest first, so an unknown column still
        /// reads as a chronological log.
        /// </summary>
        public static IQueryable<ProjectTransformLog> SortColumns(this IQueryable<ProjectTransformLog> logData, string sortColumn, string sortDirection)
        {
            sortDirection = sortDirection.ToLower();

            // Both keys for log type and both keys for run stage sort on stored values, so the
            // choice between a raw header and a display-name header never changes the row order.
            switch (sortColumn.ToLower())
            {
                case "id":
                    logData = sortDirection == "asc"
                        ? logData.OrderBy(x => x.Id)
                        : logData.OrderByDescending(x => x.Id);
                    break;
                // Run id brings a run's entries together, but within a run they keep no fixed
                // order. Sorting by "timestamp" shows a run in sequence.
                case "run id":
                    logData = sortDirection == "asc"
                        ? logData.OrderBy(x => x.RunId)
                        : logData.OrderByDescending(x => x.RunId);
                    break;
                case "log type":
                    logData = sortDirection == "asc"
                        ? logData.OrderBy(x => x.LogType)
                        : logData.OrderByDescending(x => x.LogType);
                    break;
                // The display-name column sorts on the underlying LogType value, not on the
                // displayed text, so the rows follow the stored order of the type.
                case "log type display name":
                    logData = sortDirection == "asc"
                        ? logData.OrderBy(x => x.LogType)
                        : logData.OrderByDescending(x => x.LogType);
                    break;
                case "run stage":
                    logData = sortDirection == "asc"
                        ? logData.OrderBy(x => x.RunStage)
                        : logData.OrderByDescending(x => x.RunStage);
                    break;
                // Like the log type display name, this sorts on the stored RunStage value rather
                // than on its display text.
                case "run stage display name":
                    logData = sortDirection == "asc"
                        ? logData.OrderBy(x => x.RunStage)
                        : logData.OrderByDescending(x => x.RunStage);
                    break;
                // The key is "timestamp", all one word, while the property is TimeStamp. The match
                // is on the lowered header text.
                case "timestamp":
                    logData = sortDirection == "asc"
                        ? logData.OrderBy(x => x.TimeStamp)
                        : logData.OrderByDescending(x => x.TimeStamp);
                    break;
                // The message text is compared as a whole, so entries are ordered by their first
                // differing character.
                case "message":
                    logData = sortDirection == "asc"
                        ? logData.OrderBy(x => x.Message)
                        : logData.OrderByDescending(x => x.Message);
                    break;
                default:
                    // The default keeps the oldest entries first even when "desc" is sent, so a
                    // newest-first view needs the explicit "timestamp" key.
                    logData = logData.OrderBy(x => x.TimeStamp);
                    break;
            }

            // The log query comes back ordered but not executed, ready for the caller's paging.
            return logData;
        }
    }
}
