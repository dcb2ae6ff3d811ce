// Part of the SCEF stand-in: the module stand-in's "port" for one NIDD configuration. Reading
// gives the downlink data delivered to the configuration; what the module writes is sent on as
// one uplink notification at each flush.
using System;
using System.Collections.Concurrent;
using System.IO;

namespace ScefServer
{
    public sealed class NiddPipe : Stream
    {
        private readonly BlockingCollection<byte[]> _downlink = new BlockingCollection<byte[]>();
        private readonly Action<byte[]> _uplink;
        private readonly MemoryStream _pending = new MemoryStream();
        private byte[] _current = new byte[0];
        private int _position;

        public NiddPipe(Action<byte[]> uplink)
        {
            _uplink = uplink;
        }

        public void Deliver(byte[] data) => _downlink.Add(data);

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_position >= _current.Length)
            {
                try { _current = _downlink.Take(); } catch (InvalidOperationException) { return 0; }
                _position = 0;
            }
            int n = Math.Min(count, _current.Length - _position);
            Buffer.BlockCopy(_current, _position, buffer, offset, n);
            _position += n;
            return n;
        }

        public override void Write(byte[] buffer, int offset, int count) => _pending.Write(buffer, offset, count);

        public override void Flush()
        {
            var data = _pending.ToArray();
            _pending.SetLength(0);
            if (data.Length > 0) _uplink(data);
        }

        protected override void Dispose(bool disposing)
        {
            _downlink.CompleteAdding();
            base.Dispose(disposing);
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
