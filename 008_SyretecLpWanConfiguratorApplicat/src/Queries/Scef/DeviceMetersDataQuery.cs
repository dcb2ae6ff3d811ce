/*
 * A MediatR request for one device's meters data, selected by DeviceId.
 */
using MediatR;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    public class DeviceMetersDataQuery : IRequest<DeviceMetersDataModel>
    {
        public int DeviceId { get; set; }
    }
}
