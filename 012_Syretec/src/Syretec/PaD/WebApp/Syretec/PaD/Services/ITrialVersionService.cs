/*
 * Contract that tells whether a port of a client type or a client on a port may be added, and
 * returns a constrained DataSnapshot.
 */
using Syretec.PaD.Domain;
using Syretec.PaD.Repository;
using Syretec.ServerRouter.Description;

namespace Syretec.PaD.WebApp.Syretec.PaD.Services
{
    public interface ITrialVersionService
    {
        bool CanAddPort(R2ClientType clientType);
        bool CanAddClient(ExternalPort port);
        DataSnapshot EnforceConstraints(DataSnapshot snapshot);
    }
}
