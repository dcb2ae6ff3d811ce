/*
 * Maps a connection type name to a transport: "Direct HDLC" gives CommPortCommunication and
 * "TCP/IP" gives SocetCommunication, with instances made only through
 * CreateFabricaCommunicationMetod.
 */
using System;
using DefinitionLibrary;

namespace TPLLibrary
{
    public class FabricaCommunicationMetod
    {
        FabricaCommunicationMetod() { }
        public static FabricaCommunicationMetod CreateFabricaCommunicationMetod()
        { return new FabricaCommunicationMetod(); }


        public MetodCommunication GetMetodCommunication(String x)
        {
            if (x == "Direct HDLC")
            {
                return new CommPortCommunication();
            }

            if (x == "TCP/IP")
            { return new SocetCommunication(); }

            // Any other name, including null, gives null.
            return null;

        }
    }
}
