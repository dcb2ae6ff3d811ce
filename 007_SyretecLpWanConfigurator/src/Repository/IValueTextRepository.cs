using System.Collections.Generic;
using Syretec.LpWan.Configurator.Domain;

namespace Syretec.LpWan.Configurator.Repository
{
    /// <summary>
    /// One list of ValueText items for each kind of setting choice.
    /// </summary>
    public interface IValueTextRepository
    {
        List<ValueText> GetPortBaudRates();
        List<ValueText> GetPortDataBits();
        List<ValueText> GetPortNames();
        List<ValueText> GetTimezones();
        List<ValueText> GetComPorts();
        List<ValueText> GetPeriodTypes();
        List<ValueText> GetMeterProtocols();
        List<ValueText> GetPortParities();
        List<ValueText> GetPortStopBits();
        List<ValueText> GetValueTypes();
    }
}
