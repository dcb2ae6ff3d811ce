/*
 * Checks for a newer release by fetching a version document from the configured URL, deserializing
 * it, and comparing its version string with this assembly's Major.Minor.Build version. The result
 * is returned as a VersionCheckDto carrying the remote version, its download URL and an update
 * flag. Any failure along the way is logged and rethrown to the caller.
 */
using Syretec.PaD.Logging;
using Syretec.PaD.Services;
using Syretec.PaD.WebApp.Options;
using Syretec.PaD.WebApp.Services;
using Microsoft.Extensions.Options;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Syretec.PaD.WebApp.Services
{
    /// <summary>
    /// Holds the result of one check.
    /// </summary>
    public class VersionCheckDto
    {
        public string Version { get; set; }
        public string DownloadUrl { get; set; }
        public bool NeedUpdate { get; set; }
    }
}

namespace VersionCheck
{
    class VersionCheckService : IVersionCheckService
    {
        private readonly IOptions<VersionCheckOptions> _versionOptions;
        private readonly ILogger _logger;
        private readonly IDtoSerializationService<VersionCheckResult> _serializationService;

        public VersionCheckService(IOptions<VersionCheckOptions> versionOptions, 
            ILogger logger, IDtoSerializationService<VersionCheckResult> serializationService)
        {
            _versionOptions = versionOptions ?? throw new ArgumentNullException(nameof(versionOptions));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _serializationService =  serializationService ?? throw new ArgumentNullException(nameof(serializationService));
        }

        public async Task<VersionCheckDto> Check()
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    // A new HttpClient is created and disposed on every call, and the response
                    // status is not inspected before reading its body.
                    var responce = await client.GetAsync(_versionOptions.Value.Url);
                    var responceText = await responce.Content.ReadAsStringAsync();

                    var deserializedResponce = _serializationService.Deserialize(responceText);
                    var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                    var mask = $"{currentVersion.Major}.{currentVersion.Minor}.{currentVersion.Build}";

                    if (deserializedResponce.Version != mask)
                        return new VersionCheckDto
                        {
                            Version = deserializedResponce.Version,
                            DownloadUrl = deserializedResponce.DownloadUrl,
                            NeedUpdate = true
                        };
                    else
                        return new VersionCheckDto
                        {
                            Version = deserializedResponce.Version,
                            DownloadUrl = deserializedResponce.DownloadUrl,
                            NeedUpdate = false
                        };
                }
            }
            catch(Exception e)
            {
                // The exception is logged here and then rethrown unchanged, so callers still see
                // the failure.
                _logger.Error(e, "Ошибка получения новой версии. Убедитесь, что есть доступ на сервер обновлений");
                throw;
            }
        }
    }
}
