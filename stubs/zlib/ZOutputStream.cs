// Stand-in for the ComponentAce zlib library (not served here): only the ZOutputStream members
// that Syretec.Types.Utils calls, handing the work on to System.IO.Compression.ZLibStream.
// With a level it compresses what is written into the wrapped stream; without one it inflates
// what is written (zlib-wrapped data) into the wrapped stream.
using System.IO;
using System.IO.Compression;

namespace ComponentAce.Compression.Libs.zlib
{
    public class ZOutputStream : Stream
    {
        private readonly Stream _output;
        private readonly ZLibStream _compressor;
        private readonly MemoryStream _compressed;

        public ZOutputStream(Stream output, int level)
        {
            _output = output;
            _compressor = new ZLibStream(output, level <= 0 ? CompressionLevel.NoCompression : level < 6 ? CompressionLevel.Fastest : CompressionLevel.SmallestSize, true);
        }

        public ZOutputStream(Stream output)
        {
            _output = output;
            _compressed = new MemoryStream();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_compressor != null) _compressor.Write(buffer, offset, count);
            else _compressed.Write(buffer, offset, count);
        }

        public override void Flush() => _compressor?.Flush();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_compressor != null) _compressor.Dispose();
                else
                {
                    _compressed.Position = 0;
                    using (var inflater = new ZLibStream(_compressed, CompressionMode.Decompress)) inflater.CopyTo(_output);
                }
            }
            base.Dispose(disposing);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new System.NotSupportedException();
        public override long Position { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        public override int Read(byte[] buffer, int offset, int count) => throw new System.NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new System.NotSupportedException();
        public override void SetLength(long value) => throw new System.NotSupportedException();
    }
}
