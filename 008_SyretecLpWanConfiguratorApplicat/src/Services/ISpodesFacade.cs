namespace Syretec.LpWan.Configurator.Application.Services
{
    /// <summary>Puts a SPODES (DLMS) meter on the optical port into transparent mode towards the module.</summary>
    public interface ISpodesFacade : IOptoPortMeterFacade
    {
    }
}
