/*
 * Declares the command-level channel contract and the handler that decides where a received
 * command ends in the buffer.
 */
namespace Syretec.Channels
{
    public delegate int CommandReceiveHandler(byte[] data, ref int length);

    public interface IChannel
    {
        bool IsOpen { get; }
        void ReOpen();
        void WriteCommand(byte[] data, int offset, int length);
        byte[] ReadCommand(int timeout);
        void PurgeCommand();

        CommandReceiveHandler OnCommandReceive { get; set; }
    }
}
