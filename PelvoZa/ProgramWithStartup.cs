/*
 * Starts the web application: it reads appsettings.json, sets up the global Serilog logger, and
 * makes sure an HTTPS certificate and its password file exist, generating a self-signed
 * certificate when none is found. It then builds the host with Kestrel bound to one configured
 * address and port, and runs CreateDbIfNotExists for migrations, configuration defaults and seed
 * data. Only after that does it start the server. The database step must come after Build, because
 * it resolves DataContext from the host's services, and before Start, so that a failed database
 * setup stops the process before any request is served.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.OpenApi.Models;
using Serilog;
using ServiceLayer.Helpers;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using FenveTix;
using FenveTix.Entities;
using FenveTix.Helpers;
using PelvoZa.Helpers;
using Serilog.Events;

namespace PelvoZa
{
    public class Program
    {
        /// <summary>
        /// Returns 0 on a normal shutdown, and 1 when database setup fails or an exception escapes
        /// startup; the failure has already been logged in either case.
        /// </summary>
        public static async Task<int> Main(string[] args)
        {
            // Every exception from setup, certificate handling, host building or running reaches
            // the catch below, so Main reports failure with exit code 1 instead of crashing.
            try
            {
                #region Logging configuration
                var version = VersionHelpers.Version;
                // This configuration exists only for the steps before the host is built: logging,
                // listening options and certificate paths. With optional: false, Build throws when
                // appsettings.json is missing, and that ends startup in the outer catch.
                var builder = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json", optional: false);

                var configuration = builder.Build();
                var config = configuration.Get<Config>();
                
                // Log.Logger is a static global, and UseSerilog() in CreateHostBuilder is called
                // without a logger, so the host writes through this same instance.
                Log.Logger = new LoggerConfiguration()
                    .ReadFrom.Configuration(configuration)
                    .Enrich.FromLogContext()
                    .Enrich.WithEnvironmentName() // Environment
                    .Enrich.WithEnvironmentUserName() // Environment user
                    .Enrich.WithProperty("Version", version) // Add version to all logs
                    .CreateLogger();

                Log.Information("Starting MeldeVex version: " + version);
                Log.Information($"Running .NET version: {Environment.Version}");
                #endregion

                Log.Information("Loading listening configuration (IP address and port)");

                // These two values become the single Kestrel endpoint set in CreateHostBuilder.
                var ipAddress = configuration["ListeningOptions:IpAddress"].ParseIpAddress();
                var port = configuration["ListeningOptions:Port"].ParsePort();

                var serverCertificatePath = configuration["ServerCertificatePath"];
                var serverCertificatePasswordPath = configuration["ServerCertificatePasswordPath"];

                // check if https certificate file exists
                Log.Information("Checking if certificate " + serverCertificatePath + " exists...");

                // Both branches below assign this, and UseHttps later opens the certificate file
                // with it, so the certificate and the password file must belong together.
                string serverCertificatePassword;

                // The certificate is written before the password. Each save is wrapped separately
                // so the log names the exact path that failed, and the exception is rethrown to
                // end startup.
                if (!CertificateHelpers.CertificateExists(serverCertificatePath))
                {
                    Log.Information("Certificate not found, generating a new self-signed certificate...");

                    // automatically create and save the certificate
                    serverCertificatePassword = CertificateHelpers.CreateRandomPassword(20);
                    var cert = CertificateHelpers.GetSelfSignedCertificate(serverCertificatePassword);

                    Log.Debug("Certificate password created");

                    try
                    {
                        Log.Information("Saving certificate file to path " + serverCertificatePath);
                        CertificateHelpers.SaveCertificateToFile(cert, serverCertificatePassword, serverCertificatePath);
                        Log.Information("Certificate " + serverCertificatePath + " created. Please note that this certificate will generate a warning in your browser. You can remove this warning by adding the certificate to your trusted certificates. Please see www.meldevex.example for more information. ");

                    }
                    catch (Exception x)
                    {
                        Log.Error("Certificate could not be saved in path " + serverCertificatePath);
                        Log.Error(x.Message);
                        throw;
                    }

                    // save password to file
                    try
                    {
                        Log.Information("Saving certificate password in " + serverCertificatePasswordPath);
                        CertificateHelpers.SaveCertificatePasswordToFile(serverCertificatePassword, serverCertificatePasswordPath);
                        Log.Information("Password saved");
                    }
                    catch (Exception x)
                    {
                        Log.Error("Certificate password could not be saved in path " + serverCertificatePasswordPath);
                        Log.Error(x.Message);
                        throw;
                    }
                }
                else
                {
                    // An existing certificate keeps its password from the password file.
                    Log.Information("Https certificate found");

                    // read password from file
                    Log.Debug("Reading password from " + serverCertificatePasswordPath);
                    serverCertificatePassword = CertificateHelpers.ReadCertificatePasswordFromFile(serverCertificatePasswordPath);
                    Log.Debug("Password read");
                }

                // start webserver
                var host = CreateHostBuilder(ipAddress, port, serverCertificatePath, serverCertificatePassword, args).Build();

                // create database and apply migrations if necessary
                int status = await CreateDbIfNotExists(host);

                // -1 means the database step failed and has already logged the error. The process
                // leaves without starting the server, with exit code 1.
                if (status == -1) { 
                    // CreateDbIfNotExists has already logged the cause of the failure.
                    return 1; 
                }
                
                // Start returns once the server is listening, unlike Run, so the bound addresses
                // can be logged before WaitForShutdown blocks until the host is told to stop.
                host.Start();

                // log listening addresses
                foreach (var address in host.Services.GetService<IServer>().Features.Get<IServerAddressesFeature>().Addresses)
                {
                    Log.Information("MeldeVex is listening on address: " + address);
                    Log.Information("Open " + address + " in your web browser to access MeldeVex Portal");
                    Log.Information("Please note that you will get a security warning since MeldeVex is using a self-signed https certificate. You can issue your own certificate to remove this warning, see more information on our website.");
                }

                host.WaitForShutdown();

                Log.Information("MeldeVex is shutting down.");

                // The host has shut down normally.
                return 0;
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "MeldeVex terminated unexpectedly");
                return 1;
            }
            finally
            {
                // Runs on every return path, including the returns inside try, so buffered log
                // events are written before the process exits.
                Log.CloseAndFlush();
            }
        }

        /// <summary>
        /// CreateDefaultBuilder loads its own configuration for the host. Calling Listen in code
        /// makes Kestrel ignore URLs set elsewhere, such as in configuration, so HTTPS on
        /// ipAddress:port is the only endpoint.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(IPAddress ipAddress, int port, string certificatePath, string certificatePassword, string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseSerilog()
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>().ConfigureKestrel(options =>
                    {
                        options.Listen(ipAddress, port, listenOptions =>
                        {
                            // UseHttps loads the certificate file with the given password. A wrong
                            // password or an unreadable file throws, and the exception ends in
                            // Main's catch.
                            listenOptions.UseHttps(certificatePath, certificatePassword);
                        });
                    });
                });

        /// <summary>
        /// Returns 0 on success and -1 on any exception, after logging it, instead of letting the
        /// exception reach Main. A scope is created because DataContext is registered as scoped,
        /// and disposing the scope disposes the context. Migrate creates the database when it does
        /// not exist and applies all pending migrations. After that the code adds configuration
        /// defaults and then the production seed, both of which rely on the migrated schema.
        /// </summary>
        private static async Task<int> CreateDbIfNotExists(IHost host)
        {
            using var scope = host.Services.CreateScope();

            var services = scope.ServiceProvider;
            var logger = services.GetRequiredService<ILogger<Program>>();
            try
            {
                var context = services.GetRequiredService<DataContext>();

                logger.LogDebug("Checking database version and applied migrations");
                var appliedMigrations = context.Database.GetAppliedMigrations();
                logger.LogDebug($"{appliedMigrations.Count()} has been applied to the current database");

                logger.LogDebug("Checking if there are any database migrations pending...");

                var pendingMigrations = context.Database.GetPendingMigrations();
                logger.LogDebug($"{pendingMigrations.Count()} pending migrations.");

                // The count is kept from before Migrate, so the number actually applied can be
                // worked out afterwards.
                int numberOfPendingMigrations = pendingMigrations.Count();

                if (numberOfPendingMigrations > 0)
                {
                    logger.LogInformation($"MeldeVex database updates are required. {numberOfPendingMigrations} pending database migrations.");
                }

                // Apply migrations
                context.Database.Migrate();

                if (numberOfPendingMigrations > 0)
                {
                    int numberOfPendingMigrationsAfterUpdate = context.Database.GetPendingMigrations().Count();
                    // Example: 3 pending before and 0 after gives 3 applied. Nothing is logged
                    // when no migration was pending.
                    int numberOfappliedMigrations = numberOfPendingMigrations - numberOfPendingMigrationsAfterUpdate;

                    logger.LogInformation($"{numberOfappliedMigrations} database migrations applied.");
                }

                // Add default configuration values
                await context.SetConfigurationDefaults();

                // Apply production seed
                context.SeedProductionDatabase();

                return 0;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "An error occurred creating and seeding the DB.");
                return -1;
            }

        }
    }
}
