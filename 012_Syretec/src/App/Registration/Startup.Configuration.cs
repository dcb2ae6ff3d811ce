/*
 * Registers the application's services with the dependency injection container through extension
 * methods that each return the same collection, so they can be chained. AddDataServices wires
 * serializers, file-backed stores under the content root's Files folder, repositories, hubs,
 * notifiers, monitoring and background workers. Several registrations forward one singleton under
 * a second interface so that consumers share its state: ClientPortStore is also IDataStorage, and
 * ClientMonitorBase is also IRouterEventSink, which DeviceInfoProbe then receives. The other
 * methods add a CORS default policy only when origins are configured, the ApiKey scheme with a
 * claims policy, bound options and the logger.
 */
using App.Auth.Extensions;
using App.Auth.Options;
using App.Serialization;
using BackgroundWorkers;
using ClaimsExtensions;
using ClientHubs;
using ClientMonitoring;
using ClientNotifications;
using ClientNotifications2;
using ClientPortStorage;
using ClientRegistry;
using ClientTracking;
using DataStartup;
using DeviceProtocol;
using DtoSerialization;
using Hashing;
using Hashing.Contracts;
using Syretec.PaD.Logging;
using Syretec.PaD.Repository;
using Syretec.PaD.Security;
using Syretec.PaD.Services;
using Syretec.PaD.UseCases;
using Syretec.PaD.WebApp.Syretec.PaD.Repository;
using Syretec.PaD.WebApp.Syretec.PaD.Services;
using Syretec.PaD.WebAppR.Options;
using Syretec.PaD.WebApp.Options;
using Syretec.PaD.WebApp.Services;
using JsonDtoSerialization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ModemHubs;
using ModemMonitoring;
using ModemNotifications;
using PortClientManagement;
using PortMonitoring;
using R2ProfileStorage;
using RouterEvents;
using SerilogLogging;
using Storage;
using Stores.Content;
using Stores.Disposable;
using Stores.Files;
using Stores.Operations;
using Stores.Paths;
using Stores.Services;
using TaskRunners;
using TypedDtoSerialization;

namespace App.Registration
{
    internal static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddDataServices(this IServiceCollection serviceCollection)
        {
            // These are open generic registrations, so IDtoSerializer<T> resolves to
            // JsonSerializerBase<T> for any T, while the non-generic IDtoSerializationService
            // below is a separate singleton.
            serviceCollection.AddSingleton(typeof(IDtoSerializer<>), typeof(JsonSerializerBase<>));
            serviceCollection.AddSingleton(typeof(IDtoSerializationService<>), typeof(TypedDtoSerializer<>));
            serviceCollection.AddSingleton<IDtoSerializationService, DtoJsonSerializer>();
            serviceCollection.AddSingleton<ClientPortStore>();
            // Forwarding through a factory makes IDataStorage resolve the same ClientPortStore
            // instance; registering the interface against the type directly would create a second,
            // independent store.
            serviceCollection.AddSingleton<IDataStorage>(sp => sp.GetRequiredService<ClientPortStore>());
            // Each TextFileStoreService is its own singleton bound to a single path; with content
            // root /app this one uses /app/Files/Trial/TrialTime. IHostingEnvironment must be
            // registered, since a null from GetService would fail on ContentRootPath.
            serviceCollection
                .AddSingleton(
                    sp => new Syretec.PaD.Services.TextFileStoreService(
                        System.IO.Path.Combine(sp.GetService<IHostingEnvironment>().ContentRootPath, "Files", "Trial", "TrialTime"))
                    as IFileStore);
            serviceCollection
                .AddSingleton(
                    sp => new Syretec.PaD.Services.TextFileStoreService(
                        System.IO.Path.Combine(sp.GetService<IHostingEnvironment>().ContentRootPath, "Files", "CurrentModemsSettings", "CurrentModemsSettings.json"))
                    as IDisposableStore);
            serviceCollection
                .AddSingleton(
                    sp => new Syretec.PaD.Services.TextFileStoreService(
                        System.IO.Path.Combine(sp.GetService<IHostingEnvironment>().ContentRootPath, "Files", "Trial", "Modems"))
                    as IStoreService);
            serviceCollection
                .AddSingleton(
                    sp => new Syretec.PaD.Services.TextFileStoreService(
                        System.IO.Path.Combine(sp.GetService<IHostingEnvironment>().ContentRootPath, "Files", "Trial", "Auth"))
                    as IPathStore);
            serviceCollection
                .AddSingleton(
                    sp => new Syretec.PaD.Services.TextFileStoreService(
                        System.IO.Path.Combine(sp.GetService<IHostingEnvironment>().ContentRootPath, "Files", "Trial", "R2"))
                    as IStoreOperations);
            // The last path segment comes from ResourceDecoder.ReadStringAt(29190), evaluated once
            // when this singleton is first resolved.
            serviceCollection
                .AddSingleton(
                    sp => new Syretec.PaD.Services.TextFileStoreService(
                        System.IO.Path.Combine(sp.GetService<IHostingEnvironment>().ContentRootPath, "Files", Resources.ResourceDecoder.ReadStringAt(29190)))
                    as IContentStore);
            // Scoped, so each request scope gets its own repository, unlike the singleton
            // repositories around it.
            serviceCollection.AddScoped<IR2ProfileRepository, FileR2ProfileRepository>();
            serviceCollection.AddSingleton<IModemsRepository, ModemsRepository>();
            serviceCollection.AddSingleton<IDataStorageFromTextInitializer, TextDataStorageInitializer>();
            serviceCollection.AddSingleton<ClientHub>();
            serviceCollection.AddSingleton<IClientNotifier, ClientChangeNotifier>();
            serviceCollection.AddSingleton<StatusHub>();
            serviceCollection.AddSingleton<IModemsStatusesNotificationService, ModemStatusNotifier>();
            serviceCollection.AddSingleton<ClientMonitorBase, ClientStatusTracker>();
            // Resolves the registered ClientMonitorBase (ClientStatusTracker) and casts it, so the
            // cast only succeeds if that instance implements IRouterEventSink.
            serviceCollection.AddSingleton<IRouterEventSink>(sp => (IRouterEventSink)sp.GetService<ClientMonitorBase>());
            // The probe gets an empty string and the shared sink, so its router events reach the
            // same tracker instance that ClientMonitorBase resolves to.
            serviceCollection.AddSingleton<IClientRegistry, DeviceInfoProbe>(
                sp => new DeviceInfoProbe(string.Empty, sp.GetService<IRouterEventSink>()));
            serviceCollection.AddSingleton<PortMonitorService>();
            serviceCollection.AddSingleton<IUserUseCases, PortClientService>();
            serviceCollection.AddSingleton<IAuthService, AuthServices.AuthService>();
            serviceCollection.AddSingleton<IStringTransformer, Md5Hasher>();
            serviceCollection.AddSingleton<IVersionCheckService, VersionCheck.VersionCheckService>();
            // Trial limits are fixed here at 2 ports and 100 clients, and the service reads them
            // through the shared IDataStorage.
            serviceCollection
                .AddSingleton(
                    sp => new TrialVersionService(
                        sp.GetService<IDataStorage>(),
                        trialVersionMaxPorts: 2,
                        trialVersionMaxClients: 100) as ITrialVersionService);
            // Transient, so every resolution builds a new SmsService.
            serviceCollection.AddTransient<ISmsService, SmsService>();
            // Registered as one of possibly several IBackgroundTask implementations; resolving
            // IEnumerable<IBackgroundTask> returns all of them.
            serviceCollection.AddTransient<IBackgroundTask, ModemMonitorWorker>();
            // The host starts this worker when the application starts and stops it on shutdown.
            serviceCollection.AddHostedService<PeriodicCheckWorker>();

            return serviceCollection;
        }

        public static IServiceCollection AddConfiguredCors(this IServiceCollection serviceCollection, IConfiguration configuration)
        {
            // Get<CorsOptions> yields null when the cors section is absent, and the
            // null-conditional operator carries that null through to servers.
            var configurationOptions = configuration.GetSection("cors")?.Get<CorsOptions>();
            var servers = configurationOptions?.Origins;

            // Without configured origins no CORS services or policy are registered at all.
            if (servers == null)
            {
                return serviceCollection;
            }

            serviceCollection.AddCors(options =>
                {
                    options.AddDefaultPolicy(
                        builder =>
                        {
                            // An empty but non-null origins array still creates the policy, but
                            // one that matches no origin, so cross-origin requests get no CORS
                            // headers.
                            builder
                                .WithOrigins(configurationOptions.Origins)
                                .AllowAnyHeader()
                                .AllowAnyMethod()
                                .AllowCredentials();
                        });
                });

            return serviceCollection;
        }

        public static IServiceCollection AddAuthorizationPolicies(
            this IServiceCollection serviceCollection)
        {
            // AddAuthentication("ApiKey") makes ApiKey the default scheme, and the token handler
            // is attached with its default options because the lambda sets nothing.
            TokenAuthExtensions.AddTokenAuth(
                serviceCollection.AddAuthentication("ApiKey"),
                options =>
                {
                });

            serviceCollection.AddAuthorization(options =>
                options.AddPolicy(
                    "GrantedUsersOnly",
                    policyBuilder =>
                    {
                        // A request passes GrantedUsersOnly only when the user is authenticated
                        // and HasEnabledClaim returns true for the user's claims.
                        policyBuilder.RequireAuthenticatedUser().RequireAssertion(
                            context => ClaimExtensions.HasEnabledClaim(context.User.Claims));
                    }
                )
            );

            return serviceCollection;
        }

        public static IServiceCollection AddVersionCheckOptions(this IServiceCollection serviceCollection, IConfiguration configuration)
        {
            // AdminCredentials binds from the configuration root, so its properties map to
            // top-level keys, while VersionCheckOptions reads only its named section.
            serviceCollection.Configure<AdminCredentials>(configuration);
            serviceCollection.Configure<VersionCheckOptions>(configuration.GetSection("VersionCheckOptions"));

            return serviceCollection;
        }

        public static IServiceCollection AddLogging(this IServiceCollection serviceCollection)
        {
            // SerilogLogger is shared as a single ILogger instance by all consumers.
            serviceCollection.AddSingleton<ILogger, SerilogLogger>();

            return serviceCollection;
        }
    }
}
