/*
 * Reads an Nmap XML report and stores its hosts and port findings under one assessment through
 * IHostService. ImportAsync loads the file and passes each host element in turn to
 * AddHostFromHostElement. That method saves the host if it is new, then adds a host-state finding,
 * one finding per port built by parsePortElement, and the OS name. Counts go into a shared
 * ImportingResult, and host addresses go into three lists. After the loop, ImportAsync rebuilds
 * the host counts from those lists. Any exception ends the import and is returned in the result
 * instead of being thrown.
 */
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using FenveTix.Entities;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using ServiceLayer.Interfaces;
using System.Diagnostics;

namespace ServiceLayer.Importers
{
    /// <summary>
    /// Registered as an IImporter; all storage goes through the injected host service, and the
    /// importer keeps no state between calls.
    /// </summary>
    public class NmapImporter : IImporter
    {
        private readonly IHostService _hostService;

        private readonly ILogger<NmapImporter> _logger;
        public NmapImporter(IHostService hostService, ILogger<NmapImporter> logger)
        {
            this._hostService = hostService;
            this._logger = logger;
        }

        /// <summary>
        /// The same value is stamped as ScanTool on every port finding built in parsePortElement.
        /// </summary>
        public string Name => ImporterHelpers.Nmap;

        /// <summary>
        /// Hosts are processed one at a time and each is awaited before the next. The result stays
        /// marked unsuccessful unless the whole try block completes.
        /// </summary>
        public async Task<ImportingResult> ImportAsync(string targetFile,
                                                   int assessmentId,
                                                   bool calculateSeverityBasedOnCvssV3,
                                                   bool filterDuplicateVulnerabilities,
                                                   bool applySeverityFilter,
                                                   bool includeInformationalSeverities,
                                                   bool includeLowSeverities,
                                                   bool includeMediumSeverities,
                                                   bool includeHighSeverities,
                                                   bool includeCriticalSeverities)
        {
            ImportingResult importingResult = new ImportingResult();
            // These three lists are filled by AddHostFromHostElement and only reduced to counts
            // after the loop. An address can appear in them more than once.
            List<string> identifiedHostIps = new List<string>();
            List<string> importedHostIps = new List<string>();
            List<string> duplicateHostIps = new List<string>();

            // Set explicitly so that an exception at any point leaves the result unsuccessful.
            importingResult.ActionSuccessful = false;
            Stopwatch stopwatchTotalExecutionTime = new Stopwatch();
            Stopwatch stopwatchSaveToDatabaseExecutionTime = new Stopwatch();
            //
            // START STOPWATCH
            //
            stopwatchTotalExecutionTime.Start();

            try
            {
                _logger.LogDebug($"Running importer {this.Name}. Importing file {targetFile}.");

                // A missing file or malformed XML throws here and goes to the catch block, so
                // nothing is saved in that case.
                XElement xml = XElement.Load(targetFile);
                string commandLine = string.Empty;
                string version = string.Empty;

                // Casting an absent attribute to string gives null rather than throwing.
                string startTime = (string)xml.Attribute("start");
                string endTime = string.Empty;
                // Both levels are checked so that a report without runstats or a finished element
                // leaves endTime empty instead of failing.
                if (xml.Element("runstats") != null && xml.Element("runstats").Element("finished") != null)
                {
                    endTime = (string)xml.Element("runstats").Element("finished").Attribute("time");
                }

                IEnumerable<XElement> hosts = from host in xml.Elements("host") select host;
                List<Host> myHosts = new List<Host>();

                // Hosts are saved as they are read, so the save time covers the whole host loop.
                stopwatchSaveToDatabaseExecutionTime.Start();
                foreach (XElement host in hosts)
                {
                    await this.AddHostFromHostElement(
                        host,
                        assessmentId,
                        filterDuplicateVulnerabilities,
                        importingResult,
                        identifiedHostIps,
                        importedHostIps,
                        duplicateHostIps
                        );
                }
                stopwatchSaveToDatabaseExecutionTime.Stop();

                // This replaces the per-host increments made in AddHostFromHostElement with a
                // count of distinct addresses.
                importingResult.NumberOfIdentifiedHosts = identifiedHostIps.Distinct().Count();
                // A host whose address repeats in the file is counted once. Because
                // AddHostFromHostElement records the address each time it appears, the distinct
                // count is needed.
                importingResult.NumberOfImportedHosts = importedHostIps.Distinct().Count();
                importingResult.NumberOfDuplicateHostsNotImported = duplicateHostIps.Except(importedHostIps).Distinct().Count();
                importingResult.SaveToDatabaseExecutionTime = stopwatchSaveToDatabaseExecutionTime.Elapsed;


                importingResult.ActionSuccessful = true;
            }
            catch (Exception ex)
            {
                // Only the message is copied into the result; the full exception goes to the log.
                _logger.LogError(ex, "Error importing file " + targetFile);
                importingResult.ActionSuccessful = false;
                importingResult.ErrorMessage = ex.Message;
            }
            //
            // STOP STOPWATCH
            //
            stopwatchTotalExecutionTime.Stop();
            // Total time is recorded whether or not the import succeeded. Save time is set only on
            // success.
            importingResult.TotalExecutionTime = stopwatchTotalExecutionTime.Elapsed;

            return importingResult;
        }

        /// <summary>
        /// Returns true in every path that does not throw. A host element without a status child is
        /// skipped entirely: nothing is saved, and it is not counted.
        /// </summary>
        private async Task<bool> AddHostFromHostElement(
                   XElement hostElement,
                   int assessmentId,
                   bool filterDuplicateVulnerabilities,
                   ImportingResult importingResult,
                   List<string> identifiedHostIps,
                   List<string> importedHostIps,
                   List<string> duplicateHostIps)
        {
            Host host = new Host();

            // The assessment id is set before the existence check, because that check and the
            // later lookup are both scoped to this assessment.
            host.AssessmentId = assessmentId;
            if (hostElement.Element("status") != null)
            {
                // With several ipv4 addresses, the last one becomes host.Ip, but every one is added
                // to identifiedHostIps. An ipv6 address is taken only while no ipv4 one is set, as
                // for a host scanned over IPv6. MAC addresses are stored and not counted.
                foreach (var address in hostElement.Elements("address"))
                {
                    if ((string)address.Attribute("addrtype") == "ipv4" || ((string)address.Attribute("addrtype") == "ipv6" && host.Ip == null))
                    {
                        host.Ip = (string)address.Attribute("addr");
                        identifiedHostIps.Add(host.Ip);
                    }
                    if ((string)address.Attribute("addrtype") == "mac")
                    {

                        host.MacAddress = (string)address.Attribute("addr");

                    }
                }
                // Only the first hostname element is used, even when Nmap lists several.
                if (hostElement.Element("hostnames") != null && hostElement.Element("hostnames").Element("hostname") != null)
                {
                    host.Name = (string)hostElement.Element("hostnames").Element("hostname").Attribute("name");
                }
                // Without a usable hostname the IP doubles as the name. It stays null if no ipv4
                // or ipv6 address was present.
                if (string.IsNullOrEmpty(host.Name))
                {
                    host.Name = host.Ip;
                }

                // The existence check is done per assessment. The same address in another
                // assessment is treated as new.
                if (await _hostService.ExistsAsync(host.Ip, assessmentId) == false)
                {
                    await _hostService.AddAsync(new List<Host>() { host });
                    importedHostIps.Add(host.Ip);
                    // This increment and the one in the else branch are overwritten by the
                    // distinct count that ImportAsync sets after the loop.
                    importingResult.NumberOfIdentifiedHosts++;
                }
                else
                {
                    duplicateHostIps.Add(host.Ip);
                    importingResult.NumberOfIdentifiedHosts++;
                }


                // The stored host is fetched in both branches, so findings attach to its Id
                // whether it was just added or already existed.
                HostDto hostDto = await _hostService.GetAsync(host.Ip, assessmentId);
                XElement port = hostElement.Element("ports");
                XElement os = hostElement.Element("os");

                // Only "up" and "down" are recognised, compared case-insensitively. Any other
                // value yields no state finding.
                string state = (string)hostElement.Element("status").Attribute("state");
                Vulnerability vuln = null;
                if (state.ToLower() == "up")
                {
                    vuln = new Vulnerability
                    {
                        PluginName = "State Check",
                        Port = 0,
                        Description = "The host was found to be up"
                    };
                    vuln.SetSeverityNumber("Informational");
                    // Counted as identified before the duplicate check, so identified equals
                    // imported plus skipped for state findings.
                    importingResult.NumberOfIdentifiedVulnerabilities++;
                }
                else if (state.ToLower() == "down")
                {
                    vuln = new Vulnerability
                    {
                        PluginName = "State Check",
                        Port = 0,
                        Description = "The host was found to be down"
                    };
                    vuln.SetSeverityNumber("Informational");
                    importingResult.NumberOfIdentifiedVulnerabilities++;
                }
                // When duplicate filtering is off, the finding is added even if the host already
                // has it. A state other than up or down gives no state finding.
                if (vuln != null && (await _hostService.HasVulnerabilityAsync(hostDto.Id, vuln) == false || filterDuplicateVulnerabilities == false))
                {
                    await _hostService.AddVulnerabilityAsync(hostDto, vuln);
                    importingResult.NumberOfImportedVulnerabilities++;
                }
                else if (vuln != null)
                {
                    importingResult.NumberOfDuplicateVulnerabilitiesNotImported++;
                    // The state finding never sets a plugin id, protocol or path, so those parts
                    // of the detail line come from the Vulnerability defaults.
                    importingResult.AddImportDetail($"Duplicate vulnerability not imported. Host: {hostDto.Name} / {hostDto.Ip}. Plugin id: {vuln.PluginId}, Port: {vuln.Port}, Protocol: {vuln.Protocol}, Path: {vuln.Path}");
                }

                if (port != null)
                {
                    // Every port element becomes one finding, whatever its state. A closed port is
                    // stored as an Informational finding too.
                    foreach (var p in port.Elements("port"))
                    {
                        // Counted before the duplicate check, so identified equals imported plus
                        // duplicates for ports.
                        importingResult.NumberOfIdentifiedVulnerabilities++;
                        Vulnerability tempVuln = parsePortElement(p);
                        if (await _hostService.HasVulnerabilityAsync(hostDto.Id, tempVuln) == false || filterDuplicateVulnerabilities == false)
                        {
                            await _hostService.AddVulnerabilityAsync(hostDto, tempVuln);
                            importingResult.NumberOfImportedVulnerabilities++;
                        }
                        else
                        {
                            importingResult.NumberOfDuplicateVulnerabilitiesNotImported++;
                            importingResult.AddImportDetail($"Duplicate vulnerability not imported. Host: {hostDto.Name} / {hostDto.Ip}. Plugin id: {tempVuln.PluginId}, Port: {tempVuln.Port}, Protocol: {tempVuln.Protocol}, Path: {tempVuln.Path}");
                        }
                    }
                }
                // Only the first osmatch name is used. It is written to the stored host on every
                // import, replacing any earlier value even when the host already existed.
                if (os != null)
                {
                    if (os.Element("osmatch") != null)
                    {
                        hostDto.OperatingSystem = (string)os.Element("osmatch").Attribute("name");
                        await _hostService.UpdateAsync(hostDto);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Builds one Informational finding for a port element. The text comes from the service
        /// fields when a service name is known, and otherwise from the port state alone.
        /// </summary>
        private Vulnerability parsePortElement(XElement portElement)
        {
            string description = string.Empty;
            string synopsis = string.Empty;
            Vulnerability vuln = new Vulnerability();
            vuln.SetSeverityNumber("Informational");
            vuln.ScanTool = ImporterHelpers.Nmap;

            if (portElement.Attribute("protocol") != null)
            {
                vuln.Protocol = (string)portElement.Attribute("protocol");
            }
            if (portElement.Attribute("portid") != null)
            {
                // The explicit int conversion throws FormatException on a non-numeric portid. The
                // exception propagates to ImportAsync and ends the whole import.
                vuln.Port = (int)portElement.Attribute("portid");
            }

            // Missing service attributes stay as empty strings. This lets the branches below
            // compare against string.Empty instead of null.
            if (portElement.Element("service") != null)
            {
                string name = string.Empty;
                string product = string.Empty;
                string version = string.Empty;
                string tunnel = string.Empty;
                string extrainfo = string.Empty;

                if (portElement.Element("service").Attribute("name") != null)
                {
                    name = (string)portElement.Element("service").Attribute("name");
                }
                if (portElement.Element("service").Attribute("product") != null)
                {
                    product = (string)portElement.Element("service").Attribute("product");
                }
                if (portElement.Element("service").Attribute("version") != null)
                {
                    version = (string)portElement.Element("service").Attribute("version");
                    // Parentheses are removed so the version fits inside the parenthesised part of
                    // the description. For example, "(v2)" becomes "v2".
                    version = version.Replace("(", "");
                    version = version.Replace(")", "");

                }
                if (portElement.Element("service").Attribute("tunnel") != null)
                {
                    tunnel = (string)portElement.Element("service").Attribute("tunnel");
                }
                if (portElement.Element("service").Attribute("extrainfo") != null)
                {
                    extrainfo = (string)portElement.Element("service").Attribute("extrainfo");
                }

                // Picks the most detailed form available: name, product and version; then name and
                // product; then name alone. The non-short-circuit & is harmless here because every
                // operand is a plain comparison.
                if (name != string.Empty & product != string.Empty & version != string.Empty)
                {
                    if (extrainfo != string.Empty)
                    {
                        vuln.ServiceName = name;
                        vuln.PluginOutput = $"{name}, {product}, {version}, {extrainfo}";
                        vuln.Description = $"The service {name} (product: {product}, version: {version}, extrainfo: {extrainfo}) was found to be listening on port {vuln.Port}/{vuln.Protocol}";
                    }
                    else
                    {
                        vuln.ServiceName = name;
                        vuln.PluginOutput = $"{name}, {product}, {version}";
                        vuln.Description = $"The service {name} (product: {product}, version: {version}) was found to be listening on port {vuln.Port}/{vuln.Protocol}";
                    }
                }
                else if (name != string.Empty & product != string.Empty)
                {
                    if (extrainfo != string.Empty)
                    {
                        vuln.ServiceName = name;
                        vuln.PluginOutput = $"{name}, {product}, {extrainfo}";
                        vuln.Description = $"The service {name} (product: {product}, extrainfo: {extrainfo}) was found to be listening on port {vuln.Port}/{vuln.Protocol}";
                    }
                    else
                    {
                        vuln.ServiceName = name;
                        vuln.PluginOutput = $"{name}, {product}";
                        vuln.Description = $"The service {name} (product: {product}) was found to be listening on port {vuln.Port}/{vuln.Protocol}";
                    }
                }
                else if (name != string.Empty)
                {
                    // Example: port 80, protocol tcp and name "http" give "The service http was
                    // found to be listening on port 80/tcp".
                    vuln.ServiceName = name;
                    vuln.PluginOutput = $"{name}";
                    vuln.Description = $"The service {name} was found to be listening on port {vuln.Port}/{vuln.Protocol}";
                }
                // The tunnel value is appended to whatever PluginOutput and Description were built
                // above. If no name was found, both start empty, so only the tunnel suffix is
                // added. Example: tunnel "ssl" on 443/tcp gives the synopsis "Port 443/tcp (ssl)
                // was found to be open".
                if (tunnel != string.Empty)
                {
                    vuln.Synopsis = $"Port {vuln.Port}/{vuln.Protocol} ({tunnel}) was found to be open";
                    vuln.PluginOutput = vuln.PluginOutput + $" ({tunnel})";
                    vuln.Description = vuln.Description + $" ({tunnel})";
                }
                else
                {
                    // Whenever a service element is present, this synopsis is set before the port
                    // state is read.
                    vuln.Synopsis = $"Port {vuln.Port}/{vuln.Protocol} was found to be open";
                }
            }

            string state = string.Empty;


            // The state element itself is dereferenced without a null check, so a port element
            // without one throws here and ends the import.
            if (portElement.Element("state").Attribute("state") != null)
            {
                state = (string)portElement.Element("state").Attribute("state");
            }

            // The state fallback applies only when no service description was built. A port with a
            // described service keeps that text whatever its state.
            if (state.ToLower() == "open")
            {
                if (string.IsNullOrEmpty(vuln.Description))
                {
                    vuln.Description = $"Port {vuln.Port}/{vuln.Protocol} was found to be open";
                    vuln.Synopsis = $"Port {vuln.Port}/{vuln.Protocol} was found to be open";
                }
            }
            else if (string.IsNullOrEmpty(vuln.Description))
            {
                vuln.Description = $"Port {vuln.Port}/{vuln.Protocol} was found to be closed";
                vuln.Synopsis = $"Port {vuln.Port}/{vuln.Protocol} was found to be closed";
            }
            return vuln;
        }

    }
}
