/*
 * Defines the result types for device-proxy requests. Each type is immutable after construction.
 * The base type carries a success flag and an error message. Meter results add the meter's date
 * and serial number. Every concrete type adds the payload of one request kind, and several of
 * those payloads are nullable value types.
 */
using Syretec.Mercury.LpWan.Client;
using Syretec.Mercury.LpWan.Protocol;
using System;
using System.Collections.Generic;
using ValueType = Syretec.Mercury.LpWan.Protocol.ValueType;

namespace Syretec.LpWan.Configurator.Services
{
    /// <summary>
    /// Shared base holding the success flag and error text. Its constructor is protected, so it is
    /// only created through a concrete result.
    /// </summary>
    public abstract class DeviceProxyResult
    {
        protected DeviceProxyResult(bool isOk, string errorMessage)
        {
            IsOk = isOk;
            ErrorMessage = errorMessage;
        }

        public bool IsOk { get; }
        public string ErrorMessage { get; }
    }

    public class DeviceProxyReadParamsResult : DeviceProxyResult
    {
        public DeviceProxyReadParamsResult(bool isOk, string errorMessage, ConfigParams[] configParams) : base(isOk, errorMessage)
        {
            ConfigParams = configParams;
        }

        /// <summary>
        /// The private setter means the array is assigned only by the constructor. The reference is
        /// stored as passed in.
        /// </summary>
        public ConfigParams[] ConfigParams { get; private set; }
    }

    /// <summary>
    /// Adds nothing to the read result, so a connect reports the configuration parameters read from
    /// the device in the same shape as a read.
    /// </summary>
    public class DeviceProxyConnectResult : DeviceProxyReadParamsResult
    {
        public DeviceProxyConnectResult(bool isOk, string errorMessage, ConfigParams[] configParams) : base(isOk, errorMessage, configParams)
        {
        }
    }

    public class DeviceProxyWriteParamsResult : DeviceProxyResult
    {
        public DeviceProxyWriteParamsResult(bool isOk, string errorMessage) : base(isOk,errorMessage)
        {
        }
    }

    public class DeviceProxyRebootResult : DeviceProxyResult
    {
        public DeviceProxyRebootResult(bool isOk, string errorMessage) : base(isOk,errorMessage)
        {
        }
    }

    /// <summary>
    /// Base for all meter results. DateMeter is nullable, so it can be absent, and Serial is stored
    /// as given.
    /// </summary>
    public class DeviceProxyMeterRasult : DeviceProxyResult
    {
        public DeviceProxyMeterRasult(bool isOk, DateTime? dateMeter, string serial, string errorMessage) : base(isOk, errorMessage)
        {
            DateMeter = dateMeter;
            Serial = serial;
        }

        public string Serial { get; }
        public DateTime? DateMeter { get; }
    }

    /// <summary>
    /// Params is nullable, so a result can carry no meter state.
    /// </summary>
    public class DeviceProxyMeterStatusResult : DeviceProxyMeterRasult
    {
        public DeviceProxyMeterStatusResult(bool isOk, DateTime? dateMeter, string serial, MeterStateParams? @params, string errorMessage)
            : base(isOk, dateMeter, serial, errorMessage)
        {
            Params = @params;
        }

        public MeterStateParams? Params { get; }
    }

    /// <summary>
    /// Values is kept as the sequence passed in, so enumerating it later works on that same
    /// sequence.
    /// </summary>
    public class DeviceProxyMeterReadInstantaneousResult : DeviceProxyMeterRasult
    {
        public DeviceProxyMeterReadInstantaneousResult(bool isOk, DateTime? dateMeter, string serial, IEnumerable<InstantaneousValue> values, string errorMessage)
            : base(isOk, dateMeter, serial, errorMessage)
        {
            Values = values;
        }

        public IEnumerable<InstantaneousValue> Values { get; }
    }

    /// <summary>
    /// Has the same shape as the instantaneous result and uses the same InstantaneousValue element
    /// type for energy readings.
    /// </summary>
    public class DeviceProxyMeterReadEnergyResult : DeviceProxyMeterRasult
    {
        public DeviceProxyMeterReadEnergyResult(bool isOk, DateTime? dateMeter, string serial, IEnumerable<InstantaneousValue> values, string errorMessage)
            : base(isOk, dateMeter, serial, errorMessage)
        {
            Values = values;
        }

        public IEnumerable<InstantaneousValue> Values { get; }
    }

    public class DeviceProxyMeterReadArchiveResult : DeviceProxyMeterRasult
    {
        public DeviceProxyMeterReadArchiveResult(bool isOk, DateTime? dateMeter, string serial, IEnumerable<ArchiveValue> values, string errorMessage)
            : base(isOk, dateMeter, serial, errorMessage)
        {
            Values = values;
        }

        public IEnumerable<ArchiveValue> Values { get; }
    }

    public class DeviceProxyMeterReadPassportResult : DeviceProxyMeterRasult
    {
        public DeviceProxyMeterReadPassportResult(bool isOk, DateTime? dateMeter, string serial, MeterPassport passport, string errorMessage)
            : base(isOk, dateMeter, serial, errorMessage)
        {
            Passport = passport;
        }

        public MeterPassport Passport { get; }
    }

    /// <summary>
    /// Answer holds the modem's reply separately from ErrorMessage.
    /// </summary>
    public class DeviceProxyExecModemCommandResult : DeviceProxyResult
    {
        public DeviceProxyExecModemCommandResult(bool isOk, string errorMessage, string answer) : base(isOk, errorMessage)
        {
            Answer = answer;
        }

        public string Answer { get; }
    }

    /// <summary>
    /// Start and end of a time write have separate results. The start holds WriteTimeParams and the
    /// end holds WriteTimeResultParams, both nullable.
    /// </summary>
    public class DeviceProxyMeterWriteTimeStartResult : DeviceProxyMeterRasult
    {
        public DeviceProxyMeterWriteTimeStartResult(bool isOk, DateTime? dateMeter, string serial, WriteTimeParams? @params,  string errorMessage) : base(isOk, dateMeter, serial, errorMessage)
        {
            Params = @params;
        }

        public WriteTimeParams? Params { get; }
    }
    public class DeviceProxyMeterWriteTimeEndResult : DeviceProxyMeterRasult
    {
        public DeviceProxyMeterWriteTimeEndResult(bool isOk, DateTime? dateMeter, string serial, WriteTimeResultParams? @params, string errorMessage) : base(isOk, dateMeter, serial, errorMessage)
        {
            Params = @params;
        }

        public WriteTimeResultParams? Params { get; }
    }

    /// <summary>
    /// LoadState is a nullable bool, so besides on and off it can be left unset.
    /// </summary>
    public class DeviceProxyMeterReadLoadStateResult : DeviceProxyMeterRasult
    {
        public DeviceProxyMeterReadLoadStateResult(bool isOk, DateTime? dateMeter, string serial, bool? loadState, string errorMessage) : base(isOk, dateMeter, serial, errorMessage)
        {
            LoadState = loadState;
        }

        public bool? LoadState { get; }
    }
    
    public class DeviceProxyMeterWriteLoadStateResult : DeviceProxyMeterRasult
    {
        public DeviceProxyMeterWriteLoadStateResult(bool isOk, DateTime? dateMeter, string serial, LoadStateParams? @params, string errorMessage) : base(isOk, dateMeter, serial, errorMessage)
        {
            Params = @params;
        }

        public LoadStateParams? Params { get; }
    }
    
    /// <summary>
    /// Value and Duration are separate nullable fields, so either one can be missing on its own.
    /// </summary>
    public class DeviceProxyMeterReadPowerLimitResult : DeviceProxyMeterRasult
    {
        public DeviceProxyMeterReadPowerLimitResult(bool isOk, DateTime? dateMeter, string serial, ushort? value, ushort? duration, string errorMessage) : base(isOk, dateMeter, serial, errorMessage)
        {
            Value = value;
            Duration = duration;
        }

        public ushort? Value { get; }
        public ushort? Duration { get; }
    }
    
    public class DeviceProxyMeterReadTariffScheduleResult : DeviceProxyMeterRasult
    {
        public DeviceProxyMeterReadTariffScheduleResult(bool isOk, DateTime? dateMeter, string serial, ScheduleParams<byte>? value, string errorMessage) : base(isOk, dateMeter, serial, errorMessage)
        {
            Value = value;
        }

        public ScheduleParams<byte>? Value { get; }
    }
    
    public class DeviceProxyMeterWritePowerLimitResult : DeviceProxyMeterRasult
    {
        /// <summary>
        /// ValueType here is the protocol's ValueType brought in by the alias above, not
        /// System.ValueType.
        /// </summary>
        public DeviceProxyMeterWritePowerLimitResult(bool isOk, DateTime? dateMeter, string serial, ValueType[] valueTypes, string errorMessage) : base(isOk, dateMeter, serial, errorMessage)
        {
            ValueTypes = valueTypes;
        }

        public ValueType[] ValueTypes { get; }
    }
    
    public class DeviceProxyMeterWriteTariffScheduleResult : DeviceProxyMeterRasult
    {
        /// <summary>
        /// Value is a reference result type, unlike the nullable structs used by the other write
        /// results.
        /// </summary>
        public DeviceProxyMeterWriteTariffScheduleResult(bool isOk, DateTime? dateMeter, string serial, WriteTariffScheduleCommandResult value, string errorMessage) : base(isOk, dateMeter, serial, errorMessage)
        {
            Value = value;
        }

        public WriteTariffScheduleCommandResult Value { get; }
    }
    
    public class DeviceProxyMeterReadEventsResult : DeviceProxyMeterRasult
    {
        /// <summary>
        /// The events payload is stored exactly as passed in, including null.
        /// </summary>
        public DeviceProxyMeterReadEventsResult(bool isOk, DateTime? dateMeter, string serial, EventsParams value, string errorMessage) : base(isOk, dateMeter, serial, errorMessage)
        {
            Value = value;    
        }

        public EventsParams Value { get; }
    }
}
