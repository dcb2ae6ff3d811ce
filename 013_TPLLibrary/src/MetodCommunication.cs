using System.IO.Ports;
using System.Net.Sockets;
using DefinitionLibrary;

namespace TPLLibrary
{
    /// <summary>Writes a line of the exchange log (the two list boxes of the old user interface).</summary>
    public delegate void dgaddItemListBox(string message);
    public delegate void dgToCircularProgressBar(int value, int maximum);
    public delegate void dgProgress(int value);
    public delegate AnswerResult dgsendMessageAndReciveAnswer(Command sendMessage);

    /// <summary>A channel to the meter (serial port or socket) that sends a command and reads its answer.</summary>
    public abstract class MetodCommunication
    {
        public Socket socket;
        public SerialPort serialPort;
        public dgaddItemListBox metodaddItemListBox;
        public dgaddItemListBox metodaddAllItemListBox;

        public abstract AnswerResult sendMessageAndReciveAnswer(Command sendMessage);
    }
}
