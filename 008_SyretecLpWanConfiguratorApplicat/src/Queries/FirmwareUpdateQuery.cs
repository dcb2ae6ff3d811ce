/*
 * Carries no parameters, and sending it through MediatR requests a FirmwareUpdateModel.
 */
namespace Syretec.LpWan.Configurator.Application.Queries
{
    using MediatR;

    public class FirmwareUpdateQuery : IRequest<FirmwareUpdateModel>
    {
    }
}
