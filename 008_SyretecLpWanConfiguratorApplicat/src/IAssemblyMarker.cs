namespace Syretec.LpWan.Configurator.Application
{
    /// <summary>Marks this assembly, where MediatR looks for the handlers.</summary>
    public interface IAssemblyMarker
    {
    }
}
