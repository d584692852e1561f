/*
 * Starts the web portal process. It reads appsettings.json to set up Serilog and the single HTTPS
 * listener, then registers services, two SQLite contexts, Identity, cookie and authorization
 * settings, and builds the request pipeline. Before serving, CreateDbIfNotExists brings the main
 * database up to date, possibly asking at the console, and a non-zero result ends the process with
 * exit code -1. The first command-line argument can then trigger the interactive admin-recovery
 * flow before Kestrel starts, logs its bound addresses and blocks until shutdown. Any exception
 * escaping the top-level block is logged as fatal, sets exit code -1, and the log is flushed in
 * finally.
 */
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.OpenApi.Models;
using FenveTix;
using FenveTix.Entities;
using FenveTix.Helpers;
using PelvoZa.Helpers;
using PelvoZa.Middleware;
using ServiceLayer.Exporters;
using ServiceLayer.Importers;
using ServiceLayer.Interfaces;
using ServiceLayer.Services;
using Serilog;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.FileProviders;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using ServiceLayer.Helpers;

try
{
    // Pins the working directory to the application folder whatever directory the process was
    // launched from, so the builder's default content root and relative paths resolve there.
    Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

    string version = VersionHelpers.Version;

    var configurationBuilder = new ConfigurationBuilder();
    // The file is not optional, so a missing appsettings.json throws here; the outer catch still
    // prints the message to the console even though Serilog is not configured yet.
    configurationBuilder.AddJsonFile("appsettings.json", false);

    var startupConfiguration = configurationBuilder.Build();
    // This logger is built from the startup configuration before the web host exists, so startup
    // and certificate messages are captured; UseSerilog later hands the same static logger to the
    // host.
    var logger = new LoggerConfiguration()
        .ReadFrom.Configuration(startupConfiguration)
        .Enrich.FromLogContext()
        .Enrich.WithEnvironmentName()
        .Enrich.WithEnvironmentUserName()
        .Enrich.WithProperty("Version", version)
        .CreateLogger();

    Log.Logger = logger;

    Log.Information("Starting MeldeVex version: " + version);
    Log.Information($"Running .NET version: {Environment.Version}");

    var builder = WebApplication.CreateBuilder(args);


    // Runs before LoadServices because Kestrel's endpoint and certificate must be set on the
    // builder; a local function can be called before its declaration.
    ConfigureWebHost(builder, startupConfiguration);

    // Registers every dependency on the builder; it must run before builder.Build, after which the
    // service collection is read-only.
    void LoadServices(WebApplicationBuilder builder)
    {
        // Running under Linux
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            // Data protection keys are persisted only on Linux, into a keys folder beside the
            // binaries, so protected cookies remain readable after a restart; the fixed
            // application name keeps the keys shared across instances using that folder.
            var directoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "keys");

            // Create the directory if it doesn't exist
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            builder.Services.AddDataProtection()
                .PersistKeysToFileSystem(new DirectoryInfo(directoryPath))
                .SetApplicationName("MeldeVexPortal");
        }



        //Add services to the container
        builder.Services.AddScoped<IHostService, HostService>();
        builder.Services.AddScoped<IVulnerabilityService, VulnerabilityService>();
        builder.Services.AddScoped<IHostVulnerabilityService, HostVulnerabilityService>();
        builder.Services.AddScoped<IAssessmentService, AssessmentService>();
        builder.Services.AddScoped<IProjectService, ProjectService>();
        builder.Services.AddScoped<IReportService, ReportService>();
        builder.Services.AddScoped<IReportQueryDataService, ReportQueryDataService>();
        builder.Services.AddScoped<ICookieService, CookieService>();
        builder.Services.AddScoped<IMetadataService, MetadataService>();
        builder.Services.AddScoped<IUserService, UserService>();
        builder.Services.AddScoped<ITemplateService, TemplateService>();
        builder.Services.AddScoped<IUpdaterService, UpdaterService>();
        builder.Services.AddScoped<ITransformService, TransformService>();
        builder.Services.AddScoped<ITransformTextRewriteService, TransformTextRewriteService>();
        builder.Services.AddScoped<ServiceLayer.TextRewritePageService>();
        builder.Services.AddScoped<ITransformInputService, TransformInputService>();
        builder.Services.AddScoped<IProjectTransformService, ProjectTransformService>();
        builder.Services.AddScoped<ISqliteLabService, SqliteLabService>();

        //Importers
        builder.Services.AddScoped<IImportService, ImportService>();
        // Several implementations share IImporter: resolving IEnumerable<IImporter> yields all of
        // them in registration order, while resolving a single IImporter yields only the last one
        // registered.
        builder.Services.AddScoped<IImporter, NessusImporter>();
        builder.Services.AddScoped<IImporter, NmapImporter>();
        builder.Services.AddScoped<IImporter, BurpImporter>();
        builder.Services.AddScoped<IImporter, OpenVasImporter>();
        builder.Services.AddScoped<IImporter, NexposeImporter>();
        builder.Services.AddScoped<IImporter, OwaspZapImporter>();
        builder.Services.AddScoped<IImporter, NcatsImporter>();
        builder.Services.AddScoped<IImporter, QualysImporter>();
        builder.Services.AddScoped<IImporter, CsvImporter>();
        builder.Services.AddScoped<IImporter, CodaImporter>();
        builder.Services.AddScoped<IImporter, CrowdstrikeImporter>();

        //Exporters
        builder.Services.AddScoped<IExportService, ExportService>();
        builder.Services.AddScoped<ICsvExporter, CsvExporter>();
        builder.Services.AddScoped<INessusExporter, NessusExporter>();
        builder.Services.AddScoped<ISqliteExporter, SqliteExporter>();
        builder.Services.AddScoped<IExcelExporter, ExcelExporter>();
        builder.Services.AddScoped<IExcelExportProfileService, ExcelExportProfileService>();
        builder.Services.AddScoped<IConfigurationService, ConfigurationService>();
        builder.Services.AddScoped<ILicenseService, LicenseService>();

        // Scans the assembly containing AutoMapperProfiles for all mapping profiles.
        builder.Services.AddAutoMapper(typeof(AutoMapperProfiles).Assembly);

        //Various configuration settings
        builder.Services.AddDbContext<DataContext>(options =>
            options.UseSqlite("Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MeldevexDb.db") + ";"),
            ServiceLifetime.Scoped);

        // A second, separate SQLite file backs SqliteLabDataContext; both databases are located by
        // absolute path under the application folder.
        builder.Services.AddDbContext<SqliteLabDataContext>(options =>
            options.UseSqlite("Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SQLiteLabData.db") + ";"),
            ServiceLifetime.Scoped);

        // Users and roles are stored through DataContext, so the migrations applied in
        // CreateDbIfNotExists also create the Identity tables.
        builder.Services.AddIdentity<ApplicationUser, IdentityRole>(options => {
            options.SignIn.RequireConfirmedAccount = false;
            options.SignIn.RequireConfirmedEmail = false;
        }).AddEntityFrameworkStores<DataContext>().AddDefaultTokenProviders();

        builder.Services.Configure<CookiePolicyOptions>(options =>
        {
            options.HttpOnly = Microsoft.AspNetCore.CookiePolicy.HttpOnlyPolicy.Always;
            options.Secure = Microsoft.AspNetCore.Http.CookieSecurePolicy.Always;
        });


        // With sliding expiration and a 12-hour span, a request made past the halfway mark (after
        // 6 hours) reissues the cookie with a fresh 12 hours; an idle session ends 12 hours after
        // its last renewal.
        builder.Services.ConfigureApplicationCookie(options =>
        {
            options.Cookie.HttpOnly = true;
            options.Cookie.SecurePolicy = Microsoft.AspNetCore.Http.CookieSecurePolicy.Always;
            options.SlidingExpiration = true;
            options.LoginPath = "/User/Login";
            options.LogoutPath = "/User/Logout";
            options.AccessDeniedPath = "/User/AccessDenied";
            options.ExpireTimeSpan = TimeSpan.FromHours(12);
        });

        builder.Services.AddSwaggerGen(c =>
        {
            c.SwaggerDoc("v1", new OpenApiInfo { Title = "MeldeVex API", Version = "v1" });
            c.DocumentFilter<CustomModelDocumentFilter<ReportQueryDataBaseClass>>();
        });

        builder.Services.AddControllers();
        builder.Services.AddRazorPages(options =>
        {
            // Every Razor page under /Admin requires the AllowedToManageUsers policy defined
            // below.
            options.Conventions.AuthorizeFolder("/Admin", "AllowedToManageUsers");
        }).AddViewLocalization();

        builder.Services.AddAuthorization(options =>
        {
            options.AddPolicy("AllowedToManageUsers", policyBuilder =>
            {
                // The policy checks for a claim literally named "role" with value
                // UserAdministrator.
                policyBuilder.RequireClaim("role", "UserAdministrator");
            });
            // The fallback policy applies to any endpoint without its own authorization metadata,
            // so such pages and controllers demand an authenticated user.
            options.FallbackPolicy = new Microsoft.AspNetCore.Authorization.AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .Build();
        });

    }

    

    void ConfigureWebHost(WebApplicationBuilder builder, IConfiguration config)
    {
        Log.Information("Loading web server configuration (IP address and port) from configuration file");
        // Address and port come from ListeningOptions in the startup configuration, not from the
        // host's own URL settings.
        var listeningIpAddress = ListeningHelpers.ParseIpAddress(config["ListeningOptions:IpAddress"]);
        var port = ListeningHelpers.ParsePort(config["ListeningOptions:Port"]);

        GetCertificateSettings(config, out var certificatePath, out var certificatePassword);

        // Kestrel listens on exactly one endpoint and only over HTTPS with the file-based
        // certificate.
        builder.WebHost.ConfigureKestrel(options =>
        {
            options.Listen(listeningIpAddress, port, listenOptions =>
            {
                listenOptions.UseHttps(certificatePath, certificatePassword);
            });
        });
    }

    // Returns 0 when the schema is current or migrated and defaults are seeded, and -1 on refusal,
    // unsupported upgrade or any exception, each logged; the caller stops startup on -1.
    async Task<int> CreateDbIfNotExists(DataContext context)
    {
        try
        {
            Log.Debug("Checking database version and applied migrations");
            var appliedMigrations = context.Database.GetAppliedMigrations();
            Log.Debug($"{appliedMigrations.Count()} has been applied to the current database");

            Log.Debug("Checking if there are any database migrations pending...");
            var pendingMigrations = context.Database.GetPendingMigrations();
            Log.Debug($"{pendingMigrations.Count()} pending migrations.");

            // Holds the count from before Migrate, used below to work out how many migrations were
            // actually applied.
            var intPendingMigrations = pendingMigrations.Count();

            // A database with no applied migrations is new, so it is migrated straight away
            // without a prompt.
            if (appliedMigrations.Count() == 0)
            {
                Log.Debug("No migrations have been applied to the current database. Migrating database without user information.");
            }
            else if (intPendingMigrations == 0)
            {
                Log.Debug("No pending migrations. Database is up to date.");
            }
            else if (intPendingMigrations > 0)
            {
                // If this specific migration is still pending the database is too old to upgrade
                // in place, and the method waits for a key and returns -1 without migrating.
                if(pendingMigrations.Contains("20240106001257_0.17.1"))
                {
                    Log.Information("Database migration required.");
                    Log.Information("Upgrading from a version older than version 0.18.0 is not supported due to major database changes. Please read UPDATE.TXT before updating.");
                    Log.Information("Press any key to exit...");
                    Console.ReadKey();
                    return -1;
                }
                Log.Information("Database migration required.");
                // A service has no console to answer the prompt, so the process exits instead of
                // blocking.
                if (!Environment.UserInteractive)
                {
                    Log.Error("MeldeVex Portal is running in a non-interactive environment (e.g. running as a service). Please run the MeldeVex Portal manually from the command line to apply database migrations.");
                    Log.Information("Closing MeldeVex Portal");
                    Environment.Exit(-1);
                    return -1;
                }
                Log.Information("Please note that it is STRONGLY RECOMMENDED to backup the database before applying migrations. Please read UPDATE.TXT before updating. ");
                Console.Write("Do you wish to continue? (Y/N): ");
                // Any answer other than y, case-insensitively, aborts the process before the
                // schema is touched.
                if (Console.ReadLine().ToLower() != "y")
                {
                    Log.Information("Aborting...");
                    Environment.Exit(-1);
                    return -1;
                }
            }
            // Also runs when nothing is pending; it then has nothing to apply.
            context.Database.Migrate();

            if(intPendingMigrations > 0)
            {
                // Example: 5 pending before, 0 left after, logs "5 database migrations applied."
                var intMigrationsLeft = context.Database.GetPendingMigrations().Count();
                Log.Information($"{intPendingMigrations - intMigrationsLeft} database migrations applied.");
            }

            // Defaults and seed data are written only after the schema is current, since they rely
            // on the migrated tables.
            await DatabaseHelper.SetConfigurationDefaults(context);
            DatabaseHelper.SeedProductionDatabase(context);
            return 0;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred creating and seeding the DB.");
            return -1;
        }
    }

    // Interactive console flow that creates a new account and then grants it the
    // user-administrator role; it returns early on refusal, empty input or any failed step.
    void RestoreAdminAccess(IServiceProvider services)
    {
        Console.WriteLine("Restoring access...");
        Console.WriteLine("This will create a new admin account with password. Can be used when all admins have lost their passwords. If an admin still has access, it is recommended to use the change password feature in the MeldeVex Portal GUI");
        Console.Write("Do you want to continue (Y/N)?: ");
        if (Console.ReadLine().ToLower() != "y")
        {
            Console.WriteLine("Aborting...");
            return;
        }

        Console.Write("Enter admin e-mail: ");
        string email = Console.ReadLine();
        Console.Write("Enter admin password: ");
        string password = Console.ReadLine();

        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
        {
            Console.WriteLine("Admin e-mail or password cannot be empty");
            return;
        }

        try
        {
            var userService = services.GetRequiredService<IUserService>();

            // Blocks on the async call; the tuple's Item1 is the created user, and a null Item1
            // means failure with Item2 carrying the message.
            var user = userService.CreateUserAsync(email, password).Result;
            if(user.Item1 == null)
            {
                Console.WriteLine("An error occurred creating the admin account.");
                Console.WriteLine(user.Item2);
                return;
            }

            Console.WriteLine("Account (" + email + ") created successfully.");
            Console.WriteLine("Adding admin rights to admin account...");
            // The role is added only after the account exists, using its generated Id.
            var rights = userService.AddUserAdministratorRoleAsync(user.Item1.Id).Result;
            if (rights == false)
            {
                Console.WriteLine("An error occurred adding admin rights to the admin account.");
                return;
            }
            Console.WriteLine("Admin rights added successfully.");

        }
        catch (Exception ex)
        {
            Console.WriteLine("An error occurred creating the admin account.");
            Console.WriteLine(ex.Message);
        }
    }


    // Services are loaded after ConfigureWebHost and before the host hooks and Build.
    LoadServices(builder);
    // Each of these hooks takes effect only when the process runs under that service manager, so
    // both can be registered together.
    builder.Host.UseWindowsService();
    builder.Host.UseSystemd();
#pragma warning disable CA1416
    builder.Host.UseSerilog();
#pragma warning restore CA1416

    var app = builder.Build();

    //Localization
    string[] supportedLanguages = new[] { "en-US", "en" };
    // Only en-US and en are accepted; any other requested culture falls back to the en-US default.
    var localizationOptions = new RequestLocalizationOptions().SetDefaultCulture(supportedLanguages[0])
        .AddSupportedCultures(supportedLanguages)
        .AddSupportedUICultures(supportedLanguages);
    app.UseRequestLocalization(localizationOptions);

    // Configure the HTTP request pipeline.
    if (app.Environment.IsDevelopment())
    {
        app.UseDeveloperExceptionPage();
    }
    else
    {
        // Outside development, unhandled errors re-execute the /Error page and HSTS headers are
        // sent.
        app.UseExceptionHandler("/Error");
        app.UseHsts();
    }

    app.UseHttpsRedirection();
    app.UseStaticFiles();
    // Placed after static files, so static file requests return before reaching request logging.
    app.UseSerilogRequestLogging();
    app.UseSwagger();
    app.UseSwaggerUI(c => { c.SwaggerEndpoint("/swagger/v1/swagger.json", "MeldeVex Portal API V1"); });
    app.UseRouting();
    app.UseAuthentication();
    // Runs after UseAuthentication so the signed-in user is already on the context, and before
    // authorization decisions.
    app.UseMiddleware<LogUsernameMiddleware>();
    app.UseAuthorization();
    app.MapRazorPages();
    app.MapControllers();



    // The scope stays alive until the end of the top-level block; the DataContext and user service
    // used before startup come from it.
    using var scope = app.Services.CreateScope();
    var services = scope.ServiceProvider;

    //ef create DBContext
    // -1 means the database step failed (or was refused) and has already logged why, so the
    // server is not started and the process ends with a failure code.
    if (await CreateDbIfNotExists(services.GetRequiredService<DataContext>()) != 0)
    {
        Environment.ExitCode = -1;
        return;
    }

    // Arguments are read only after the database step, so the help and restore options run against
    // an up-to-date database.
    SetCommandlineOptions(args, out var restoreAdminAccess);

    if (restoreAdminAccess)
    {
        RestoreAdminAccess(services);
    }



    // Start returns once the server is listening, which lets the bound addresses be logged before
    // blocking.
    app.Start();
    var server = app.Services.GetService<Microsoft.AspNetCore.Hosting.Server.IServer>();
    if(server != null)
    {
        var serverAddressesFeature = server.Features.Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>();
        if (serverAddressesFeature != null)
        {
            foreach (var address in serverAddressesFeature.Addresses)
            {
                Log.Information("Listening on address " + address);
            }
        }
        // Blocks the main thread until the host is stopped, for example by Ctrl+C or the service
        // manager.
        app.WaitForShutdown();
    } else
    {
        Console.WriteLine("Could not start web server");
    }

    Log.Information("Exiting MeldeVex Portal");
}
catch (Exception ex)
{
    Log.Fatal(ex, "An error occurred starting the MeldeVex Portal");
    Console.WriteLine("An error occurred starting the MeldeVex Portal");
    Console.WriteLine(ex.Message);
    // A failure code lets a service manager or script see that startup failed.
    Environment.ExitCode = -1;
}
finally
{
    // Flushes buffered log events on every exit path, including the early returns above.
    Log.CloseAndFlush();
}


// Supplies the HTTPS certificate path and password; on first run it generates a self-signed
// certificate with a random password and saves both, otherwise it reads the stored password.
void GetCertificateSettings(IConfiguration config, out string certificatePath, out string certificatePassword)
{
    // A relative configured path is placed under the application folder, while an absolute one is
    // used as given; a missing setting makes Path.Combine throw ArgumentNullException, which ends
    // startup.
    certificatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, config["ServerCertificatePath"]);

    var passwordPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, config["ServerCertificatePasswordPath"]);

    Log.Information("Checking if certificate " + certificatePath + " exists...");
    if (!CertificateHelpers.CertificateExists(certificatePath))
    {
        Log.Information("Certificate not found, generating a new self-signed certificate...");
        // The password is requested with length argument 20 and is used both to protect the
        // certificate file and to load it in Kestrel.
        certificatePassword = CertificateHelpers.CreateRandomPassword(20);
        var cert = CertificateHelpers.GetSelfSignedCertificate(certificatePassword);
        Log.Debug("Certificate password created");
        try
        {
            Log.Information("Saving certificate file to path " + certificatePath);
            // Saving failures are logged and rethrown, so the outer catch stops startup instead of
            // running without a certificate.
            CertificateHelpers.SaveCertificateToFile(cert, certificatePassword, certificatePath);

            Log.Information($"Certificate {certificatePath} created. Please note that this certificate will generate a warning in your browser. You can remove this warning by adding the certificate to your trusted certificates. Please see www.portal-vendor.example for more information. ");
        }
        catch (Exception ex)
        {
            Log.Error($"Certificate could not be saved in path {certificatePath}");
            Log.Error(ex.Message);
            throw;
        }

        // The password is saved after the certificate so the next start can take the else branch
        // and read it back.
        try
        {
            Log.Information("Saving certificate password in " + passwordPath);
            CertificateHelpers.SaveCertificatePasswordToFile(certificatePassword, passwordPath);
            Log.Information("Password saved");
        }
        catch (Exception ex)
        {
            Log.Error("Certificate password could not be saved in path " + passwordPath);
            Log.Error(ex.Message);
            throw;
        }
    }
    else
    {
        Log.Information("Https certificate found");
        Log.Debug("Reading password from " + passwordPath);
        // The password file must already exist whenever the certificate does; this branch only
        // reads it.
        certificatePassword = CertificateHelpers.ReadCertificatePasswordFromFile(passwordPath);
        Log.Debug("Password read");
    }

}


// Only args[0] is examined, and restoreAdminAccess stays false unless it is -ra or
// --restoreaccess; example: "--help" prints usage and returns false, "-x" prints the
// unknown-argument notice and returns false.
void SetCommandlineOptions(string[] args, out bool restoreAdminAccess)
{
    restoreAdminAccess = false;
    if (args.Length != 0)
    {
        if (args[0] == "-h" || args[0] == "--help")
        {
            Console.WriteLine("MeldeVex Portal");
            Console.WriteLine("Usage: PelvoZa.exe [options] OR");
            Console.WriteLine("Usage: dotnet PelvoZa.dll [options]");
            Console.WriteLine("Options:");
            Console.WriteLine("-h, --help\t\t\tShow this help message");
            Console.WriteLine("-ra, --restoreaccess\t\t\tCreates an admin account with password. Can be used when all admins have lost their passwords. If an admin still has access, it is recommended to use the change password feature in the MeldeVex Portal GUI");
            Console.WriteLine("-");
            return;
        }
        else if (args[0] == "-ra" || args[0] == "--restoreaccess")
        {
            restoreAdminAccess = true;
            return;
        }
        Console.WriteLine("Unknown command line argument. Use -h or --help to see command line options");
    }
}
