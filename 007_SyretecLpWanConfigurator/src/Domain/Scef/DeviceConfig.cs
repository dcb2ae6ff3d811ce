/*
 * A snapshot of a device's configuration read at DateRead: serial number, software and OS
 * versions, and an array of config parameter entries. HasMeters and MetersIds both query that
 * array for entries of type MeterParams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Domain.Scef
{
    public class DeviceConfig
    {
        public DeviceConfig(string serial, string softVersion, string osVersion, DateTime dateRead, ConfigParams[] @params)
        {
            Serial = serial;
            SoftVersion = softVersion;
            OsVersion = osVersion;
            DateRead = dateRead;
            Params = @params;
        }

        public string Serial { get; private set; }
        public string SoftVersion { get; private set; }
        public string OsVersion { get; private set; }

        public DateTime DateRead { get; private set; }

        public ConfigParams[] Params { get; private set; }


        /// <summary>
        /// Returns false when Params is null or has no entry of ConfigType.MeterParams.
        /// </summary>
        public bool HasMeters()
        {
            if (Params == null)
                return false;

            return Params.Where(p => p.ConfigType == ConfigType.MeterParams).Any();
        }

        /// <summary>
        /// Collects the MeterNumber of each MeterParams entry, so entries for meters 1, 1 and 3
        /// yield {1, 3}. A null Params makes Where throw ArgumentNullException, so check HasMeters
        /// first when Params may be null.
        /// </summary>
        public HashSet<byte> MetersIds()
        {
            return new HashSet<byte>(Params.Where(p => p.ConfigType == ConfigType.MeterParams).Select(p => p.MeterNumber).Distinct());
        }
    }
}
