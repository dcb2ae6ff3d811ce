/*
 * Declares the MediatR request and result types for device state. DevicesStateQuery asks for every
 * device and returns a list, while DeviceStateQuery asks for one device by external id.
 * DeviceStateModel is an immutable snapshot whose values are all set through the constructor.
 */
using System.Collections.Generic;
using MediatR;
using Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Domain.Scef;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    /// <summary>
    /// Carries no parameters; the handler decides which devices are listed.
    /// </summary>
    public class DevicesStateQuery : IRequest<DevicesStateModel>
    {
    }

    public class DevicesStateModel : List<DeviceStateModel>
    {
    }

    /// <summary>
    /// Identifies the device by its string external id rather than by the numeric id.
    /// </summary>
    public class DeviceStateQuery : IRequest<DeviceStateModel>
    {
        public string ExternalId { get; set; }
    }

    public class DeviceStateModel
    {
        /// <summary>
        /// All values are fixed here; the properties have no setters.
        /// </summary>
        public DeviceStateModel(
            int id,
            string externalId,
            string configId,
            string serial,
            long? lastSync,
            string softVersion,
            string osVersion,
            bool hasMeters)
        {
            Id = id;
            ExternalId = externalId;
            ConfigId = configId;
            Serial = serial;
            LastSync = lastSync;
            SoftVersion = softVersion;
            OsVersion = osVersion;
            HasMeters = hasMeters;
        }

        public int Id { get; }

        public string ExternalId { get; }

        public string ConfigId { get; }

        public string Serial { get; }

        public long? LastSync { get; }

        public string SoftVersion { get; }

        public string OsVersion { get; }

        /// <summary>
        /// Tells clients whether meter data exists for this device without loading that data.
        /// </summary>
        public bool HasMeters { get; }
    }
}
