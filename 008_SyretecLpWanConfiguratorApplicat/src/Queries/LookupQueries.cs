namespace Syretec.LpWan.Configurator.Application.Queries
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using MediatR;
    using Syretec.LpWan.Configurator.Domain;
    using Syretec.LpWan.Configurator.Repository;
    using Syretec.Mercury.LpWan.Protocol;
    using Syretec.Types;

    /// <summary>The lists the front end offers in its selections.</summary>
    public enum ValueTextList
    {
        /// <summary>
        /// Reordering or inserting members changes their numbers, so a request naming a list by
        /// number would get another one.
        /// </summary>
        PortNames,
        PortBaudRates,
        PortDataBits,
        PortParities,
        PortStopBits,
        Timezones,
        ComPorts,
        PeriodTypes,
        MeterProtocols,
        ValueTypes
    }

    /// <summary>One of the selection lists, by its name.</summary>
    public class ValueTextQuery : IRequest<List<ValueText>>
    {
        public ValueTextList List { get; set; }
    }

    public class ValueTextHandler : IRequestHandler<ValueTextQuery, List<ValueText>>
    {
        private readonly IValueTextRepository _repository;

        public ValueTextHandler(IValueTextRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        /// <summary>
        /// Every member needs a case here; a value without one, or a number outside the enum, ends
        /// in ArgumentOutOfRangeException.
        /// </summary>
        public Task<List<ValueText>> Handle(ValueTextQuery request, CancellationToken cancellationToken)
        {
            switch (request.List)
            {
                case ValueTextList.PortNames: return Task.FromResult(_repository.GetPortNames());
                case ValueTextList.PortBaudRates: return Task.FromResult(_repository.GetPortBaudRates());
                case ValueTextList.PortDataBits: return Task.FromResult(_repository.GetPortDataBits());
                case ValueTextList.PortParities: return Task.FromResult(_repository.GetPortParities());
                case ValueTextList.PortStopBits: return Task.FromResult(_repository.GetPortStopBits());
                case ValueTextList.Timezones: return Task.FromResult(_repository.GetTimezones());
                case ValueTextList.ComPorts: return Task.FromResult(_repository.GetComPorts());
                case ValueTextList.PeriodTypes: return Task.FromResult(_repository.GetPeriodTypes());
                case ValueTextList.MeterProtocols: return Task.FromResult(_repository.GetMeterProtocols());
                case ValueTextList.ValueTypes: return Task.FromResult(_repository.GetValueTypes());
                default: throw new ArgumentOutOfRangeException(nameof(request.List), request.List, null);
            }
        }
    }

    /// <summary>
    /// Value is the journal's JournalType number, as JournalTypesHandler fills it.
    /// </summary>
    public class JournalTypeModel
    {
        public int Value { get; set; }
        public string Text { get; set; }
    }

    /// <summary>The event journals of a meter.</summary>
    public class JournalTypesQuery : IRequest<List<JournalTypeModel>>
    {
    }

    public class JournalTypesHandler : IRequestHandler<JournalTypesQuery, List<JournalTypeModel>>
    {
        /// <summary>
        /// JournalType.None is left out. Value carries the enum's number, Text the string EnumToStr
        /// gives; entries keep the order GetValues returns.
        /// </summary>
        public Task<List<JournalTypeModel>> Handle(JournalTypesQuery request, CancellationToken cancellationToken)
        {
            return Task.FromResult(SettingsAttribute.GetValues(typeof(JournalType))
                .Where(v => (JournalType)v != JournalType.None)
                .Select(v => new JournalTypeModel { Value = (int)v, Text = SettingsAttribute.EnumToStr(v) })
                .ToList());
        }
    }

    public class IsConnectedModel
    {
        public bool IsConnected { get; set; }
    }

    public class IsConnectedQuery : IRequest<IsConnectedModel>
    {
    }

    public class IsConnectedHandler : IRequestHandler<IsConnectedQuery, IsConnectedModel>
    {
        private readonly IDataStorage _dataStorage;

        public IsConnectedHandler(IDataStorage dataStorage)
        {
            _dataStorage = dataStorage ?? throw new ArgumentNullException(nameof(dataStorage));
        }

        /// <summary>
        /// Reads the stored flag only; no command is sent to the module.
        /// </summary>
        public Task<IsConnectedModel> Handle(IsConnectedQuery request, CancellationToken cancellationToken)
        {
            return Task.FromResult(new IsConnectedModel { IsConnected = _dataStorage.Connection.IsConnected });
        }
    }
}
