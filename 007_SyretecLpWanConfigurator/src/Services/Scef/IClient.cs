using System;
using System.Threading.Tasks;
using Syretec.LpWan.Configurator.Dto.Scef;

namespace Syretec.LpWan.Configurator.Services.Scef
{
    /// <summary>The operator's SCEF NIDD API for one SCS/AS account.</summary>
    public interface IClient
    {
        Task<bool> CheckConnectionAsync(string scsAsId);
        Task<ConfigurationsDto> GetConfigurationsAsync(string scsAsId);
        Task CreateConfiguration(string scsAsId, string externalId, DateTime duration, string notificationUri);
        /// <summary>
        /// configId is the id GetConfigurationsAsync takes from each configuration's "self" link.
        /// </summary>
        Task DeletConfiguration(string scsAsId, string configId);
    }
}
