/*
 * Places user data in a Data folder under the host's content root.
 */
using System.IO;
using Syretec.LpWan.Configurator.Environment;
using Microsoft.AspNetCore.Hosting;

namespace Syretec.LpWan.Configurator.WebApp.Environment
{
    public class DefaultEnvironment : IEnvironment
    {
        private readonly IHostingEnvironment _environment;

        public DefaultEnvironment(IHostingEnvironment environment)
        {
            _environment = environment ?? throw new System.ArgumentNullException(nameof(environment));
        }

        public string GetUserDataPath() {
            // With content root /srv/app this returns /srv/app/Data; nothing here creates the
            // folder.
            return Path.Combine(_environment.ContentRootPath, "Data");
        }
    }
}
