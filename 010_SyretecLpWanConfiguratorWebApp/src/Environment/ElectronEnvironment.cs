/*
 * Returns the Electron app's user data path, blocking the caller until the async lookup completes.
 */
using Syretec.LpWan.Configurator.Environment;
using ElectronNET.API;
using ElectronNET.API.Entities;

namespace Syretec.LpWan.Configurator.WebApp.Environment
{
    public class ElectronEnvironment : IEnvironment
    {
        public string GetUserDataPath() {
            return Electron.App.GetPathAsync(PathName.UserData).Result;
        }
    }
}
