using System.Threading.Tasks;
using Syretec.LpWan.Configurator.Domain;

namespace Syretec.LpWan.Configurator.Application.Services
{
    /// <summary>Puts a Mercury meter on the optical port into transparent mode towards the module.</summary>
    public interface IMercuryFacade : IOptoPortMeterFacade
    {
    }

    /// <summary>Puts a meter on the optical port into transparent mode towards the module.</summary>
    public interface IOptoPortMeterFacade
    {
        Task<bool> ConnectAsync(OptoPortConnection @params);
        Task SetupTransparentModeAsync(int portNumber, int duration, int inactiveTimeout);
        Task CloseAsync();
    }
}
