using ElectronNET.API;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;

namespace Syretec.LpWan.Configurator
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateWebHostBuilder(args).Build().Run();
        }

        /// <summary>
        /// UseElectron does nothing unless Electron launched the program, so a plain start serves
        /// the app to a browser.
        /// </summary>
        public static IWebHostBuilder CreateWebHostBuilder(string[] args)
        {
            return WebHost.CreateDefaultBuilder(args).UseElectron(args).UseStartup<Startup>();
        }
    }
}
