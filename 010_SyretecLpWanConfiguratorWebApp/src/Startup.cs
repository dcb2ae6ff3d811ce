using ElectronNET.API;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Syretec.LpWan.Configurator.Environment;
using Syretec.LpWan.Configurator.WebApp.Environment;
using Syretec.LpWan.Configurator.WebApp.Extensions;
using Syretec.LpWan.Configurator.WebApp.Filters;
using Syretec.LpWan.Configurator.WebApp.Hubs;

namespace Syretec.LpWan.Configurator
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddAppConfiguration(Configuration);
            services.AddAppCors(Configuration);
            services.AddAppLogging();
            services.AddAppServices();
            // The user data lives in Electron's folder when Electron runs the app, else beside it.
            services.AddSingleton<IEnvironment>(sp => HybridSupport.IsElectronActive
                ? new ElectronEnvironment()
                : (IEnvironment)new DefaultEnvironment(sp.GetRequiredService<IHostingEnvironment>()));
            services.AddSignalR();
            services.AddMvc(options =>
            {
                // UseMvc needs the classic MVC router.
                options.EnableEndpointRouting = false;
                // Every controller action passes its exceptions through this filter.
                options.Filters.Add(typeof(CustomExceptionFilterAttribute));
            })
            .AddNewtonsoftJson()
            .SetCompatibilityVersion(CompatibilityVersion.Version_2_2);
        }

        public void Configure(IApplicationBuilder app, IHostingEnvironment env, IApplicationLifetime appLifetime, ILogger<Startup> msLogger)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
                // CORS is applied only in Development; in other environments no CORS headers are
                // added to responses.
                app.UseCors();
            }

            // UseRouting must come before UseEndpoints. Endpoints serve only the SignalR hubs
            // here; controllers are reached through UseMvc below.
            app.UseRouting();
            app.UseEndpoints(endpoints =>
            {
                // These paths are the URLs hub clients connect to, so renaming one changes where
                // clients must connect.
                endpoints.MapHub<ConfigurationApplyProgressHub>("/configurationApplyProgressHub");
                endpoints.MapHub<ConnectionHub>("/connectionHub");
                endpoints.MapHub<PercentsProgressHub>("/percentsProgressHub");
                endpoints.MapHub<ScefDeviceProgressHub>("/scefDeviceProgressHub");
                endpoints.MapHub<ProgressHub>("/progressHub");
            });
            app.UseMvc();

            // The browser is opened only in Production, as the PaD app does.
            if (env.IsProduction())
            {
                app.UseBrowserLauncherOnStartup(appLifetime, msLogger);
            }
        }
    }
}
