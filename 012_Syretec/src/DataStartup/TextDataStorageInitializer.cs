/*
 * Loads the saved text snapshot at startup and rebuilds the in-memory data storage and the client
 * registry from it. Initialize reads the whole file and stops early on blank text. Otherwise it
 * deserializes the text, passes the snapshot through the local EnforceConstraints and then through
 * the trial-version service, and loads the result into storage. Last, it walks the ports now held
 * by storage and registers each port and its clients. Every dependency except the logger is
 * required by the constructor.
 */
using System;

namespace DataStartup
{
    using System.Linq;

    internal class TextDataStorageInitializer : Syretec.PaD.Repository.IDataStorageFromTextInitializer
    {
        private readonly IFileStore _snapshotFile;
        private readonly IDisposableStore _disposableStore;
        private readonly DtoSerialization.IDtoSerializer<Syretec.PaD.Repository.DataSnapshot> _deserializer;
        private readonly Syretec.PaD.Repository.IDataStorage _dataStorage;
        private readonly ClientRegistry.IClientRegistry _clientRegistry;
        private readonly Syretec.PaD.Logging.ILogger _logger;
        private readonly Syretec.PaD.WebApp.Syretec.PaD.Services.ITrialVersionService _trialVersionService;

        public TextDataStorageInitializer(
            IFileStore snapshotFile,
            IDisposableStore disposableStore,
            DtoSerialization.IDtoSerializer<Syretec.PaD.Repository.DataSnapshot> deserializer,
            Syretec.PaD.Repository.IDataStorage dataStorage,
            ClientRegistry.IClientRegistry clientRegistry,
            Syretec.PaD.Logging.ILogger logger,
            Syretec.PaD.WebApp.Syretec.PaD.Services.ITrialVersionService trialVersionService)
        {
            _snapshotFile = snapshotFile ?? throw new ArgumentNullException(nameof(snapshotFile));
            _disposableStore = disposableStore ?? throw new ArgumentNullException(nameof(disposableStore));
            _deserializer = deserializer ?? throw new ArgumentNullException(nameof(deserializer));
            _dataStorage = dataStorage ?? throw new ArgumentNullException(nameof(dataStorage));
            _clientRegistry = clientRegistry ?? throw new ArgumentNullException(nameof(clientRegistry));
            // The logger may be null, since every log call goes through the null-conditional
            // operator.
            _logger = logger;
            _trialVersionService = trialVersionService ?? throw new ArgumentNullException(nameof(trialVersionService));
        }

        public void Initialize()
        {
            var cName = nameof(TextDataStorageInitializer);
            _logger?.Info($"{cName}: Start initializing data storage");
            _logger?.Info($"{cName}: Reading init text");
            var text = _snapshotFile.ReadAll();
            
            // Empty or whitespace-only text leaves both storage and the client registry untouched.
            if (string.IsNullOrWhiteSpace(text))
            {
                _logger?.Info($"{cName}: Empty init text");
                return;
            }

            var ds = _deserializer.Deserialize(text);
            _logger?.Info($"{cName}: Data snapshot has been deserialized");
            _logger?.Info($"{cName}: Trying to init data storage from data snapshot");
            
            // The local constraints run first, and the trial-version service receives their
            // result.
            _dataStorage.InitFromDataSnapshot(_trialVersionService.EnforceConstraints(EnforceConstraints(ds)));
            
            _logger?.Info($"{cName}: Data storage has been filled from data snapshot");
            _logger?.Info($"{cName}: Trying to init ports and clients");

            // Ports are read back from storage rather than from the snapshot, so registration
            // follows whatever storage kept after initialization.
            foreach (var port in _dataStorage.ExternalPorts)
            {
                // A port is registered before its clients are updated, and the out results of both
                // calls are discarded.
                _clientRegistry.RegisterClient(out _, port.PortNumber, port.ClientType);
                foreach (var client in port.Clients)
                {
                    _clientRegistry.UpdateClient(
                        out _, 
                        port.PortNumber, 
                        client.LocalPort, 
                        client.SerialNumber, 
                        client.Params);
                }
            }
            
            _logger?.Info($"{cName}: The data storage has been initialized");
        }

        /// <summary>
        /// Mutates the snapshot in place and returns the same instance. Each DIRECT port keeps at
        /// most its first client, so three clients become one and an empty list stays empty. ToList
        /// is needed because ForEach is a List method.
        /// </summary>
        private Syretec.PaD.Repository.DataSnapshot EnforceConstraints(Syretec.PaD.Repository.DataSnapshot ds)
        {
            var directs = ds.ExternalPorts.Where(ep =>
                ep.ClientType == Syretec.ServerRouter.Description.R2ClientType.DIRECT).ToList();
            directs.ForEach(ep => ep.Clients = ep.Clients.Take(1).ToList());

            return ds;
        }
    }
}
