/*
 * Asynchronous contract that sends an SMS text to a number through a named COM port, yielding a
 * boolean.
 */
using System.Threading.Tasks;

namespace Syretec.PaD.Services
{
    public interface ISmsService
    {
        Task<bool> SendTextAsync(string comPort, string msisdn, string message);
    }
}
