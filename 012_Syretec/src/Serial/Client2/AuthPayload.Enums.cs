namespace Serial.Client2
{
  // The nested enums of AuthPayload and its FrameProtocol. The frame protocol packs the port
  // settings into one configuration byte: baud rate in bits 0-3, data bits in bit 4, flow control
  // in bit 5, line state in bit 6 and the frame flag in bit 7.
  internal partial class AuthPayload
  {
    internal enum Command : byte
    {
      Invalid = 0,
      Data = 1,
      Configure = 2
    }

    internal enum ConnectionState
    {
      Unknown,
      Framed,
      PassThrough
    }

    internal enum Parity
    {
      None,
      Even
    }

    internal enum StopBits
    {
      One,
      OnePointFive,
      Two
    }

    private partial class FrameProtocol
    {
      internal enum BaudRate
      {
        Baud300,
        Baud600,
        Baud1200,
        Baud2400,
        Baud4800,
        Baud9600,
        Baud14400,
        Baud19200,
        Baud28800,
        Baud38400,
        Baud57600,
        Baud115200
      }

      internal enum DataBits
      {
        Seven,
        Eight
      }

      internal enum FlowControl
      {
        None,
        Enabled
      }

      internal enum LineState
      {
        Normal,
        Extended
      }

      internal enum FrameFlag
      {
        Single,
        Double
      }
    }
  }
}
