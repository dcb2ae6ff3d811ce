/*
 * Callback signature taking only an IR2Protocol; IR2Protocol.AddFrameHandler registers handlers of
 * this type.
 */
namespace Delegates
{
    internal delegate void R2ProtocolHandler(R2Protocols.IR2Protocol r2Protocol);
}
