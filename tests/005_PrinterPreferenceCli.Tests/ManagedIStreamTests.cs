using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Xunit;

namespace PrinterPreferenceCli.Tests
{
    public class ManagedIStreamTests
    {
        [Fact]
        public void Device_capabilities_written_through_IStream_land_in_the_stream()
        {
            var target = new MemoryStream();
            IStream stream = new ManagedIStream(target);
            var counter = Marshal.AllocHGlobal(8);
            try
            {
                stream.Write(new byte[] { 1, 2, 3, 4, 5 }, 5, counter);
                Assert.Equal(5, Marshal.ReadInt32(counter));

                stream.Stat(out var stat, 0);
                Assert.Equal(5, stat.cbSize);
                Assert.Equal(2, stat.grfMode);

                stream.Seek(1, 0, counter);
                Assert.Equal(1, Marshal.ReadInt64(counter));
                var buffer = new byte[10];
                stream.Read(buffer, 10, counter);
                Assert.Equal(4, Marshal.ReadInt32(counter));
                Assert.Equal(new byte[] { 2, 3, 4, 5 }, buffer[..4]);
            }
            finally
            {
                Marshal.FreeHGlobal(counter);
            }
        }

        [Fact]
        public void CopyTo_copies_at_most_cb_bytes_and_stops_at_the_end()
        {
            var source = new MemoryStream(new byte[100_000]);
            var destination = new MemoryStream();
            var read = Marshal.AllocHGlobal(8);
            var written = Marshal.AllocHGlobal(8);
            try
            {
                IStream stream = new ManagedIStream(source);

                stream.CopyTo(new ManagedIStream(destination), 90_000, read, written);
                Assert.Equal(90_000, Marshal.ReadInt64(read));
                Assert.Equal(90_000, destination.Length);

                stream.CopyTo(new ManagedIStream(destination), 90_000, read, written);
                Assert.Equal(10_000, Marshal.ReadInt64(written));
                Assert.Equal(100_000, destination.Length);

                Assert.Throws<ArgumentException>(() => stream.CopyTo(new ManagedIStream(destination), 0, read, written));
            }
            finally
            {
                Marshal.FreeHGlobal(read);
                Marshal.FreeHGlobal(written);
            }
        }
    }
}
