using System.Threading.Tasks;
using Syretec.LpWan.Configurator.Domain;

namespace Syretec.LpWan.Configurator.Services
{
    public interface IConnectionLostNotificationService
    {
        bool Enabled { get; set; }
        /// <summary>
        /// Takes the parameters of the connection that was lost.
        /// </summary>
        Task ConnectionLostAsync(Connection.ParamsModel connectionParams);
    }
}
