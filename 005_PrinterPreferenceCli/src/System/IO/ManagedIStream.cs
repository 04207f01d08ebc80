using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace System.IO
{
    /// <summary>
    /// Provides an implementation of the IStream interface based on the input Stream.
    /// </summary>
    public sealed class ManagedIStream : IStream
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public ManagedIStream(Stream stream)
        {
            // A null stream is rejected here, so later members can use _stream without checks.
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        /// <summary>
        /// Fills pv from index 0 with at most cb bytes. The count written to pcbRead can be less
        /// than cb, and is 0 at end of stream. A null pcbRead means the caller does not want the
        /// count.
        /// </summary>
        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            if (pv == null)
                throw new ArgumentNullException(nameof(pv));

            var byteCount = _stream.Read(pv, 0, cb);

            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt32(pcbRead, byteCount);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            if (pv == null)
                throw new ArgumentNullException(nameof(pv));

            // Stream.Write either writes all cb bytes or throws, so cb is reported as the written
            // count.
            _stream.Write(pv, 0, cb);

            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // The cast works because the COM seek origins 0, 1 and 2 match SeekOrigin.Begin,
            // Current and End.
            var position = _stream.Seek(dlibMove, (SeekOrigin) dwOrigin);

            if (plibNewPosition != IntPtr.Zero)
                Marshal.WriteInt64(plibNewPosition, position);
        }

        public void SetSize(long libNewSize)
        {
            _stream.SetLength(libNewSize);
        }

        public void Commit(int grfCommitFlags)
        {
            _stream.Flush();
        }

        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG {type = 2, cbSize = _stream.Length, grfMode = 0};

            if (_stream.CanRead && _stream.CanWrite)
            {
                pstatstg.grfMode |= 2; //STGM.STGM_READWRITE 
            }
            else if (_stream.CanRead)
            {
                pstatstg.grfMode |= 0; //STGM.STGM_READ 
            }
            else if (_stream.CanWrite)
            {
                pstatstg.grfMode |= 1; //STGM.STGM_WRITE 
            }
            else
            {
                throw new IOException();
            }
        }

        /// <summary>
        /// Copies a specified number of bytes from the current seek pointer in the stream to the current seek pointer in another stream.
        /// </summary>
        /// <param name="pstm">[in] A reference to the destination stream.</param>
        /// <param name="cb">[in] The number of bytes to copy from the source stream.</param>
        /// <param name="pcbRead">
        ///     [out] The actual number of bytes read from the source. If pcbRead is NULL, the number of bytes read is not
        ///     returned.
        /// </param>
        /// <param name="pcbWritten">
        ///     [out] The actual number of bytes written to the destination. If pcbWritten is NULL, the number of bytes
        ///     written is not returned.
        /// </param>
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            if (pstm == null)
                throw new ArgumentNullException(nameof(pstm));

            long bytesRead;

            // The destination is wrapped only for the copy, and the wrapper is disposed before the
            // counts are reported.
            using (var destinationStream = new StreamOnIStream(pstm))
            {
                // A cb of zero or less makes the helper throw ArgumentException, so an empty copy
                // is not allowed.
                bytesRead = CopyTo(_stream, destinationStream, cb, 81920);
            } // End of IStream wrap

            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt64(pcbRead, bytesRead);

            // Every chunk that is read is written in full, so the written count is always the read
            // count.
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt64(pcbWritten, bytesRead);
        }

        /// <summary>
        /// Copies up to count bytes and stops early at end of input. Returns the number copied. For
        /// example, count 100000 with an 81920-byte buffer reads 81920, then 18080.
        /// </summary>
        private static long CopyTo(
            Stream input,
            Stream output,
            long count = long.MaxValue,
            int bufferSize = 80 * 1024)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            if (output == null)
                throw new ArgumentNullException(nameof(output));

            if (count <= 0)
                throw new ArgumentException(paramName: nameof(count), message: null);

            if (bufferSize <= 0)
                throw new ArgumentException(paramName: nameof(bufferSize), message: null);

            // Shrinks the buffer for small copies. The cast cannot overflow because count is below
            // an int here.
            if (count < bufferSize)
                bufferSize = (int) count;

            var buffer = new byte[bufferSize];
            var totalBytes = 0;

            do
            {
                // Caps the last read so the copy never goes past count.
                var bytesToRead = (int) Math.Min(count - totalBytes, buffer.Length);
                var bytesRead = input.Read(buffer, 0, bytesToRead);

                // A read of 0 means end of input, so fewer than count bytes are returned.
                if (bytesRead == 0)
                    break;

                output.Write(buffer, 0, bytesRead);
                totalBytes += bytesRead;
            } while (totalBytes != count);

            return totalBytes;
        }

        public void Revert()
        {
            // No transactions are supported, so Revert, LockRegion, UnlockRegion and Clone always
            // throw.
            throw new NotSupportedException();
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        public void Clone(out IStream ppstm)
        {
            throw new NotSupportedException();
        }

        private readonly Stream _stream;
    }
}
