/*
 * Sets up the web application's services and request pipeline. ConfigureServices registers the
 * request-scoped domain services and importers, AutoMapper, a SQLite DataContext, Identity with
 * cookie sign-in, Swagger, controllers and Razor pages. It also sets an authorization setup in
 * which every endpoint requires a signed-in user unless it opts out, and the /Admin pages need the
 * AllowedToManageUsers policy. Configure then orders the middleware so that routing runs first,
 * authentication next, the username logging middleware after that, and authorization last, before
 * the endpoints run.
 */
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.OpenApi.Models;
using FenveTix;
using FenveTix.Entities;
using PelvoZa.Helpers;
using ServiceLayer.Exporters;
using ServiceLayer.Helpers;
using ServiceLayer.Importers;
using ServiceLayer.Interfaces;
using ServiceLayer.Services;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.IO;
using System.Net.Mime;
using PelvoZa.Middleware;
using Serilog;

namespace PelvoZa;
/// <summary>
/// The host constructs this class with its configuration and environment, then calls
/// ConfigureServices and after that Configure.
/// </summary>
public class Startup
{
    public Startup(IConfiguration configuration, IWebHostEnvironment env)
    {
        Configuration = configuration;
        Env = env;
    }

    public IConfiguration Configuration { get; }
    public IWebHostEnvironment Env { get; }

    // This method gets called by the runtime. Use this method to add services to the container.
    // For more information on how to configure your application, visit https://go.microsoft.com/fwlink/?LinkID=398940
    public void ConfigureServices(IServiceCollection services)
    {
        #region Services
        // Scoped registrations give each HTTP request its own instances, which are disposed when
        // the request ends.
        services.AddScoped<IHostService, HostService>();
        services.AddScoped<IVulnerabilityService, VulnerabilityService>();
        services.AddScoped<IHostVulnerabilityService, HostVulnerabilityService>();
        services.AddScoped<IScanService, ScanService>();
        services.AddScoped<IAssessmentService, AssessmentService>();
        services.AddScoped<IProjectService, ProjectService>();
        services.AddScoped<IReportService, ReportService>();
        services.AddScoped<IReportQueryDataService, ReportQueryDataService>();
        services.AddScoped<ICookieService, CookieService>();
        services.AddScoped<IMetadataService, MetadataService>();
        services.AddScoped<IUserService, UserService>();
        services.AddScoped<ITemplateService, TemplateService>();
        services.AddScoped<IUpdaterService, UpdaterService>();
        services.AddScoped<ITransformService, TransformService>();
        services.AddScoped<ITransformTextRewriteService, TransformTextRewriteService>();
        services.AddScoped<ITransformInputService, TransformInputService>();
        services.AddScoped<IProjectTransformService, ProjectTransformService>();
        services.AddScoped<IProjectHostService, ProjectHostService>();

        services.AddScoped<IImportService, ImportService>();
        // Because several types are registered for IImporter, resolving IEnumerable<IImporter>
        // returns all eleven in this order, while resolving a single IImporter returns only the
        // last one registered.
        services.AddScoped<IImporter, NessusImporter>();
        services.AddScoped<IImporter, NmapImporter>();
        services.AddScoped<IImporter, BurpImporter>();
        services.AddScoped<IImporter, OpenVasImporter>();
        services.AddScoped<IImporter, NexposeImporter>();
        services.AddScoped<IImporter, OwaspZapImporter>();
        services.AddScoped<IImporter, NcatsImporter>();
        services.AddScoped<IImporter, QualysImporter>();
        services.AddScoped<IImporter, CsvImporter>();
        services.AddScoped<IImporter, CodaImporter>();
        services.AddScoped<IImporter, CrowdstrikeImporter>();

        services.AddScoped<IExportService, ExportService>();
        services.AddScoped<ICsvExporter, CsvExporter>();
        services.AddScoped<INessusExporter, NessusExporter>();

        services.AddScoped<IConfigurationService, ConfigurationService>();

        services.AddScoped<ILicenseService, LicenseService>();

        #endregion

        #region AutoMapper
        // AutoMapper picks up the mapping profiles from the assembly that contains
        // AutoMapperProfiles.
        services.AddAutoMapper(typeof(AutoMapperProfiles).Assembly);
        #endregion
        #region  Db connection

        // The SQLite file lives in the content root, and Program's database step creates it
        // through Migrate when it is missing.
        var databasePath = Path.Combine(Env.ContentRootPath, "MeldevexDb.db");

        // Migrations live in the FenveTix assembly and not in this web project. Without
        // MigrationsAssembly, EF would look for them in the wrong assembly.
        services.AddDbContext<DataContext>(options => options.UseSqlite("Data Source=" + databasePath + ";", b => b.MigrationsAssembly("FenveTix")));

        #endregion

        #region Identity

        // Identity stores users and roles in DataContext. With confirmations turned off, new
        // accounts can sign in without confirming an account or email.
        services.AddIdentity<ApplicationUser, Microsoft.AspNetCore.Identity.IdentityRole>(options =>
        {
            options.SignIn.RequireConfirmedAccount = false;
            options.SignIn.RequireConfirmedEmail = false;
        }).AddEntityFrameworkStores<DataContext>();

        // With sliding expiration, a request made after more than half of the 12 hours have passed
        // reissues the cookie. Example: sign in at 0h and make a request at 7h, and the cookie
        // then lasts until 19h.
        services.ConfigureApplicationCookie(options =>
        {
            options.Cookie.HttpOnly = true;
            options.SlidingExpiration = true;
            options.LoginPath = "/User/Login";
            options.LogoutPath = "/User/Logout";
            options.AccessDeniedPath = "/User/AccessDenied";
            options.ExpireTimeSpan = TimeSpan.FromHours(12);
        });

        #endregion

        services.AddSwaggerGen(c =>
        {
            c.SwaggerDoc("v1", new OpenApiInfo { Title = "MeldeVex API", Version = "v1" });
            c.DocumentFilter<CustomModelDocumentFilter<ReportQueryDataBaseClass>>();
        });

        services.AddControllers();
        
        services.AddRazorPages(options => {
            // Every Razor page under /Admin requires the AllowedToManageUsers policy, in addition
            // to the fallback rule.
            options.Conventions.AuthorizeFolder("/Admin", "AllowedToManageUsers");
        });

        // The fallback policy applies to every endpoint that has no authorization attribute of its
        // own, so such pages and controllers reject anonymous users. Pages marked
        // [AllowAnonymous], such as BetaVersion, are exempt.
        services.AddAuthorization(options =>
        {
            options.AddPolicy("AllowedToManageUsers",
                policyBuilder =>
                {
                    // The claim must have the type string "role" exactly and the value
                    // UserAdministrator.
                    policyBuilder.RequireClaim("role", "UserAdministrator");
                }
            );

            // require authentication per default
            options.FallbackPolicy = new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build();
        }
        );
    }

    // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
    public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
    {
        // Setting culture info to en-US to avoid mixups in comparison with dashes or comma
        var supportedCultures = new[] { "en-US", "en" };
        // Only en-US and en are supported, so a request asking for any other culture falls back to
        // en-US.
        var localizationOptions = new RequestLocalizationOptions().SetDefaultCulture(supportedCultures[0])
            .AddSupportedCultures(supportedCultures)
            .AddSupportedUICultures(supportedCultures);

        app.UseRequestLocalization(localizationOptions);

        if (env.IsDevelopment())
        {
            app.UseDeveloperExceptionPage();
        }
        else
        {
            // Outside development, unhandled exceptions are re-executed on the /Error page and
            // HSTS headers are sent.
            app.UseExceptionHandler("/Error");
            app.UseHsts();
        }

        app.UseHttpsRedirection();
        // Because this comes before UseAuthorization, static files are served without the fallback
        // authentication requirement.
        app.UseStaticFiles();

        // use serilog to log http requests
        app.UseSerilogRequestLogging();

        // Swagger sits before routing and authorization, so the API document and its UI are served
        // without sign-in.
        app.UseSwagger();
        app.UseSwaggerUI(c =>
        {
            c.SwaggerEndpoint("/swagger/v1/swagger.json", "MeldeVex Portal API V1");
        });

        // The order matters. Routing picks the endpoint, authentication then sets the user,
        // LogUsernameMiddleware runs after that so the user is already known, and authorization
        // must sit between routing and endpoints to read the endpoint's policies.
        app.UseRouting();

        app.UseAuthentication();

        // log username to serilog
        app.UseMiddleware<LogUsernameMiddleware>();

        app.UseAuthorization();

        // Controllers are mapped through their attribute routes, and Razor pages through their
        // folder paths.
        app.UseEndpoints(endpoints =>
        {
            endpoints.MapControllers();
            endpoints.MapRazorPages();
        });
    }
}
