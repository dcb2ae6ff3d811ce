/*
 * Registers the application's services, CORS policy, logging and bound options in the DI container
 * through extension methods called at startup. Most services are singletons, so one instance
 * serves every request. Modem drivers, DFU file builders and firmware-update settings are chosen
 * per modem by injected Func delegates that switch on the Modems value. The repository manager and
 * the SCEF client factory are built by hand from the environment and the connection options. Those
 * options come from the sections bound in AddAppConfiguration, which must be added to the same
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Syretec.Channels.Nidd;
using Syretec.Mercury.LpWan.Client;
using Syretec.LpWan.Configurator.Adapters;
using Syretec.LpWan.Configurator.Application;
using Syretec.LpWan.Configurator.Application.Services;
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.Docs.Scef;
using Syretec.LpWan.Configurator.Docs.Excel.Scef;
using Syretec.LpWan.Configurator.Environment;
using Syretec.LpWan.Configurator.Logging;
using Syretec.LpWan.Configurator.Options;
using Syretec.LpWan.Configurator.Repository;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Serialization;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.Services.DFU;
using BC66 = Syretec.LpWan.Configurator.Services.DFU.BC66;
using M66XX = Syretec.LpWan.Configurator.Services.DFU.M66XX;
using Syretec.LpWan.Configurator.Services.Modem;
using Syretec.LpWan.Configurator.Services.Scef;
using Syretec.LpWan.Configurator.WebApp.Hubs;
using Syretec.LpWan.Configurator.WebApp.Options;
using Syretec.LpWan.Configurator.WebApp.Services;
using Syretec.LpWan.Configurator.WebApp.Services.Scef;
using Syretec.Types.Log;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using ILogger = Syretec.LpWan.Configurator.Logging.ILogger;

namespace Syretec.LpWan.Configurator.WebApp.Extensions
{
    public static class ServicesCollectionExtensions
    {
        public static IServiceCollection AddAppServices(this IServiceCollection services) {
            // Scans the assembly that holds IAssemblyMarker for MediatR handlers, including those
            // for the commands posted to CommandsController.
            services.AddMediatR(typeof(IAssemblyMarker).Assembly);

            services.AddSingleton<IDataStorage, DataStorage>();

            services.AddSingleton<IProtocolParamsSerializer, ProtocolParamsSerializer>();
            
            // Registered under its own type so that the two interface registrations below can
            // forward to this one instance. Registering each interface against the type directly
            // would create separate instances with separate state.
            services.AddSingleton<DeviceProxyService>();

            services.AddSingleton<IConnectionLostHandler, ConnectionLostHandler>();
            services.AddSingleton<IDeviceProxyService>(sp => sp.GetService<DeviceProxyService>());
            services.AddSingleton<IClientConfigCallback>(sp => sp.GetService<DeviceProxyService>());

            services.AddSingleton<IMercuryCrc, MercuryCrc>();

            services.AddSingleton<ISpodesFacade, SpodesFacade>();
            services.AddSingleton<IMercuryFacade, MercuryFacade>();

            services.AddSingleton<IDeviceFactory, RealDeviceFactory>();
            
            services.AddSingleton<BC66Modem>();
            services.AddSingleton<M66DSModem>();
            services.AddSingleton<M66FAModem>();
            services.AddSingleton<M66FBModem>();
            services.AddSingleton<BG95M3LAR02A03Modem>();
            // Each call returns the singleton driver for the given modem, and an unlisted value
            // throws NotSupportedException. For a value outside the enum, Enum.GetName returns
            // null, which leaves empty parentheses in the message.
            services.AddSingleton<Func<Modems, IModem>>(sp => modem => {
                switch (modem) {
                    case Modems.BC66: return sp.GetService<BC66Modem>();
                    case Modems.M66DS: return sp.GetService<M66DSModem>();
                    case Modems.M66FA: return sp.GetService<M66FAModem>();
                    case Modems.M66FB: return sp.GetService<M66FBModem>();
                    case Modems.BG95M3LAR02A03: return sp.GetService<BG95M3LAR02A03Modem>();
                    default:
                        throw new NotSupportedException("Modem (" + Enum.GetName(typeof(Modems), modem) + ") is not supported");
                }
            });
            
            services.AddSingleton<BC66.DFUFileBuilder>();
            services.AddSingleton<M66XX.DFUFileBuilder>();
            // The three M66 variants share one builder. BG95M3LAR02A03 has a driver above but no
            // case here, so asking for its builder throws NotSupportedException.
            services.AddSingleton<Func<Modems, IDFUFileBuilder>>(sp => modem => {
                switch (modem) {
                    case Modems.BC66: return sp.GetService<BC66.DFUFileBuilder>();
                    case Modems.M66DS:
                    case Modems.M66FA:
                    case Modems.M66FB:
                        return sp.GetService<M66XX.DFUFileBuilder>();
                    default:
                        throw new NotSupportedException("Modem " + Enum.GetName(typeof(Modems), modem) + " is not supported");
                }
            });

            // The options are fetched on every call, but IOptions computes Value only once, so the
            // settings are fixed after first use. M66DS, M66FA and M66FB all get the M66XX
            // section.
            services.AddSingleton<Func<Modems, ModuleFirmwareUpdateOptions.ModemOptions>>(sp => modem => {
                var moduleFirmwareUpdateOptions = sp.GetService<IOptions<ModuleFirmwareUpdateOptions>>();
                switch (modem) {
                    case Modems.BC66: return moduleFirmwareUpdateOptions.Value.BC66;
                    case Modems.M66DS:
                    case Modems.M66FA:
                    case Modems.M66FB:
                        return moduleFirmwareUpdateOptions.Value.M66XX;
                    default:
                        throw new NotSupportedException("Modem " + Enum.GetName(typeof(Modems), modem) + " is not supported");
                }
            });

            // Open generic registration: each ISerializationService<T> resolves to its own
            // JsonSerializationService<T> singleton, one per T.
            services.AddSingleton(typeof(ISerializationService<>), typeof(JsonSerializationService<>));
            services.AddSingleton<IConfigurationTemplateRepository, ConfigurationTemplateFileRepository>();

            services.AddSingleton<IValueTextRepository, StaticValueTextRepository>();
            
            services.AddSingleton<ConfigurationApplyProgressHub>();
            services.AddSingleton<IMultiOperationsProgressNotificationService, SignalRMultiOperationsProgressNotificationService>();

            services.AddSingleton<ConnectionHub>();
            services.AddSingleton<IConnectionLostNotificationService, SignalRConnectionLostNotificationService>();

            services.AddSingleton<PercentsProgressHub>();

            services.AddSingleton<IModuleFirmwareUpdateProgressService, SignalRModuleFirmwareUpdateProgressService>();

            // ScefApiBaseUri is read only once, when this singleton is first resolved, and is then
            // passed to the ClientFactory constructor.
            services.AddSingleton<IClientFactory>(sp => {
                var configuration = sp.GetService<IOptions<ConnectionOptions>>();
                return new ClientFactory(configuration.Value.ScefApiBaseUri);
            });
            services.AddSingleton<IConnectionStorage, ConnectionStorage>();
            services.AddSingleton<INotificationsListenerService, NotificationsListenerService>();

            services.AddSingleton<IDeviceProxyServiceFactory, DeviceProxyServiceFactory>();

            services.AddSingleton<ScefDeviceProgressHub>();
            services.AddSingleton<IDeviceProgressNotificationService, SignalRDeviceProgressNotificationService>();
            
            // The serializers are created here rather than resolved from the container, with
            // type-name JSON used for config and meter data. IEnvironment is not registered by
            // these methods, and GetService passes null if the container holds none.
            services.AddSingleton<IRepositoryManager>(sp => 
                new FileRepositoryManager(
                    sp.GetService<IEnvironment>(),
                    new JsonSerializationService<List<DeviceIdDto>>(),
                    new JsonWithTypeNamesSerializationService<DeviceConfigDto>(),
                    new JsonWithTypeNamesSerializationService<List<MeterDataDto>>(),
                    new JsonWithTypeNamesSerializationService<List<MeterArchiveValueDto>>()
                )
            );

            // The document generators and the parser are transient, so each resolution gets a new
            // instance and no state is shared.
            services.AddTransient<IConfigDocGen, ConfigExcelGen>();
            services.AddTransient<IConfigDocTemplateGen, ConfigExcelTemplateGen>();
            services.AddTransient<IConfigDocParser, ConfigExcelParser>();

            return services;
        }

        /// <summary>
        /// Registers a default CORS policy only when Cors:Origins is configured; otherwise this
        /// method adds no CORS services.
        /// </summary>
        public static IServiceCollection AddAppCors(this IServiceCollection services, IConfiguration configuration) {
            var configurationSection = configuration.GetSection("Cors");
            var configurationOptions = configurationSection?.Get<CorsOptions>();

            
            if (configurationOptions?.Origins != null) {
                services.AddCors(options => {
                    options.AddDefaultPolicy(builder => {
                        // Explicit origins are needed here because ASP.NET Core rejects
                        // AllowCredentials together with AllowAnyOrigin.
                        builder
                            .WithOrigins(configurationOptions.Origins)
                            .AllowAnyHeader()
                            .AllowAnyMethod()
                            .AllowCredentials();
                    });
                });
            }

            return services;
        }

        /// <summary>
        /// SeriLogger is the single logger, and the ILog registration wraps that same instance in
        /// an adapter for code that expects ILog.
        /// </summary>
        public static IServiceCollection AddAppLogging(this IServiceCollection services) {
            services.AddSingleton<ILogger, SeriLogger>();
            services.AddSingleton<ILog>(sp => new LoggerAdapter(sp.GetRequiredService<ILogger>()));
            return services;
        }

        public static IServiceCollection AddAppConfiguration(this IServiceCollection services, IConfiguration configuration)
        {
            // Binds each configuration section to its options type. Values are read when the
            // options are first requested, and a missing section leaves the default values.
            services.Configure<ConnectionOptions>(configuration.GetSection("Connection"));
            services.Configure<FirmwareUpdateOptions>(configuration.GetSection("FirmwareUpdate"));
            services.Configure<ModuleFirmwareUpdateOptions>(configuration.GetSection("ModuleFirmwareUpdate"));
            return services;
        }
    }
}
