/*
 * Holds one stored device-config read: the serial, the software and OS versions, the read time and
 * the raw ConfigParams array it came from. The empty constructor and public setters let it be
 * built blank and filled one property at a time.
 */
using Syretec.Mercury.LpWan.Protocol;
using System;

namespace Syretec.LpWan.Configurator.Repository.Scef
{
    public class DeviceConfigDto
    {
        public DeviceConfigDto() { }
        public DeviceConfigDto(string serial, string softVersion, string osVersion, DateTime dateRead, ConfigParams[] @params)
        {
            this.Serial = serial;
            this.SoftVersion = softVersion;
            this.OsVersion = osVersion;
            this.DateRead = dateRead;
            this.Params = @params;
        }

        public string Serial { get; set; }
        public string SoftVersion { get; set; }
        public string OsVersion { get; set; }
        public DateTime DateRead { get; set; }
        public ConfigParams[] Params { get; set; }
    }
}
