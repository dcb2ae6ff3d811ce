/*
 * Contract with one Changed call that takes a ModemStatus.
 */
using Syretec.PaD.Domain;

namespace Syretec.PaD.Services
{
    public interface IModemsStatusesNotificationService
    {
        void Changed(ModemStatus status);
    }
}
