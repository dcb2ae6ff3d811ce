/*
 * Request naming, by ExternalId, the device whose configuration is to be read. The model holds
 * only that id, so any connection details must come from the stored session.
 */
using Syretec.Channels.Nidd;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.LpWan.Configurator.Options;
using Syretec.LpWan.Configurator.Parsers;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.Services.Scef;
using Syretec.LpWan.Configurator.Validation;
using Syretec.Types.Log;
using MediatR;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using ValidationResult = Syretec.LpWan.Configurator.Validation.ValidationResult;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class DeviceReadConfigCommand : IRequest
    {
        public DeviceReadConfigCommandModel Model { get; set; }
    }

    public class DeviceReadConfigCommandModel
    {
        public string ExternalId { get; set; }
    }
}
