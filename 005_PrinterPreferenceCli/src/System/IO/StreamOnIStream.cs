using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace System.IO
{
    /// <summary>
    /// Provides a Stream over a COM IStream, the reverse of ManagedIStream. The IStream stays owned
    /// by the caller, so disposing this wrapper does not release it.
    /// </summary>
    public sealed class StreamOnIStream : Stream
    {
        public StreamOnIStream(IStream stream)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        public override bool CanRead => true;
        public override bool CanSeek => true;
        public override bool CanWrite => true;

        public override long Length
        {
            get
            {
                _stream.Stat(out var statstg, 1); // STATFLAG_NONAME
                return statstg.cbSize;
            }
        }

        public override long Position
        {
            get => Seek(0, SeekOrigin.Current);
            set => Seek(value, SeekOrigin.Begin);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var chunk = offset == 0 ? buffer : new byte[count];
            var pcbRead = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                _stream.Read(chunk, count, pcbRead);
                var bytesRead = Marshal.ReadInt32(pcbRead);
                if (offset != 0)
                    Buffer.BlockCopy(chunk, 0, buffer, offset, bytesRead);
                return bytesRead;
            }
            finally
            {
                Marshal.FreeHGlobal(pcbRead);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            var chunk = buffer;
            if (offset != 0)
            {
                chunk = new byte[count];
                Buffer.BlockCopy(buffer, offset, chunk, 0, count);
            }

            _stream.Write(chunk, count, IntPtr.Zero);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            var plibNewPosition = Marshal.AllocHGlobal(sizeof(long));
            try
            {
                // SeekOrigin.Begin, Current and End match the COM seek origins 0, 1 and 2.
                _stream.Seek(offset, (int) origin, plibNewPosition);
                return Marshal.ReadInt64(plibNewPosition);
            }
            finally
            {
                Marshal.FreeHGlobal(plibNewPosition);
            }
        }

        public override void SetLength(long value)
        {
            _stream.SetSize(value);
        }

        public override void Flush()
        {
            _stream.Commit(0); // STGC_DEFAULT
        }

        private readonly IStream _stream;
    }
}
