/*
 * Entry point that builds a default ASP.NET Core web host using Startup from the WebApp namespace.
 * Run blocks until the host shuts down.
 */
namespace Syretec.PaD.WebApp2
{
    using Syretec.PaD.WebApp;
    using Microsoft.AspNetCore;
    using Microsoft.AspNetCore.Hosting;

    internal class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }
        public static IWebHostBuilder CreateHostBuilder(string[] args)
        {
            return WebHost.CreateDefaultBuilder(args).UseStartup<Startup>();
        }
    }
}
