/*
 * Asynchronous contract returning a VersionCheckDto from a single Check call.
 */
using System.Threading.Tasks;

namespace Syretec.PaD.WebApp.Services
{
    public interface IVersionCheckService
    {
        Task<VersionCheckDto> Check();
    }
}
