/*
 * Opens the default browser at the app's own address once the host has started. The extension
 * method registers a startup callback that reads the bound server addresses, prefers an HTTPS one
 * and passes it to LaunchBrowser, which picks a launch command for the current operating system.
 */
using Syretec.LpWan.Configurator;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Syretec.LpWan.Configurator.WebApp.Extensions
{
    public static class ApplicationBuilderExtensions
    {
        public static void UseBrowserLauncherOnStartup(this IApplicationBuilder app, IApplicationLifetime appLifetime, ILogger<Startup> msLogger)
        {
            // Running on ApplicationStarted means the server is already listening and its address
            // list is filled.
            appLifetime.ApplicationStarted.Register(() =>
            {
                msLogger.LogWarning($"Запускаю браузер...");
                msLogger.LogWarning($"!!! Internet Explorer не поддерживается. Используйте современные браузеры (Chrome, Firefox, Edge, Opera и т.п.)");

                var addresses = app.ServerFeatures.Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>();

                // The prefix match is case-sensitive; if no address matches, the first bound
                // address is used, whatever its scheme.
                var httpsUrl = addresses.Addresses.FirstOrDefault(url => url.StartsWith("https"));
                if (httpsUrl != null)
                {
                    LaunchBrowser(httpsUrl.Replace("[::]", "localhost"));
                    return;
                }

                // HTTPS url not found
                LaunchBrowser(app.ServerFeatures
                    .Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>()
                    .Addresses.First()
                    .Replace("[::]", "localhost"));
            });
        }

        private static void LaunchBrowser(string url)
        {
            // Windows uses the shell's default URL handler, Linux uses xdg-open and macOS uses
            // open; any other platform launches nothing.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var psi = new ProcessStartInfo(url) { UseShellExecute = true };
                Process.Start(psi);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Process.Start("xdg-open", url);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                Process.Start("open", url);
            }
        }
    }
}
