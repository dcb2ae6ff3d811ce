/*
 * An immutable set of optical-port link settings: serial port name, baud rate, data bits, parity
 * and stop bits, plus the meter password, meter address and DTR/RTS line flags.
 */
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Domain
{
    public class OptoPortConnection
    {
        /// <summary>
        /// No argument is checked, and values are stored as given. Unlike Connection.ParamsModel,
        /// this type carries serial line framing but has no meter type, password-hex flag or
        /// transparent-mode port.
        /// </summary>
        public OptoPortConnection(
            string portName, 
            int portBaudRate, 
            int portDataBits, 
            PortParity portParity, 
            PortStopBits portStopBits, 
            string meterPassword, 
            int meterAddress,
            bool dtr,
            bool rts)
        {
            PortName = portName;
            PortBaudRate = portBaudRate;
            PortDataBits = portDataBits;
            PortParity = portParity;
            PortStopBits = portStopBits;
            MeterPassword = meterPassword;
            MeterAddress = meterAddress;
            Dtr = dtr;
            Rts = rts;
        }

        public string PortName { get; }
        public int PortBaudRate { get; }
        public int PortDataBits { get; }
        public Mercury.LpWan.Protocol.PortParity PortParity { get; }
        public Mercury.LpWan.Protocol.PortStopBits PortStopBits { get; }
        public string MeterPassword { get; }
        public int MeterAddress { get; }
        public bool Dtr { get; }
        public bool Rts { get; }
    }
}
