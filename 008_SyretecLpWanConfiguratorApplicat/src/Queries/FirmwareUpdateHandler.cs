namespace Syretec.LpWan.Configurator.Application.Queries
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using MediatR;
    using Microsoft.Extensions.Options;
    using Newtonsoft.Json;
    using Syretec.LpWan.Configurator.Exceptions;
    using Syretec.LpWan.Configurator.Options;
    using Syretec.LpWan.Configurator.Repository;

    /// <summary>
    /// The updates offered for the connected module: the firmware server's list
    /// ({BaseUrl}versions.json: for the system part and the application part, the versions each
    /// current version can go to, with their URLs) taken for the module's current versions.
    /// </summary>
    public class FirmwareUpdateHandler : IRequestHandler<FirmwareUpdateQuery, FirmwareUpdateModel>
    {
        /// <summary>
        /// One client serves all requests, since HttpClient is meant to be reused rather than
        /// created per call.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();
        private readonly IDataStorage _dataStorage;
        private readonly IOptions<FirmwareUpdateOptions> _firmwareUpdateOptions;

        public FirmwareUpdateHandler(IDataStorage dataStorage, IOptions<FirmwareUpdateOptions> firmwareUpdateOptions)
        {
            _dataStorage = dataStorage ?? throw new ArgumentNullException(nameof(dataStorage));
            _firmwareUpdateOptions = firmwareUpdateOptions ?? throw new ArgumentNullException(nameof(firmwareUpdateOptions));
        }

        private class VersionList
        {
            public Dictionary<string, List<VersionUrl>> Os { get; set; }
            public Dictionary<string, List<VersionUrl>> App { get; set; }
        }

        public async Task<FirmwareUpdateModel> Handle(FirmwareUpdateQuery request, CancellationToken cancellationToken)
        {
            if (!_dataStorage.Connection.IsConnected || _dataStorage.ConfigurationModel == null)
                throw new DeviceIsNotConnectedException();
            var info = _dataStorage.ConfigurationModel.DeviceInfo;
            // Leaves exactly one slash before the file name: a BaseUrl of "a/fw//" or "a/fw" both
            // give "a/fw/versions.json".
            var baseUrl = _firmwareUpdateOptions.Value.BaseUrl.TrimEnd('/') + "/";
            // A document holding just null yields an empty list, so both blocks come back with no
            // targets. A failed download throws from GetStringAsync.
            var list = JsonConvert.DeserializeObject<VersionList>(await HttpClient.GetStringAsync(baseUrl + "versions.json", cancellationToken)) ?? new VersionList();

            // To is never null: a missing section, a null current version or a version absent from
            // the list all give an empty list.
            FirmwareUpdateBlock Block(Dictionary<string, List<VersionUrl>> versions, string from) => new FirmwareUpdateBlock
            {
                From = from,
                To = versions != null && from != null && versions.TryGetValue(from, out var to) ? to : new List<VersionUrl>()
            };

            return new FirmwareUpdateModel { Os = Block(list.Os, info.OsVersion), App = Block(list.App, info.SoftVersion) };
        }
    }
}
