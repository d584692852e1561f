/*
 * Prepares database contents through a DataContext that the caller passes in: configuration
 * defaults, one development login, a randomly generated test data set, and reference rows for
 * report templates, importers, exporters and a default export profile. The defaults and reference
 * seeders check what already exists. They insert only what is missing and move known older
 * importer and exporter rows to the current version, so they can run on every start. Seed builds a
 * project → assessment → host → vulnerability graph from the private random helpers further down
 * and saves once per project. The class holds no state between calls, and each random helper
 * creates its own Random and draws from fixed in-code lists.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using FenveTix.Entities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Text;

namespace FenveTix.Helpers
{
    /// <summary>
    /// Static holder with no fields. Every method works only through the DataContext (and, for the
    /// user seeder, the UserManager) it receives, so callers decide when seeding runs and in which
    /// order.
    /// </summary>
    public static class DatabaseHelper
    {

        /// <summary>
        /// Ensures three configuration rows exist and adds any missing one with a starting value
        /// and the current local time. All changes are committed by a single SaveChangesAsync at
        /// the end. Only the report-creation lock is rewritten when it already exists; the other
        /// two rows keep whatever value is stored.
        /// </summary>
        public static async Task SetConfigurationDefaults(DataContext dataContext)
        {

            // The lookup matches the exact name constant. FirstOrDefaultAsync yields null when no
            // row exists, which selects the insert branch below. If several rows share the name,
            // only the first one returned is examined or reset.
            var createReport = await dataContext.Configurations.Where(x => x.ConfigName == ConfigurationHelpers.CreateReportLock).FirstOrDefaultAsync();
            if (createReport == null)
            {
                // A new lock row starts as "false", so report creation is not blocked on a fresh
                // database.
                dataContext.Configurations.Add(new Entities.Configuration()
                {
                    ConfigDate = DateTime.Now,
                    ConfigName = ConfigurationHelpers.CreateReportLock,
                    ConfigValue = "false"
                });
            }
            else { //override any old values
                // The test is a case-insensitive substring match, so values such as "true", "TRUE"
                // or "True " all count as set and are reset. A value without that substring, such
                // as "false" or "0", is left alone. As a result, every call of this method clears
                // a stored lock back to "false".
                if(createReport.ConfigValue.Contains("true", StringComparison.OrdinalIgnoreCase))
                {
                    createReport.ConfigValue = "false";
                    // The entity is already tracked from the query, so the property change alone
                    // would be saved. Update additionally marks every column of the row as
                    // modified.
                    dataContext.Update(createReport);
                }
            }

            // Unlike the lock, an existing registration row is never touched, so a value stored
            // later survives every call of this method.
            var allowUsersToRegister = await dataContext.Configurations.Where(x => x.ConfigName == ConfigurationHelpers.AllowUsersToRegister).FirstOrDefaultAsync();
            if (allowUsersToRegister == null)
            {
                // On a database without this row, registration starts switched off.
                dataContext.Configurations.Add(new Entities.Configuration()
                {
                    ConfigDate = DateTime.Now,
                    ConfigName = ConfigurationHelpers.AllowUsersToRegister,
                    ConfigValue = "false"
                });
            }

            // The retention setting is a day count stored as text; an existing row is left with
            // its current value.
            var keepTransformDays = await dataContext.Configurations.Where(x => x.ConfigName == ConfigurationHelpers.KeepProjectTransformLogsForDays).FirstOrDefaultAsync();
            if (keepTransformDays == null)
            {
                // New rows get "7" as text. Code that reads this setting has to parse it as a
                // number.
                dataContext.Configurations.Add(new Entities.Configuration()
                {
                    ConfigDate = DateTime.Now,
                    ConfigName = ConfigurationHelpers.KeepProjectTransformLogsForDays,
                    ConfigValue = "7" // default for new installations
                });
            }

            // One commit covers all three checks. If it throws, none of the rows added or reset by
            // this call are written.
            await dataContext.SaveChangesAsync();
        }

        /// <summary>
        /// Seeds a development user
        /// </summary>
        /// <param name="dataContext"></param>
        public static async Task SeedUsers(DataContext dataContext, UserManager<ApplicationUser> userManager)
        {
            //Only need to seed users for development. By default, all other users will register new user accounts
            if (dataContext.Users.Any())
            {
                // Any existing account, not only the development one, stops this method, so a
                // database with registered users never receives this login or its claim.
                return;
            }

            // The normalized email and user name are filled in by hand as uppercase copies,
            // because the store below saves the object as given. Email and phone are marked as
            // confirmed, so the account does not wait on any confirmation step.
            var user = new ApplicationUser
            {
                Email = "devuser@mail.example",
                NormalizedEmail = "DEVUSER@MAIL.EXAMPLE",
                UserName = "devuser@mail.example",
                NormalizedUserName = "DEVUSER@MAIL.EXAMPLE",
                PhoneNumber = "+111111111111",
                EmailConfirmed = true,
                PhoneNumberConfirmed = true,
                SecurityStamp = Guid.NewGuid().ToString("D")
            };

            // attach a license file to our dev user
            var license = new FenveTix.Entities.License
            {
                ApplicationUser = user,
                FileName = "mp_test.nlic"                
            };
            // Adding the license also starts tracking the user it references through its
            // navigation property. Both rows are therefore written by the same save, and EF fills
            // in the license's link to the user.
            dataContext.Add(license);

            // The hash comes from a default PasswordHasher and is assigned directly. The user
            // manager's password validators are not applied on this path.
            user.PasswordHash = new PasswordHasher<ApplicationUser>().HashPassword(user, "<dev-user-password>");
            // The store works on the same DataContext, so its CreateAsync saves the pending
            // license together with the user. The claim is added only after this await, so it
            // refers to a user row that already exists.
            var userStore = new UserStore<ApplicationUser>(dataContext);
            await userStore.CreateAsync(user);

            // set admin role
            await userManager.AddClaimAsync(user, new Claim("role", "UserAdministrator"));


        }


        /// <summary>
        /// Seeds random data for testing
        /// </summary>
        public static void Seed(DataContext dataContext)
        {
            // A row in either table counts as already seeded. Projects and transforms are not
            // checked, so a database holding only those still gets a full random data set and
            // another example transform.
            if (dataContext.Hosts.Any() || dataContext.Vulnerabilities.Any())
            {
                // do not seed if already seeded
                return;
            }

            // These limits feed Random.Next, whose upper bound is exclusive. The traces below show
            // what each one allows.
            int numberOfProjects = 2;
            int maxNumberOfAssessments = 3;
            int maxNumberOfReportSets = 5;
            int maxNumberOfHosts = 20;


            // Each iteration builds one project graph in memory and saves it before the next one
            // starts. If a save fails partway, the earlier projects are already committed.
            for (int projectIndex = 0; projectIndex < numberOfProjects; projectIndex++)
            {
                var project = GenerateProject();
                // One Random per project supplies the assessment, report-set and host counts
                // inside it.
                Random random = new Random();
                // Next(2, 3) can only return 2, so every project gets exactly two assessments.
                int localAssessments = random.Next(2, maxNumberOfAssessments);
                for (int assessment = 0; assessment < localAssessments; assessment++)
                {
                    var assessmentObj = GenerateAssessment();

                    // Next(1, 5) yields 1 to 4 passes of the host loop below.
                    int localReports = random.Next(1, maxNumberOfReportSets);
                    // No report-set entity is created. The loop only repeats host generation, so
                    // an assessment ends up with between 5 hosts (one pass of 5) and 76 hosts
                    // (four passes of 19).
                    for (int reportSet = 0; reportSet < localReports; reportSet++)
                    {
                        // Next(5, 20) gives 5 to 19 hosts per pass.
                        int localHostsInReport = random.Next(5, maxNumberOfHosts);
                        for (int localHost = 0; localHost < localHostsInReport; localHost++)
                        {
                            // One random pick yields the display name, NetBIOS name and FQDN
                            // together, so the three agree with each other.
                            GetRandomNameNetbiosFqdn(out string name, out string netbiosName, out string fqdn);
                            // Every descriptive field comes from an independent draw. Operating
                            // system, system type and name do not depend on each other.
                            var host = new Host
                            {
                                Assessment = assessmentObj,
                                Ip = GetRandomIpAddress(),
                                Name = name,
                                MacAddress = GetRandomMacAddress(),
                                SystemType = GetSystemType(),
                                Description = GetRandomText(500),
                                OperatingSystem = GetRandomOperatingSystem(),
                                Fqdn = fqdn,
                                NetbiosName = netbiosName

                            };
                            // Host.Vulnerabilities must already be a non-null list for AddRange.
                            // Each host gets its own list of 3 to 49 generated findings.
                            host.Vulnerabilities.AddRange(GenerateVulnerabilities());
                            // A host is attached both through its Assessment property and by
                            // joining the assessment's Hosts list.
                            assessmentObj.Hosts.Add(host);
                        }

                    }
                    // The assessment joins the project only after all its hosts are attached, so
                    // the whole graph is in place before the project is added.
                    project.Assessments.Add(assessmentObj);
                }
                // Adding the root makes EF track every assessment, host and vulnerability
                // reachable from it as new rows. The SaveChanges that follows inserts them all.
                dataContext.Add(project);
                dataContext.SaveChanges();
            }

            // A single example transform with one output plugin id and two inputs, one optional
            // and one required. It is saved in its own SaveChanges after all projects.
            var transformSeedOne = new Transform()
            {
                Name = "My Transform example",
                Description = "Just for testing",
                OutputPluginId = "12345",
                Inputs = new List<TransformInput>()
                {
                    new TransformInput() { PluginId="22222", IsRequired=false },
                    new TransformInput() { PluginId="33333", IsRequired=true }
                }
            };
            dataContext.Add(transformSeedOne);
            dataContext.SaveChanges();


        }


        /// <summary>
        /// Adds each built-in report template, importer, exporter and a default export profile when
        /// missing. It also raises known older importer and exporter rows to the current version,
        /// with the current description and feature flags. All changes are only tracked until the
        /// single SaveChanges at the end, so each existence check queries only what was saved
        /// before this call.
        /// </summary>
        public static void SeedProductionDatabase(DataContext dataContext)
        {

            // Templates are keyed by exact name plus version "1.0". A row with the same name but
            // another version does not count, so a 1.0 row would be added beside it. Existing
            // template rows are never updated.
            if (!dataContext.Templates.Any(x => x.Name == "Repeat information for each host" && x.Version == "1.0"))
            {
                // Every template seeded here sets the multicell-table option to true and uses the
                // same creator label. Only the names, files, descriptions and created dates
                // differ.
                var template1 = new Template()
                {

                    Name = "Repeat information for each host",
                    Version = "1.0",
                    ImageName = "Repeat information for each host.png",
                    TemplateFileName = "Repeat information for each host.docx",
                    Description = "This template presents information repeated for each host. Information about the number of vulnerabilities are presented and also a table with information about each identified vulnerability.",
                    CreatedBy = "MeldeVex",
                    Created = DateTime.ParseExact("2022-07-05", "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    OptionInsertNewLineAfterMulticellBasedTable = true

                };

                // The row is only tracked here; the SaveChanges at the end of the method inserts
                // it.
                dataContext.Add(template1);
            }

            // Same check as above. Templates are independent, so a database missing only some of
            // them receives just those.
            if (!dataContext.Templates.Any(x => x.Name == "Vulnerability table with detailed information about affected host" && x.Version == "1.0"))
            {
                var template2 = new Template()
                {

                    Name = "Vulnerability table with detailed information about affected host",
                    Version = "1.0",
                    ImageName = "Vulnerability table with detailed information about affected host.png",
                    TemplateFileName = "Vulnerability table with detailed information about affected host.docx",
                    Description = "This template can be used to present important information about a vulnerability. Information is also presented about each host that is affected by a vulnerability. This template consists of three sub tables which will be merged into a single table when processed by MeldeVex.",
                    CreatedBy = "MeldeVex",
                    Created = DateTime.ParseExact("2022-07-05", "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    OptionInsertNewLineAfterMulticellBasedTable = true

                };

                dataContext.Add(template2);
            }

            // The existence test uses Name and Version only. The image and document file names
            // play no part in deciding whether the row is added.
            if (!dataContext.Templates.Any(x => x.Name == "Vulnerability table with affected hosts" && x.Version == "1.0"))
            {
                var template3 = new Template()
                {

                    Name = "Vulnerability table with affected hosts",
                    Version = "1.0",
                    ImageName = "Vulnerability table with affected host.png",
                    TemplateFileName = "Vulnerability table with affected hosts.docx",
                    Description = "This template presents important information about a vulnerability, including which hosts that are affected by the vulnerability.",
                    CreatedBy = "MeldeVex",
                    Created = DateTime.ParseExact("2022-07-05", "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    OptionInsertNewLineAfterMulticellBasedTable = true

                };


                dataContext.Add(template3);
            }

            // Each remaining template follows the same add-if-missing step with no upgrade branch.
            if (!dataContext.Templates.Any(x => x.Name == "Vulnerability assessment report" && x.Version == "1.0"))
            {
                var template4 = new Template()
                {

                    Name = "Vulnerability assessment report",
                    Version = "1.0",
                    ImageName = "Vulnerability assessment report.png",
                    TemplateFileName = "Vulnerability assessment report.docx",
                    Description = "An example of vulnerability assessment report, presenting multiple MeldeVex reporting features. ",
                    CreatedBy = "MeldeVex",
                    Created = DateTime.ParseExact("2022-07-05", "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    OptionInsertNewLineAfterMulticellBasedTable = true

                };


                dataContext.Add(template4);
            }

            if (!dataContext.Templates.Any(x => x.Name == "Content control pie chart" && x.Version == "1.0"))
            {
                var template5 = new Template()
                {

                    Name = "Content control pie chart",
                    Version = "1.0",
                    ImageName = "Content control pie chart.png",
                    TemplateFileName = "Content control pie chart.docx",
                    Description = "An example of the content control type Pie Chart.",
                    CreatedBy = "MeldeVex",
                    Created = DateTime.ParseExact("2022-07-05", "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    OptionInsertNewLineAfterMulticellBasedTable = true

                };


                dataContext.Add(template5);
            }

            if (!dataContext.Templates.Any(x => x.Name == "Content control bar chart" && x.Version == "1.0"))
            {
                var template6 = new Template()
                {

                    Name = "Content control bar chart",
                    Version = "1.0",
                    ImageName = "Content control bar chart.png",
                    TemplateFileName = "Content control bar chart.docx",
                    Description = "An example of the content control type Bar Chart.",
                    CreatedBy = "MeldeVex",
                    Created = DateTime.ParseExact("2022-07-05", "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    OptionInsertNewLineAfterMulticellBasedTable = true

                };


                dataContext.Add(template6);
            }

            if (!dataContext.Templates.Any(x => x.Name == "Content control repeat" && x.Version == "1.0"))
            {
                var template7 = new Template()
                {

                    Name = "Content control repeat",
                    Version = "1.0",
                    ImageName = "Content control repeat.png",
                    TemplateFileName = "Content control repeat.docx",
                    Description = "An example of the content control type Repeat. Please note that other content controls can be nestled within the report content control.",
                    CreatedBy = "MeldeVex",
                    Created = DateTime.ParseExact("2022-07-05", "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    OptionInsertNewLineAfterMulticellBasedTable = true

                };


                dataContext.Add(template7);
            }

            if (!dataContext.Templates.Any(x => x.Name == "Content control column based table" && x.Version == "1.0"))
            {
                var template8 = new Template()
                {

                    Name = "Content control column based table",
                    Version = "1.0",
                    ImageName = "Content control column based table.png",
                    TemplateFileName = "Content control column based table.docx",
                    Description = "An example of the content control type Column based table.",
                    CreatedBy = "MeldeVex",
                    Created = DateTime.ParseExact("2022-07-05", "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    OptionInsertNewLineAfterMulticellBasedTable = true

                };


                dataContext.Add(template8);
            }

            if (!dataContext.Templates.Any(x => x.Name == "Content control multicell based table" && x.Version == "1.0"))
            {
                var template9 = new Template()
                {

                    Name = "Content control multicell based table",
                    Version = "1.0",
                    ImageName = "Content control multicell based table.png",
                    TemplateFileName = "Content control multicell based table.docx",
                    Description = "An example of the content control type Multicell based table. ",
                    CreatedBy = "MeldeVex",
                    Created = DateTime.ParseExact("2022-07-05", "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    OptionInsertNewLineAfterMulticellBasedTable = true

                };


                dataContext.Add(template9);
            }

            // The file names here are capitalised differently from Name. Matching still uses only
            // Name and Version.
            if (!dataContext.Templates.Any(x => x.Name == "Assessment comparison" && x.Version == "1.0"))
            {
                var template10 = new Template()
                {

                    Name = "Assessment comparison",
                    Version = "1.0",
                    ImageName = "Assessment Comparison.png",
                    TemplateFileName = "Assessment Comparison.docx",
                    Description = "An example using the comparison features in MeldeVex. Compare hosts and vulnerabilities between two assessments. ",
                    CreatedBy = "MeldeVex",
                    Created = DateTime.ParseExact("2024-03-23", "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    OptionInsertNewLineAfterMulticellBasedTable = true

                };


                dataContext.Add(template10);
            }

            // The newest template in the list. Adding another one means another block of this
            // shape with a unique Name and Version pair.
            if (!dataContext.Templates.Any(x => x.Name == "Ten most vulnerable hosts" && x.Version == "1.0"))
            {
                var template11 = new Template()
                {

                    Name = "Ten most vulnerable hosts",
                    Version = "1.0",
                    ImageName = "Ten most vulnerable hosts.png",
                    TemplateFileName = "Ten most vulnerable hosts.docx",
                    Description = "Example showing the ten most vulnerable hosts based on CVSS V3 base score. ",
                    CreatedBy = "MeldeVex",
                    Created = DateTime.ParseExact("2025-07-03", "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    OptionInsertNewLineAfterMulticellBasedTable = true

                };


                dataContext.Add(template11);
            }

            // Importers are matched by their lowercased name, so a row stored in any letter case
            // counts as present. A missing importer is inserted directly at the current version.
            // Only when one exists can the else-if branch upgrade it.
            if (!dataContext.Importers.Any(x => x.Name.ToLower() == "burp".ToLower()))
            {

                // A new row starts at version 1.1 with the same description and feature flags that
                // the upgrade branch below writes. Fresh and upgraded databases therefore agree on
                // version, description and flags.
                var import_Burp_1_0 = new Importer()
                {
                    Name = "Burp",
                    Version = "1.1",
                    Description = "Import your results from Burp using the option to save to XML. Use the export option to Base64-encode HTTP requests and responses.",
                    HelpText = "",
                    FeatureSupportedApplySeverityFilter = true,
                    FeatureSupportedCalculateSeverityBasedOnCvssV3 = false,
                    FeatureSupportedFilterDuplicateVulnerabilities = true
                };


                dataContext.Add(import_Burp_1_0);
            }
            else if (dataContext.Importers.Any(x => x.Name.ToLower() == "burp".ToLower() && x.Version == "1.0"))
            {
                // patch the result
                var importer = dataContext.Importers.Where(x => x.Name.ToLower() == "burp".ToLower() && x.Version == "1.0").FirstOrDefault();
                // The Any check guarantees a match, so importer is not null unless the row changes
                // between the two queries. With several 1.0 rows, only the first returned is
                // upgraded per call. A row at any version other than 1.0 is left untouched.
                importer.Version = "1.1";
                importer.FeatureSupportedApplySeverityFilter = true;
                importer.FeatureSupportedCalculateSeverityBasedOnCvssV3 = false;
                importer.FeatureSupportedFilterDuplicateVulnerabilities = true;
                importer.Description = "Import your results from Burp using the option to save to XML. Use the export option to Base64-encode HTTP requests and responses.";
                // The row is already tracked. Update marks all its columns as modified, and the
                // write happens at the final SaveChanges.
                dataContext.Update(importer);

            }

            if (!dataContext.Importers.Any(x => x.Name.ToLower() == "coda".ToLower()))
            {

                // Severity filtering is off for this importer and duplicate filtering is on, both
                // on insert and on upgrade.
                var import_CODA_1_0 = new Importer()
                {
                    Name = "CODA",
                    Version = "1.1",
                    Description = "Import results from CODA Footprint (Technical Report). Export your data from CODA footprint to Excel (xlsx).",
                    HelpText = "To export your results from CODA, click Reports -> Technical Report -> Download as XLSX.",
                    FeatureSupportedApplySeverityFilter = false,
                    FeatureSupportedCalculateSeverityBasedOnCvssV3 = false,
                    FeatureSupportedFilterDuplicateVulnerabilities = true
                };


                dataContext.Add(import_CODA_1_0);
            }
            else if (dataContext.Importers.Any(x => x.Name.ToLower() == "coda".ToLower() && x.Version == "1.0"))
            {
                // patch the result
                var importer = dataContext.Importers.Where(x => x.Name.ToLower() == "coda".ToLower() && x.Version == "1.0").FirstOrDefault();
                importer.Version = "1.1";
                importer.FeatureSupportedApplySeverityFilter = false;
                importer.FeatureSupportedCalculateSeverityBasedOnCvssV3 = false;
                importer.FeatureSupportedFilterDuplicateVulnerabilities = true;
                importer.Description = "Import results from CODA Footprint (Technical Report). Export your data from CODA footprint to Excel (xlsx).";
                // This upgrade path also rewrites HelpText, so an upgraded row gets the same
                // export instructions as a new one.
                importer.HelpText = "To export your results from CODA, click Reports -> Technical Report -> Download as XLSX.";
                dataContext.Update(importer);
            }



            if (!dataContext.Importers.Any(x => x.Name.ToLower() == "crowdstrike".ToLower()))
            {

                // New rows start at 1.2. Duplicate filtering is off here and on the upgrade path
                // alike.
                var import_CrowdStrike_1_0 = new Importer()
                {
                    Name = "CrowdStrike",
                    Version = "1.2",
                    Description = "Import vulnerabilities from CrowdStrike Falcon Spotlight. Navigate to the vulnerabilities page in CrowdStrike Falcon Spotlight, click export and choose vulnerability.",
                    HelpText = "",
                    FeatureSupportedApplySeverityFilter = true,
                    FeatureSupportedCalculateSeverityBasedOnCvssV3 = false,
                    FeatureSupportedFilterDuplicateVulnerabilities = false
                };


                dataContext.Add(import_CrowdStrike_1_0);
            }
            else if (dataContext.Importers.Any(x => x.Name.ToLower() == "crowdstrike" && (x.Version == "1.0" || x.Version == "1.1")))
            {
                // patch the result
                var importer = dataContext.Importers.Where(x => x.Name.ToLower() == "crowdstrike".ToLower() && (x.Version == "1.0" || x.Version == "1.1")).FirstOrDefault();
                // The upgrade accepts either 1.0 or 1.1 and moves it straight to 1.2 in one call.
                // The else-if compares against an already lowercase literal without ToLower, which
                // gives the same match.
                importer.Version = "1.2";
                importer.FeatureSupportedApplySeverityFilter = true; // Update CrowdStrike importer for the Apply Severity Filter feature
                importer.FeatureSupportedCalculateSeverityBasedOnCvssV3 = false;
                importer.FeatureSupportedFilterDuplicateVulnerabilities = false;
                importer.Description = "Import vulnerabilities from CrowdStrike Falcon Spotlight. Navigate to the vulnerabilities page in CrowdStrike Falcon Spotlight, click export and choose vulnerability.";
                dataContext.Update(importer);
            }



            if (!dataContext.Importers.Any(x => x.Name.ToLower() == "csv".ToLower()))
            {

                // The CSV importer starts at 1.2 with severity and duplicate filtering both
                // enabled.
                var import_Csv_1_0 = new Importer()
                {
                    Name = "Csv",
                    Version = "1.2",
                    Description = "Import results from a CSV. To see available column names, please create a CSV export first. The export will contain all available column names. Please note that you do not have to include all columns when importing. ",
                    HelpText = "",
                    FeatureSupportedApplySeverityFilter = true,
                    FeatureSupportedCalculateSeverityBasedOnCvssV3 = false,
                    FeatureSupportedFilterDuplicateVulnerabilities = true
                };


                dataContext.Add(import_Csv_1_0);
            }
            else if (dataContext.Importers.Any(x => x.Name.ToLower() == "csv".ToLower() && (x.Version == "1.0" || x.Version == "1.1")))
            {
                // HelpText is not rewritten on this path, so an upgraded row keeps its old help
                // text while a new row gets an empty one. Rows at 1.0 or 1.1 both go straight to
                // 1.2.
                var importer = dataContext.Importers.Where(x => x.Name.ToLower() == "csv".ToLower() && (x.Version == "1.0" || x.Version == "1.1")).FirstOrDefault();
                importer.Version = "1.2";
                importer.FeatureSupportedApplySeverityFilter = true; // Update CSV importer for the Apply Severity Filter feature
                importer.FeatureSupportedCalculateSeverityBasedOnCvssV3 = false;
                importer.FeatureSupportedFilterDuplicateVulnerabilities = true;
                importer.Description = "Import results from a CSV. To see available column names, please create a CSV export first. The export will contain all available column names. Please note that you do not have to include all columns when importing. ";
                dataContext.Update(importer);
            }

            if (!dataContext.Importers.Any(x => x.Name.ToLower() == "ncats".ToLower()))
            {

                // New rows start at 1.1 with severity and duplicate filtering enabled and no help
                // text.
                var import_NCATS_1_0 = new Importer()
                {
                    Name = "NCATS",
                    Version = "1.1",
                    Description = "Import results from your National Cybersecurity Assessment & Technical Services (NCATS) scan. See https://www.us-cert.gov/ccubedvp/federal for more information.",
                    HelpText = "",
                    FeatureSupportedApplySeverityFilter = true,
                    FeatureSupportedCalculateSeverityBasedOnCvssV3 = false,
                    FeatureSupportedFilterDuplicateVulnerabilities = true
                };


                dataContext.Add(import_NCATS_1_0);
            }
            else if (dataContext.Importers.Any(x => x.Name.ToLower() == "ncats".ToLower() && x.Version == "1.0"))
            {
                // patch the result
                var importer = dataContext.Importers.Where(x => x.Name.ToLower() == "ncats".ToLower() && x.Version == "1.0").FirstOrDefault();
                // The upgrade rewrites the description and clears the help text, so upgraded and
                // new rows end identical in these fields.
                importer.Description = "Import results from your National Cybersecurity Assessment & Technical Services (NCATS) scan. See https://www.us-cert.gov/ccubedvp/federal for more information.";
                importer.HelpText = "";
                importer.Version = "1.1";
                importer.FeatureSupportedApplySeverityFilter = true;
                importer.FeatureSupportedCalculateSeverityBasedOnCvssV3 = false;
                importer.FeatureSupportedFilterDuplicateVulnerabilities = true;
                dataContext.Update(importer);

            }

            if (!dataContext.Importers.Any(x => x.Name.ToLower() == "nessus".ToLower()))
            {

                // New rows start at 1.2. This is the only importer seeded here with CVSS v3
                // severity calculation enabled.
                var importNessus_1_2 = new Importer()
                {
                    Name = "Nessus",
                    Version = "1.2",
                    Description = "Import your Nessus scan results by using the Nessus export to XML which saves data into a .nessus file format. Nessus file format v2 is supported.",
                    HelpText = "",
                    FeatureSupportedApplySeverityFilter = true,
                    FeatureSupportedCalculateSeverityBasedOnCvssV3 = true,
                    FeatureSupportedFilterDuplicateVulnerabilities = true
                };


                dataContext.Add(importNessus_1_2);
            }
            else if (dataContext.Importers.Any(x => x.Name.ToLower() == "nessus".ToLower() && x.Version == "1.1"))
            {
                // patch version
                var importer = dataContext.Importers.Where(x => x.Name.ToLower() == "nessus".ToLower() && x.Version == "1.1").FirstOrDefault();
                // A 1.1 row is raised to 1.2 with the full current description and flags.
                importer.Description = "Import your Nessus scan results by using the Nessus export to XML which saves data into a .nessus file format. Nessus file format v2 is supported.";
                importer.HelpText = "";
                importer.Version = "1.2";
                importer.FeatureSupportedApplySeverityFilter = true;
                importer.FeatureSupportedCalculateSeverityBasedOnCvssV3 = true;
                importer.FeatureSupportedFilterDuplicateVulnerabilities = true;
                dataContext.Update(importer);
            }
            else if (dataContext.Importers.Any(x => x.Name.ToLower() == "nessus".ToLower() && x.Version == "1.0"))
            {
                // patch version
                var importer = dataContext.Importers.Where(x => x.Name.ToLower() == "nessus".ToLower() && x.Version == "1.0").FirstOrDefault();
                // This branch comes after the 1.1 test in the same else-if chain. A 1.0 row
                // therefore moves only to 1.1 in this call. Once saved, the next call's 1.1 branch
                // raises it to 1.2. The flags written here already equal the 1.2 values, so only
                // Version differs in between.
                importer.Description = "Import your Nessus scan results by using the Nessus export to XML which saves data into a .nessus file format. Nessus file format v2 is supported.";
                importer.HelpText = "";
                importer.Version = "1.1";
                importer.FeatureSupportedApplySeverityFilter = true;
                importer.FeatureSupportedCalculateSeverityBasedOnCvssV3 = true;
                importer.FeatureSupportedFilterDuplicateVulnerabilities = true;
                dataContext.Update(importer);
            }

            if (!dataContext.Importers.Any(x => x.Name.ToLower() == "nexpose".ToLower()))
            {

                // This importer is the only one whose help text is non-empty on both the insert
                // and the upgrade path. The text recommends running with duplicate filtering off.
                var import_Nexpose_1_0 = new Importer()
                {
                    Name = "Nexpose",
                    Version = "1.1",
                    Description = "Import your Nexpose report using Nexpose XML export.",
                    HelpText = "Please note that Nexpose can have multiple findings with the same ID. It is therefore recommended to run the import with the option 'Filter Duplicate' unchecked.",
                    FeatureSupportedApplySeverityFilter = true,
                    FeatureSupportedCalculateSeverityBasedOnCvssV3 = false,
                    FeatureSupportedFilterDuplicateVulnerabilities = true
                };


                dataContext.Add(import_Nexpose_1_0);
            }
            else if (dataContext.Importers.Any(x => x.Name.ToLower() == "nexpose".ToLower() && x.Version == "1.0"))
            {
                // patch version
                var importer = dataContext.Importers.Where(x => x.Name.ToLower() == "nexpose".ToLower() && x.Version == "1.0").FirstOrDefault();
                importer.Description = "Import your Nexpose report using Nexpose XML export.";
                importer.HelpText = "Please note that Nexpose can have multiple findings with the same ID. It is therefore recommended to run the import with the option 'Filter Duplicate' unchecked.";
                importer.Version = "1.1";
                importer.FeatureSupportedApplySeverityFilter = true;
                importer.FeatureSupportedCalculateSeverityBasedOnCvssV3 = false;
                importer.FeatureSupportedFilterDuplicateVulnerabilities = true;
                dataContext.Update(importer);
            }

            if (!dataContext.Importers.Any(x => x.Name.ToLower() == "nmap".ToLower()))
            {
                // New rows start at 1.1 with severity filtering off and duplicate filtering on.
                // The upgrade below writes the same values.
                var import_Nmap_1_1 = new Importer()
                {
                    Name = "Nmap",
                    Version = "1.1",
                    Description = "Imports your scan results from Nmap. Run nmap with the \"-sSV\" option and save to XML using the \"-oX\" option. Please note that this feature is limited to handle port status and service version information (protocol, version, application).",
                    HelpText = "",
                    FeatureSupportedApplySeverityFilter = false,
                    FeatureSupportedCalculateSeverityBasedOnCvssV3 = false,
                    FeatureSupportedFilterDuplicateVulnerabilities = true
                };


                dataContext.Add(import_Nmap_1_1);
            }
            else if (dataContext.Importers.Any(x => x.Name.ToLower() == "nmap".ToLower() && x.Version == "1.0"))
            {
                // patch the result
                var importer = dataContext.Importers.Where(x => x.Name.ToLower() == "nmap".ToLower() && x.Version == "1.0").FirstOrDefault();
                importer.Description = "Imports your scan results from Nmap. Run nmap with the \"-sSV\" option and save to XML using the \"-oX\" option. Please note that this feature is limited to handle port status and service version information (protocol, version, application).";
                importer.HelpText = "";
                importer.Version = "1.1";
                importer.FeatureSupportedApplySeverityFilter = false;
                importer.FeatureSupportedCalculateSeverityBasedOnCvssV3 = false;
                importer.FeatureSupportedFilterDuplicateVulnerabilities = true;
                dataContext.Update(importer);
            }

            if (!dataContext.Importers.Any(x => x.Name.ToLower() == "openvas".ToLower()))
            {
                // Duplicate filtering is off for this importer on both paths, while severity
                // filtering is on.
                var import_OpenVAS_1_0 = new Importer()
                {
                    Name = "OpenVAS",
                    Version = "1.1",
                    Description = "Import your results from OpenVAS using OpenVAS functionality to export to XML.",
                    HelpText = "",
                    FeatureSupportedApplySeverityFilter = true,
                    FeatureSupportedCalculateSeverityBasedOnCvssV3 = false,
                    FeatureSupportedFilterDuplicateVulnerabilities = false
                };


                dataContext.Add(import_OpenVAS_1_0);
            }
            else if (dataContext.Importers.Any(x => x.Name.ToLower() == "openvas".ToLower() && x.Version == "1.0"))
            {
                // patch the result
                var importer = dataContext.Importers.Where(x => x.Name.ToLower() == "openvas".ToLower() && x.Version == "1.0").FirstOrDefault();
                importer.Description = "Import your results from OpenVAS using OpenVAS functionality to export to XML.";
                importer.HelpText = "";
                importer.Version = "1.1";
                importer.FeatureSupportedApplySeverityFilter = true;
                importer.FeatureSupportedCalculateSeverityBasedOnCvssV3 = false;
                importer.FeatureSupportedFilterDuplicateVulnerabilities = false;
                dataContext.Update(importer);
            }


            if (!dataContext.Importers.Any(x => x.Name.ToLower() == "owaspzap".ToLower()))
            {
                // New rows start at 1.1 with both filters enabled and an empty help text, matching
                // the upgrade branch.
                var import_OwaspZap_1_0 = new Importer()
                {
                    Name = "OwaspZap",
                    Version = "1.1",
                    Description = "Import your results from OWASP ZAP results, saved in XML format.",
                    HelpText = "",
                    FeatureSupportedApplySeverityFilter = true,
                    FeatureSupportedCalculateSeverityBasedOnCvssV3 = false,
                    FeatureSupportedFilterDuplicateVulnerabilities = true
                };


                dataContext.Add(import_OwaspZap_1_0);
            }
            else if (dataContext.Importers.Any(x => x.Name.ToLower() == "owaspzap".ToLower() && x.Version == "1.0"))
            {
                // patch the result
                var importer = dataContext.Importers.Where(x => x.Name.ToLower() == "owaspzap".ToLower() && x.Version == "1.0").FirstOrDefault();
                importer.Description = "Import your results from OWASP ZAP results, saved in XML format.";
                importer.HelpText = "";
                importer.Version = "1.1";
                importer.FeatureSupportedApplySeverityFilter = true;
                importer.FeatureSupportedCalculateSeverityBasedOnCvssV3 = false;
                importer.FeatureSupportedFilterDuplicateVulnerabilities = true;
                dataContext.Update(importer);
            }

            if (!dataContext.Importers.Any(x => x.Name.ToLower() == "qualys".ToLower()))
            {
                // New rows start at 1.3 with severity filtering off.
                var import_Qualys_1_0 = new Importer()
                {
                    Name = "Qualys",
                    Version = "1.3",
                    Description = "Import results from Qualys using the Qualys 'Scan Report' report in XML format.",
                    HelpText = "Export your results from Qualys by clicking Reports -> Scan Report -> Template Based -> Select 'Host Based Findings' OR 'Scan Based Findings'.",
                    FeatureSupportedApplySeverityFilter = false,
                    FeatureSupportedCalculateSeverityBasedOnCvssV3 = false,
                    FeatureSupportedFilterDuplicateVulnerabilities = true
                };


                dataContext.Add(import_Qualys_1_0);
            }
            else if (dataContext.Importers.Any(x => x.Name.ToLower() == "qualys".ToLower() && (x.Version == "1.0" || x.Version == "1.1" || x.Version == "1.2")))
            {
                // patch version
                var importer = dataContext.Importers.Where(x => x.Name.ToLower() == "qualys".ToLower() && (x.Version == "1.0" || x.Version == "1.1" || x.Version == "1.2")).FirstOrDefault();
                // Any of 1.0, 1.1 or 1.2 goes straight to 1.3 in a single call, with description
                // and help text replaced.
                importer.Description = "Import results from Qualys using the Qualys 'Scan Report' report in XML format.";
                importer.HelpText = "Export your results from Qualys by clicking Reports -> Scan Report -> Template Based -> Select 'Host Based Findings' OR 'Scan Based Findings'.";
                importer.Version = "1.3";
                importer.FeatureSupportedApplySeverityFilter = false;
                importer.FeatureSupportedCalculateSeverityBasedOnCvssV3 = false;
                importer.FeatureSupportedFilterDuplicateVulnerabilities = true;
                dataContext.Update(importer);
            }


            // Exporter names are compared exactly here, unlike the lowercased importer checks. A
            // row stored as "csv" would not count, and a second row would be added.
            if (!dataContext.Exporters.Any(x => x.Name == "Csv"))
            {

                var export_Csv = new Exporter()
                {
                    Name = "Csv",
                    Version = "1.1",
                    Description = "Export your assessment to a CSV file.",
                    HelpText = ""
                };


                dataContext.Add(export_Csv);
            }
            // This is a separate if, not an else-if. It still cannot touch a row added just above
            // in this call, because Any runs as a database query and the new row is only tracked,
            // not yet saved.
            if (dataContext.Exporters.Any(x => x.Name == "Csv" && (x.Version == "1.0")))
            {
                // version bump
                var exporter = dataContext.Exporters.Where(x => x.Name == "Csv" && x.Version == "1.0").FirstOrDefault();
                exporter.Version = "1.1";
                exporter.Description = "Export your assessment to a CSV file.";
                dataContext.Update(exporter);
            }

            // Exact name comparison again. New rows start at 1.2, and rows at 1.0 or 1.1 are
            // raised to 1.2 with a fresh description.
            if (!dataContext.Exporters.Any(x => x.Name == "Nessus"))
            {

                var export_Nessus = new Exporter()
                {
                    Name = "Nessus",
                    Version = "1.2",
                    Description = "Export your assessment to .nessus file format.",
                    HelpText = ""
                };

                dataContext.Add(export_Nessus);
            }
            else if (dataContext.Exporters.Any(x => x.Name == "Nessus" && (x.Version == "1.0" || x.Version == "1.1")))
            {
                // version bump
                var exporter = dataContext.Exporters.Where(x => x.Name == "Nessus" && (x.Version == "1.0" || x.Version == "1.1")).FirstOrDefault();
                exporter.Version = "1.2";
                exporter.Description = "Export your assessment to .nessus file format.";
                dataContext.Update(exporter);
            }

            // Matched case-insensitively and inserted at 1.0. There is no upgrade path, so an
            // existing row keeps its stored version and description.
            if (!dataContext.Exporters.Any(x => x.Name.ToLower() == "sqlite".ToLower()))
            {
                var export_SQLiteExport = new Exporter()
                {
                    Name = "Sqlite",
                    Version = "1.0",
                    Description = "Export your assessment to .sqlite database file. The SQLite export is especially useful for template developers, offering a practical way to experiment with and refine SQLite queries. Please note that the table name is QueryTable in the exported SQLite database. This name has to be replaced with %TABLENAME% when used in MeldeVex Portal templates.",
                    HelpText = ""
                };

                dataContext.Add(export_SQLiteExport);
            }

            // Same add-if-missing rule as the previous exporter, with no upgrade path.
            if (!dataContext.Exporters.Any(x => x.Name.ToLower() == "excel".ToLower()))
            {
                var export_Excel = new Exporter()
                {
                    Name = "Excel",
                    Version = "1.0",
                    Description = "Export your assessment to an Excel (xlsx) file. You can use export profiles to specify which columns to include and their sort order.",
                    HelpText = ""
                };

                dataContext.Add(export_Excel);
            }

            // The check is for any profile at all, not for this one by name. A database that
            // already holds other profiles gets no default.
            if (!dataContext.ExcelExportProfiles.Any())
            {
                // The profile's own description says it includes all columns. It does this with
                // the except flag set and an empty selection list.
                var excelExportProfile = new ExcelExportProfile()
                {
                    Name = "Include all columns",
                    Description = "Include all columns in the Excel export.",
                    Created = DateTime.Now,
                    Updated = DateTime.Now,
                    IncludeAllColumnsExcept = true,
                    SelectedColumns = new List<string>()
                };

                dataContext.Add(excelExportProfile);
            }

            // One commit for every template, importer, exporter and profile change made above.
            dataContext.SaveChanges();
        }



        /**
         * Support methods for generating a ranodm seed to the database
         */
        public static string GetSystemType()
        {
            // rand.Next(arr.Length) returns 0 to Length − 1, so every entry can be picked and the
            // index never overruns. Each list picker below uses the same pattern.
            string[] arr = { "general-purpose", "phone", "server", "client" };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }

        public static string GetRandomMacAddress()
        {
            Random random = new Random();
            // Six bytes make the six groups of a MAC-style address.
            var buffer = new byte[6];
            random.NextBytes(buffer);
            // Each byte becomes two uppercase hex digits plus a colon, and TrimEnd drops the last
            // colon. For example, bytes 10, 255, 0, 1, 2, 3 give "0A:FF:00:01:02:03".
            var result = string.Concat(buffer.Select(x => string.Format("{0}:", x.ToString("X2"))).ToArray());
            return result.TrimEnd(':');
        }

        /**
         * Generates new Project
         */
        private static Project GenerateProject()
        {

            // Created falls between the fixed start date and today. Updated is drawn from Created
            // onward, so Updated is never earlier than Created.
            var myDate = GenerateScanStartOrEndDateTime(new DateTime(2000, 1, 1));

            return new Project
            {
                Name = GenerateProjectName(),
                Description = GenerateProjectDescription(),
                Created = myDate,
                Updated = GenerateScanStartOrEndDateTime(myDate),
                Status = GenerateProjectStatus()

            };

        }

        /**
         * Generate random project status
         */
        private static string GenerateProjectStatus()
        {
            // Each of the four statuses is equally likely.
            string[] arr = { "Open", "Ongoing", "Finished", "Closed" };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }


        /**
         * Generate random project name
         */
        private static string GenerateProjectName()
        {
            // The project name is picked uniformly from a fixed list, so several generated
            // projects can share a name.
            string[] arr = { "THE secret project", "Internal business", "Customer X", "Regluar audit", "None of concern", "Something fun!", "Lets partey!", "Quarter 1 project", "Classified project" };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }

        /**
         * Generate random project description
         */
        private static string GenerateProjectDescription()
        {
            // Descriptions are drawn independently of the name, so any name can pair with any
            // description.
            string[] arr = { "This is a highly normal project", "This is where you would describe your project", "Nothing unsual here - keep moving", "Just for fun" };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }


        /**
         * Generates new Assessment
         */
        private static Assessment GenerateAssessment()
        {
            // StartDate and Created come from independent draws with different base dates, so
            // Created can fall before or after the scan window.
            var baseFauxDate = GenerateScanStartOrEndDateTime(new DateTime(2019, 1, 1));
            var createdDate = GenerateScanStartOrEndDateTime(new DateTime(1900, 1, 1));

            // Only EndDate ≥ StartDate and Updated ≥ Created are guaranteed, since each of those
            // is drawn starting from the other value.
            return new Assessment
            {
                Name = GenerateAssessmentName(),
                Customer = GenerateCustomer(),
                Description = GenerateScanDescription(),
                Limitations = GenerateLimitation(),
                Scope = GenerateScope(),
                StartDate = baseFauxDate,
                EndDate = GenerateScanStartOrEndDateTime(baseFauxDate),
                Status = GenerateAssessmentStatus(),
                Created = createdDate,
                Updated = GenerateScanStartOrEndDateTime(createdDate),
            };
        }

        private static string GenerateScope()
        {
            // Scope and limitation are drawn independently, so a generated assessment can pair any
            // scope with any limitation.
            string[] arr = { "All publically discoverable services", "192.168.1.1 - 192.168.1.255", "All services" };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }

        private static string GenerateLimitation()
        {
            string[] arr = { "N/A", "Only scan 192.168.1.1-->192.168.1.100", "Publically available services only" };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }

        /**
         * Generate random Assessment name
         */
        private static string GenerateAssessmentName()
        {
            // The assessment name is drawn separately from the customer, so name and customer need
            // not match.
            string[] arr = { "Acme Consulting Q3", "Internal IT", "January Scan - Internal", "January Scan - DMZ" };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }

        /**
        * Generate random Assessment status
        */
        private static string GenerateAssessmentStatus()
        {
            // Five statuses, one more than the project list, each equally likely.
            string[] arr = { "Open", "Ongoing", "Assigned", "Finished", "Closed" };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }


        /**
       * Generate  random customer for a report instance
       */
        private static string GenerateCustomer()
        {
            // The customer label is drawn uniformly from four fixed values.
            string[] arr = { "Acme Consulting", "Internal", "N/A", "Big Corp" };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }

        /// <summary>
        /// Picks one of four tool labels with equal chance.
        /// </summary>
        private static string GenerateScanSourceTool()
        {
            string[] arr = { "Nessus", "Tenable.IO", "Burp Suite", "Nmap" };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }

        private static string GenerateScanSourceName()
        {
            // Verbatim strings keep the backslashes of these Windows-style paths as written.
            string[] arr = { @"c:\users\analyst\myScans\scan20210101.nessus", @"c:\mydocuments\somescan.scan" };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }

        private static string GenerateScanName()
        {
            string[] arr = { "internal january", "DMZ scan", "Q1 scan", "publically exposed services", "compliance", "port scan" };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }

        private static string GenerateScanDescription()
        {
            string[] arr = { "Scan performed on customer premises. ", "Scan performed in a black-box manner", "Default vulnerability scan", "Part of penetrationtest" };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }

        /**
         * Generates a random date (DateTime) between start and today.
         */
        private static DateTime GenerateScanStartOrEndDateTime(DateTime start)
        {
            // Example: with a start exactly 10 days before today at midnight, numberOfDays is 10.
            // The method adds 0 to 9 days, then 0–23 hours, 0–59 minutes and 0–59 seconds, so the
            // result lies between the start and just before today's midnight.
            Random rand = new Random();

            // TimeSpan.Days keeps only whole days. A start less than a day before today gives 0:
            // Next(0) returns 0 and only the time offset is added. A start more than a day after
            // today gives a negative count, which Next rejects with ArgumentOutOfRangeException.
            var numberOfDays = (DateTime.Today - start).Days;
            var date = start.AddDays(rand.Next(numberOfDays));
            date = date.AddHours(rand.Next(0, 24));                       // add a random period of time to the start time
            date = date.AddMinutes(rand.Next(0, 60));
            return date.AddSeconds(rand.Next(0, 60));
        }

        /**
         * Generate a list of random vulnerabilities based on what we know from running Nessus scans. 
         */
        private static List<Vulnerability> GenerateVulnerabilities()
        {
            // The list holds 3 to 49 findings, since Next(3, 50) excludes 50.
            List<Vulnerability> reportItemList = new List<Vulnerability>();
            Random reportItemGenerator = new Random();
            int numberOfreportItems = reportItemGenerator.Next(3, 50);

            for (int reportItemCount = 0; reportItemCount < numberOfreportItems; reportItemCount++)
            {
                var vulnerability = new Vulnerability();
                // Plugin ids 0 to 9999 are drawn independently, so two findings on one host can
                // share an id.
                vulnerability.PluginId = reportItemGenerator.Next(0, 10000).ToString();
                vulnerability.Port = GetRandomPort();
                vulnerability.PluginName = GetRandomPluginName();
                int severity = GetRandomSeverityNumber();
                // A severity of 0 to 4 is passed to SetSeverity, which decides how it is stored on
                // the vulnerability.
                vulnerability.SetSeverity(severity);
                // The requested lengths of 500, 50 and 150 characters all stay below the shortest
                // text that GetRandomText can build.
                vulnerability.Description = GetRandomText(500);
                vulnerability.Protocol = GetRandomProtocol();
                vulnerability.ServiceName = GetRandomServiceName();
                vulnerability.PluginOutput = GetRandomText(500);
                vulnerability.Synopsis = GetRandomText(50);
                vulnerability.Solution = GetRandomText(150);
                reportItemList.Add(vulnerability);
            }

            return reportItemList;
        }


        private static int GetRandomSeverityNumber()
        {
            // Five values, each equally likely, so severity 0 is as common as severity 4.
            int[] arr = { 0, 1, 2, 3, 4 };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }


        private static string GetRandomServiceName()
        {
            // The service name is drawn independently of the port and protocol, so combinations
            // such as an SSH service on port 80 can occur.
            string[] arr = { "http", "cifs", "ftp", "dns", "mysql", "postgresql", "smb", "smtp", "ssh", "telnet", "www", "x11", "vnc", "rlogin" };

            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }

        private static string GetRandomProtocol()
        {
            // TCP and UDP are equally likely and are not tied to the chosen port.
            string[] arr = { "tcp", "udp" };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }

        /**
         * Get a random plugin name from a hard-coded list of plugin names.
         */
        private static string GetRandomPluginName()
        {
            // Only four plugin names exist, so many findings share a name while carrying different
            // random plugin ids.
            string[] arr = { "SSL misconfiguration", "TCP port detection", "Remote code execution", "Weak hash algorithm" };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }

        /**
         * Get a random port from a hard-coded list of ports
         */
        private static int GetRandomPort()
        {
            // One of six fixed port numbers, each equally likely.
            int[] arr = { 80, 443, 8080, 8043, 22, 1433 };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }

        /**
         * Get a random IP address.
         */
        private static string GetRandomIpAddress()
        {
            Random getRandom = new Random();
            return getRandom.Next(1, 255) + "." + getRandom.Next(0, 255) + "." +
                   getRandom.Next(0, 255) + "." + getRandom.Next(0, 255);
        }

        /**
         * Generate a random text sample. It's pure lorem ipsum words chosen at
         * random and combined to composed text blocks.
         */
        private static string GetRandomText(int length)
        {
            string[] words = { "lorem", "ipsum", "dolor", "sit", "amet", "consectetuer",
                    "adipiscing", "elit", "sed", "diam", "nonummy", "nibh", "euismod",
                    "tincidunt", "ut", "laoreet", "dolore", "magna", "aliquam", "erat" };
            var rand = new Random();
            // The three counts are drawn once per call, so every sentence in one result has the
            // same word count and every paragraph the same sentence count.
            int numSentences = rand.Next(5, 25);
            // Lower bounds set the minimum size. Two paragraphs of five sentences of 25 words
            // each, where the shortest word "ut" has 2 letters, give at least 76 characters per
            // sentence and about 762 in total. That is enough for every length requested in this
            // class.
            int numWords = rand.Next(25, 150);
            int numParagraphs = rand.Next(2, 8);
            var builder = new StringBuilder();

            for (int p = 0; p < numParagraphs; p++)
            {
                for (int s = 0; s < numSentences; s++)
                {
                    for (int w = 0; w < numWords; w++)
                    {
                        // A space goes only between words. The ". " after each sentence supplies
                        // the gap before the next one.
                        if (w > 0)
                        {
                            builder.Append(' ');
                        }

                        builder.Append(words[rand.Next(words.Length)]);
                    }

                    builder.Append(". ");
                }

                // The paragraph break follows the last sentence's ". ", so each paragraph ends
                // with a trailing space before the newline.
                builder.Append(Environment.NewLine);
            }

            // Substring cuts at exactly length characters, often mid-word or mid-sentence. A
            // length longer than the built text throws ArgumentOutOfRangeException, which is
            // possible only for requests beyond about 762 characters.
            return builder.ToString().Substring(0, length);
        }


        private static string GetRandomOperatingSystem()
        {
            // The operating system is picked uniformly from a fixed list and does not depend on
            // the system type drawn for the same host.
            string[] arr = { "Windows Server 2012", "Windows Server 2012 R2", "Windows Server 2016", "Windows Server 2019", "Redhat 7.7", "Redhat 7.6", "CentOS 8", "CentOS 7", "Ubuntu 21.04", "Ubuntu 18.04", "Solaris 10" };
            Random rand = new Random();
            return arr[rand.Next(arr.Length)];
        }

        private static void GetRandomNameNetbiosFqdn(out string name, out string netbiosName, out string fqdn)
        {
            string[] firstname = { "Metallica", "Abba", "Queen", "Orup", "Sabbath", "Iron Maiden", "Mozart", "Beethoven", "Chopin", "Bach", "Ozzy", "Stonesour", "Beyonce", "Shakira", "Lady Gaga" };
            string[] lastname = { "Summer", "Winter", "Autumn", "Spring", "Sun", "Water", "Wind", "Earth", "Fun", "Sad", "Crying", "Laughing", "Weeping", "Smile", "Caughing", "Rain" };
            Random rand = new Random();
            var choosenFirstname = firstname[rand.Next(firstname.Length)];
            var choosenLastname = lastname[rand.Next(lastname.Length)];
            // The display name keeps the space between the two picks.
            name = choosenFirstname + " " + choosenLastname;
            // Replace removes every space, including those inside two-word entries of the first
            // list, before uppercasing.
            var tempnetbios = name.Replace(" ", "").ToUpper();
            netbiosName = tempnetbios;
            // NetBIOS names allow at most 15 characters. For example, a 9-letter first pick and an
            // 8-letter second pick join to 17 letters and keep only the first 15.
            if (tempnetbios.Length > 15)
            {
                netbiosName = tempnetbios.ToUpper().Substring(0, 15);
            }

            // Each suffix starts with a dot, so it can be appended directly to the host label.
            string[] arr = { ".server.local", ".public", ".internal", ".dmz1", ".dmz2", ".domain" };

            // The FQDN lowercases the possibly truncated NetBIOS name, so its host part always
            // equals the NetBIOS name in lowercase.
            fqdn = netbiosName.ToLower() + arr[rand.Next(arr.Length)];

        }

    }
}
