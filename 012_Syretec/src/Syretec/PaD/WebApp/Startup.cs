/*
 * Sets up the web host: it registers services, builds the request pipeline and defines the OData
 * model the API serves. The host calls one of the two service-registration methods and then
 * Configure. Configure chains error handling, authentication, MVC with the OData route, SignalR
 * hubs under endpoint routing, data-storage startup and the single-page client. In Production the
 * client comes from embedded resources; elsewhere requests are proxied to a development server.
 * GetEdmModel supplies the entity sets, keys and bound operations behind the OData route.
 */
using System.Reflection;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNetCore.Builder;
using ErrorHandling2;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Syretec.PaD.Domain;
using Syretec.PaD.Dto;
using Syretec.PaD.WebApp.Dto;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.OData.Edm;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SpaServices.StaticFiles;
using App.Registration;
using WebAppStartup;
using ClientHubs;
using ModemHubs;

namespace Syretec.PaD.WebApp
{
    class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// Both service-registration methods read this. The Development variant also passes it to
        /// the CORS setup.
        /// </summary>
        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            ServiceCollectionExtensions.AddVersionCheckOptions(services, Configuration);
            ServiceCollectionExtensions.AddLogging(services);
            ServiceCollectionExtensions.AddAuthorizationPolicies(services);
            ServiceCollectionExtensions.AddDataServices(services);
            services.AddOData();
            services.AddSignalR();
            services.AddMvc(options =>
            {
                // UseMvc with a route builder needs endpoint routing switched off, or it throws at
                // startup.
                options.EnableEndpointRouting = false;
                // Added by type, so the filter is created through dependency injection and applies
                // to every MVC action, OData controllers included.
                options.Filters.Add(typeof(JsonErrorAttribute));
            })
            .SetCompatibilityVersion(CompatibilityVersion.Version_2_2);
            services.AddSpaStaticFiles(configuration =>
            {
                // UseSpaStaticFiles without options serves the built client from this folder; the
                // Production branch passes its own file provider instead.
                configuration.RootPath = "ClientApp/dist";
            });
        }

        /// <summary>
        /// Mirrors ConfigureServices step for step apart from CORS, so a change to one usually
        /// belongs in the other too.
        /// </summary>
        public void ConfigureDevelopmentServices(IServiceCollection services)
        {
            ServiceCollectionExtensions.AddVersionCheckOptions(services, Configuration);
            ServiceCollectionExtensions.AddLogging(services);
            ServiceCollectionExtensions.AddAuthorizationPolicies(services);
            ServiceCollectionExtensions.AddDataServices(services);
            services.AddOData();
            services.AddSignalR();
            services.AddMvc(options =>
            {
                options.EnableEndpointRouting = false;
                options.Filters.Add(typeof(JsonErrorAttribute));
            })
            .SetCompatibilityVersion(CompatibilityVersion.Version_2_2);
            // CORS is registered only in the Development variant, which the host runs instead of
            // ConfigureServices when the environment is Development. Configure calls UseCors only
            // in that environment, so both stay in step.
            ServiceCollectionExtensions.AddConfiguredCors(services, Configuration);
            services.AddSpaStaticFiles(configuration =>
            {
                configuration.RootPath = "ClientApp/dist";
            });
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env, IApplicationLifetime appLifetime, ILogger<Startup> msLogger)
        {
            // Exception middleware goes first so that it wraps every component added after it.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
                app.UseCors();
            }
            else
            {
                // Unhandled exceptions are re-executed against the /Error path instead of showing
                // details.
                app.UseExceptionHandler("/Error");
            }

            // Must come before UseMvc so authorization policies see the authenticated user.
            app.UseAuthentication();
            app.UseMvc(routes =>
            {
                routes.MapRoute(
                name: "OdataRoute",
                template: "{controller}/{action}/{id?}");

                // Turns on $select, $expand, $filter, $orderby and $count for the OData routes; a
                // $top above 100 is rejected.
                routes.Select().Expand().Filter().OrderBy().MaxTop(100).Count();

                // Route name and URL prefix are both "odata", so entity sets resolve as
                // /odata/Clients, /odata/Modems and so on.
                routes.MapODataServiceRoute("odata", "odata", GetEdmModel());
            });
            // The hubs are mapped through endpoint routing, separately from the MVC router
            // configured above.
            app.UseRouting();
            app.UseEndpoints(builder => {
                builder.MapHub<ClientHub>("/comHub");
                builder.MapHub<StatusHub>("/comHubPorts");
            });
            
            // Both run once while the pipeline is built, before any request is handled.
            AppBuilderExtensions.InitializeDataStorage(app);
            AppBuilderExtensions.ConfigureDebugLogging(app);

            if (env.IsProduction())
            {
                // An empty RequestPath maps the embedded wwwroot onto the site root.
                // ManifestEmbeddedFileProvider requires an embedded-files manifest in the
                // assembly.
                var staticFilesOptions = new StaticFileOptions
                {
                    FileProvider = new ManifestEmbeddedFileProvider(Assembly.GetExecutingAssembly(), "wwwroot"),
                    RequestPath = new PathString("")
                };
                app.UseSpaStaticFiles(staticFilesOptions);
                // Pointing the default-page options at the same provider makes the index fallback
                // also come from the embedded files.
                app.UseSpa(spa =>
                {
                    // To learn more about options for serving an Angular SPA from ASP.NET Core,
                    // see https://go.microsoft.com/fwlink/?linkid=864501
                    spa.Options.DefaultPageStaticFileOptions = staticFilesOptions;
                });
            }
            else
            {
                // Every environment other than Production takes this branch, Staging included, and
                // serves files from disk.
                app.UseStaticFiles();
                app.UseSpaStaticFiles();
                app.UseSpa(spa =>
                {
                    // To learn more about options for serving an Angular SPA from ASP.NET Core,
                    // see https://go.microsoft.com/fwlink/?linkid=864501

                    spa.Options.SourcePath = "ClientApp";
                    // Requests not handled earlier are forwarded to the client development server,
                    // which has to be running separately.
                    spa.UseProxyToSpaDevelopmentServer("http://localhost:4200");
                });
            }

            if (env.IsProduction())
            {
                // Runs only in Production, after the pipeline is built; it receives the lifetime
                // and logger.
                AppBuilderExtensions.RegisterBrowserLaunch(app, appLifetime, msLogger);
            }
        }
        private static IEdmModel GetEdmModel()
        {
            var builder = new ODataConventionModelBuilder();
            // The namespace "Hw" qualifies bound operation names in URLs, e.g.
            // /odata/Clients/Hw.DeleteBatch.
            builder.Namespace = "Hw";
            // Property and operation names are exposed in lower camel case, e.g. PortNumber as
            // portNumber.
            builder.EnableLowerCamelCase();

            var entityTypePort = builder.EntitySet<ExternalPort>("ExternalPorts").EntityType;
            // Entities are addressed by port number, e.g. /odata/ExternalPorts(3).
            entityTypePort.HasKey(t => t.PortNumber);
            // Bound to a single port, so it is invoked on one entity; the functions declared on
            // Collection are invoked on the whole set.
            entityTypePort.Function("GetClientsCount").Returns<ClientsCountDto>();
            entityTypePort.Collection.Function("GetClientTypes").ReturnsCollection<EnumValueNameDto>();

            var clients = builder.EntitySet<Client>("Clients").EntityType;
            // Clients are keyed by their local port rather than an Id.
            clients.HasKey(t => t.LocalPort);
            clients.Collection.Function("GetStatuses").ReturnsCollection<EnumValueNameDto>();
            clients.Collection.Function("GetR2Profiles").ReturnsCollection<R2Profile>();
            // These actions declare no parameters or return type here. Modems also defines
            // DeleteBatch, and the binding type tells the two apart.
            clients.Collection.Action("DeleteBatch");
            clients.Collection.Action("AcceptUnknown");
            clients.Collection.Action("RejectUnknown");

            var profilesEntity = builder.EntitySet<ModemProfile>("Profiles").EntityType;
            profilesEntity.HasKey(t => t.Id);
            // The properties are listed explicitly on the entity type configuration alongside the
            // convention-based discovery.
            profilesEntity.Property(t => t.Comment);
            profilesEntity.Property(t => t.Command1);
            profilesEntity.Property(t => t.Command2);

            var settingsEntity = builder.EntitySet<ModemsSettings>("Settings").EntityType;
            settingsEntity.HasKey(t => t.Id);
            settingsEntity.Property(t => t.ComPort);
            settingsEntity.Property(t => t.PeriodicityMins);
            settingsEntity.Property(t => t.AttemptsBeforeDisable);
            settingsEntity.Property(t => t.DelayBetweenAttemptsMins);
            settingsEntity.Property(t => t.DelayBetweenPingsSecs);
            settingsEntity.Property(t => t.DelayBetweenSmsSecs);

            var modemsAggrDto = builder.EntitySet<ModemsAggrDto>("ModemsAggr").EntityType;
            // Keyed by Status, so the set holds one aggregate row per status value with its Count.
            modemsAggrDto.HasKey(t => t.Status);
            modemsAggrDto.Property(t => t.Count);

            var modemsEntity = builder.EntitySet<ModemDto>("Modems").EntityType;
            modemsEntity.HasKey(t => t.Id);
            modemsEntity.Property(t => t.Ip);
            modemsEntity.Property(t => t.Comment);
            modemsEntity.Property(t => t.MeterSerial);
            modemsEntity.Property(t => t.MSISDN);
            modemsEntity.Property(t => t.Enabled);
            modemsEntity.Property(t => t.ProfileId);
            modemsEntity.Property(t => t.Status);
            modemsEntity.Property(t => t.DateLastSuccessPing);
            modemsEntity.Property(t => t.DateLastFailedPing);
            modemsEntity.Property(t => t.DateLastSms2Sent);
            modemsEntity.Property(t => t.AttemptsMade);

            modemsEntity.Collection.Function("GetProfiles").ReturnsCollection<ModemProfile>();
            // Returns plain strings rather than entities.
            modemsEntity.Collection.Function("GetComPorts").ReturnsCollection<string>();
            modemsEntity.Collection.Function("GetSettings").ReturnsCollection<ModemsSettings>();
            modemsEntity.Collection.Function("GetAggr").ReturnsCollection<ModemsAggrDto>();
            modemsEntity.Collection.Action("DeleteBatch");
            modemsEntity.Collection.Action("UpdateSettings");
            // Builds the model once for MapODataServiceRoute; later builder changes would not
            // reach the route.
            return builder.GetEdmModel();
        }
    }
}
