/*
 * Startup helpers that run against the application builder: they pull services from the container
 * to seed data storage from text, start port monitoring, route a diagnostics logger's output into
 * the app's debug log, and open a browser on the server's address once hosting has started. Each
 * helper resolves its service with GetService, so a missing registration shows up as a
 * NullReferenceException at the call rather than as a resolution error.
 */
using Syretec.PaD.Repository;
using Syretec.PaD.WebApp;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace WebAppStartup
{
    static class AppBuilderExtensions
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void InitializeDataStorage(this IApplicationBuilder app)
        {
            app.ApplicationServices.GetService<IDataStorageFromTextInitializer>().Initialize();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void StartBackgroundTask(this IApplicationBuilder app)
        {
            app.ApplicationServices.GetService<PortMonitoring.PortMonitorService>().StartMonitoring();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ConfigureDebugLogging(this IApplicationBuilder app)
        {
            var logger = app.ApplicationServices.GetService<Syretec.PaD.Logging.ILogger>();
            Diagnostics.Logger2.Enabled = true;
            // Each call adds another handler, so calling this method twice writes every debug line
            // twice.
            Diagnostics.Logger2.OutputWriter += logger.Debug;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RegisterBrowserLaunch(this IApplicationBuilder app, IApplicationLifetime appLifetime, ILogger<Startup> msLogger)
        {
            // Deferred to ApplicationStarted because the server addresses are only filled in once
            // the server is listening.
            appLifetime.ApplicationStarted.Register(delegate
            {
                msLogger.LogWarning("Server has been started");
                msLogger.LogWarning("Opening http://* in browser");
                string text = app.ServerFeatures.Get<IServerAddressesFeature>().Addresses.FirstOrDefault((string url) => url.StartsWith("http://"));
                if (text == null)
                {
                    // With no HTTP address it falls back to the first address of any scheme, and
                    // First throws if the list is empty.
                    OpenBrowser(app.ServerFeatures.Get<IServerAddressesFeature>().Addresses.First().Replace("*", "localhost"));
                }
                else
                {
                    OpenBrowser(text.Replace("*", "localhost"));
                }
            });
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void OpenBrowser(string url)
        {
            // Picks a launcher for each operating system; on any other platform nothing is opened.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Process.Start(new ProcessStartInfo(Resources.ResourceDecoder.ReadStringAt(26446), Resources.ResourceDecoder.ReadStringAt(26456) + url));
                return;
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Process.Start(Resources.ResourceDecoder.ReadStringAt(26478), url);
                return;
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                Process.Start(Resources.ResourceDecoder.ReadStringAt(26498), url);
            }
        }
    }
}
