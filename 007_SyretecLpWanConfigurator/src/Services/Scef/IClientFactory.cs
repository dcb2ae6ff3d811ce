namespace Syretec.LpWan.Configurator.Services.Scef
{
    /// <summary>
    /// One client per credential pair; the base address comes from the factory.
    /// </summary>
    public interface IClientFactory
    {
        IClient CreateClient(string username, string password);
    }
}
