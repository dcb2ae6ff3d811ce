namespace Syretec.LpWan.Configurator.Services.Scef
{
    /// <summary>
    /// Holds the SCEF base address. Each CreateClient call builds a new Client with its own
    /// HttpClient and credentials.
    /// </summary>
    public class ClientFactory : IClientFactory
    {
        private readonly string _baseUri;

        public ClientFactory(string baseUri)
        {
            _baseUri = baseUri;
        }

        public IClient CreateClient(string username, string password)
        {
            return new Client(_baseUri, username, password);
        }
    }
}
