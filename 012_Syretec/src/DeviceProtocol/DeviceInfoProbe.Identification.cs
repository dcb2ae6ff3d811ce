/*
 * Two static probes that ask a connected device for an identifier and return it through deviceId,
 * leaving it null when no usable reply arrives. ProbeDeviceInfo sends a fixed byte command up to
 * twice and collects the raw reply. It then scans that reply for a frame that starts with eight
 * 0x7E bytes and reads an ASCII id from it. ReceiveSizedPayload instead lets FrameBuilder encode
 * the request and decode the reply, then reads a numeric id from the payload.
 */
using System;
using System.Text;
using Diagnostics;
using Hosting;
using SocketTransport;

namespace DeviceProtocol
{
    internal partial class DeviceInfoProbe : ClientRegistry.IClientRegistry
    {
        // Methods

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ProbeDeviceInfo(ClientHost client, SocketConnection connection, out string deviceId, out string serialNumber)
        {
            // Both outputs start as null, so every early return reports that nothing was found.
            deviceId = null;
            serialNumber = null;

            var initIdentificationCmdBytes = new byte[]
            {
                0x7E, 0x7E, 0x7E, 0x7E, 0x7E, 0x7E, 0x7E, 0x7E,
                0x01, 0x00,
                0x02, 0x00,
                0x01, 0x00,
                0x01, 0x09, 0x00, 0x09
            };

            var serialNumberCmdBytes = new byte[]
            {
                0x7E, 0x7E, 0x7E, 0x7E, 0x7E, 0x7E, 0x7E, 0x7E,
                0x02,
                0x00, 0x00, 0x00,
                0x01,
                0x00, 0x00, 0x00
            };

            int n = 0;

            var stopwatch = new System.Diagnostics.Stopwatch();
            var recBuf = new byte[1024];

            // There are at most two attempts, and the second runs only if the first collected
            // fewer than 30 bytes.
            for (var i = 0; i < 2; i++)
            {
                connection.Send(initIdentificationCmdBytes);

                stopwatch.Restart();
                n = 0;

                // Each attempt listens for up to 20 seconds in total, and each Receive waits up to
                // 5000 ms; a null chunk just retries until the deadline.
                while (stopwatch.ElapsedMilliseconds < 20000)
                {
                    var data = connection.Receive(5000, false);

                    if (data == null)
                    {
                        continue;
                    }

                    // A chunk that would reach the end of the 1024-byte buffer is dropped whole,
                    // which keeps n in bounds; with n at 1000, a 30-byte chunk is skipped.
                    if (n + data.Length >= recBuf.Length)
                    {
                        continue;
                    }

                    Buffer.BlockCopy(data, 0, recBuf, n, data.Length);

                    n = n + data.Length;

                    // Collection stops early once more than 46 bytes are in; otherwise it runs
                    // until the timeout.
                    if (n > 46)
                    {
                        break;
                    }
                }

                if (Logger2.Enabled)
                {
                    Logger2.Log("Data: 0x ", new object[] { n == 0 ? "< NOT EXISTS >" : BitConverter.ToString(recBuf, 0, n) });
                }

                if (n >= 30)
                {
                    break;
                }
            }

            if (n < 30)
            {
                return;
            }

            // The scan stops 15 bytes short of the end so the header checks below have bytes to
            // read.
            for (int j = 0; j < n - 15; j++)
            {
                if (recBuf[j] != 0x7e)
                {
                    continue;
                }

                var isPreamble = true;

                // This loop moves j past the matching bytes, so after a full run of eight, j
                // points at the byte that follows the run.
                for (var k = 0; k < 8; k++, j++)
                {
                    if (recBuf[j] != 0x7e)
                    {
                        isPreamble = false;
                        break;
                    }
                }

                if (!isPreamble)
                {
                    continue;
                }

                if (recBuf[j] != 0x10)
                {
                    continue;
                }

                if (j + 10 >= n)
                {
                    continue;
                }

                if (recBuf[j + 8] != 0x00)
                {
                    continue;
                }

                if (recBuf[j + 9] != 0x09)
                {
                    continue;
                }

                // Ten bytes starting 11 past that byte become the id, cut at the first NUL, so
                // "AB12" followed by NULs becomes "AB12".
                deviceId = Encoding.ASCII.GetString(recBuf, j + 11, 10);

                if (deviceId.IndexOf('\0') >= 0)
                {
                    deviceId = deviceId.Substring(0, deviceId.IndexOf('\0'));
                }

                // The second command goes out only after an id is found, and no reply to it is
                // read here.
                connection.Send(serialNumberCmdBytes);
                return;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ReceiveSizedPayload(ClientHost client, SocketConnection connection, out string deviceId, out string serialNumber)
        {
            deviceId = null;
            serialNumber = null;

            var getSerialRequest = new FrameBuilder("");

            // The request carries the single payload byte 0x01; FrameBuilder does the framing.
            getSerialRequest.Send(connection, FrameBuilder.FrameCommand.GetSerialRequest, 0, new byte[] { 0x01 }, 1);

            System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
            byte[] recData = new byte[1024];
            int recLength = 0;

            // This uses the same 20-second and 5000 ms timing as above, but makes a single attempt
            // and stops once it has 18 bytes.
            while (stopwatch.ElapsedMilliseconds < 20000)
            {
                var item = connection.Receive(5000, false);

                if (item == null)
                {
                    continue;
                }

                if (recLength + item.Length >= recData.Length)
                {
                    continue;
                }

                Buffer.BlockCopy(item, 0, recData, recLength, item.Length);

                recLength += item.Length;

                if (recLength >= 18)
                {
                    break;
                }
            }

            if (Logger2.Enabled)
            {
                Logger2.Log("Data: 0x ", new object[] { recLength == 0 ? "< NOT EXISTS >" : BitConverter.ToString(recData, 0, recLength) });
            }

            // The reply goes back into the builder that sent the request, which then decodes one
            // frame from it.
            getSerialRequest.AppendReceived(recData, recLength);

            FrameBuilder.FrameCommand function;
            byte[] data;

            if (!getSerialRequest.TryReadFrame(out function, out data))
            {
                return;
            }

            if (function != FrameBuilder.FrameCommand.GetSerialResponse)
            {
                return;
            }

            if (data == null)
            {
                return;
            }

            if (data.Length != 8)
            {
                return;
            }

            // The first four payload bytes are read little-endian, so bytes 01 02 00 00 give 513
            // and deviceId "513".
            uint uaddr = data[0] | ((uint)data[1] << 8) | ((uint)data[2] << 16) | ((uint)data[3] << 24);

            deviceId = uaddr.ToString();
        }
    }
}
