using System;
using System.IO;
using ElteLix.PrintAgent.PrintTracker;
using Xunit;

namespace PrintTracker.Tests
{
    public class FaultCheckTests
    {
        private class ThrowingTest : IFaultTest
        {
            public bool IsFaulted(out string errorMessage) => throw new IOException("disk gone");
            public string TestName => "Throwing";
        }

        [Fact]
        public void Disk_space_below_the_limit_is_a_fault_and_stops_the_checks()
        {
            string spool = TestSpooler.NewDirectory();
            long freeMiB = new DriveInfo(Path.GetPathRoot(spool)).AvailableFreeSpace / 1024 / 1024;

            Assert.False(new DiskSpaceFaultTest(spool, freeMiB / 2).IsFaulted(out string message));
            Assert.Null(message);

            var tests = new IFaultTest[] { new DiskSpaceFaultTest(spool, freeMiB + 1024), new ThrowingTest() };
            Assert.True(FaultConditions.Check(tests, out message));
            Assert.StartsWith("Insufficient disk space on drive " + Path.GetPathRoot(spool), message);
        }

        [Fact]
        public void A_test_that_throws_counts_as_a_fault()
        {
            Assert.True(FaultConditions.Check(new IFaultTest[] { new ThrowingTest() }, out string message));
            Assert.Equal("An error occurred while testing for faults: Throwing", message);
        }
    }
}
