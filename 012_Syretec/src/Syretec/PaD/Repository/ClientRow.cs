/*
 * Holds one client's serial number, name, local port, MSISDN and params, all set by the
 * constructor and changeable afterwards, with no checks on any value.
 */
namespace Syretec.PaD.Repository
{
    public class ClientRow
    {
        public ClientRow(string serialNumber, string name, int localPort, string MSISDN, string @params)
        {
            this.SerialNumber = serialNumber;
            this.Name = name;
            this.LocalPort = localPort;
            // The parameter has the same name as the property, so this. is required to assign the
            // property rather than the parameter.
            this.MSISDN = MSISDN;
            this.Params = @params;
        }

        public string SerialNumber { get; set; }

        public string Name { get; set; }

        public int LocalPort { get; set; }

        public string MSISDN { get; set; }

        public string Params { get; set; }
    }
}
