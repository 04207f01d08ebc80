using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElteLix.AssetManagement;
using ElteLix.AssetManagement.Collectors;
using ElteLix.PrintAgent.DeviceMonitoring;
using ElteLix.PrintAgent.Interop;
using Xunit;

namespace ElteLix.PrintAgent.Tests
{
    public class DeviceMonitoringTests
    {
        sealed class MonitorConfiguration : IDeviceMonitorConfiguration
        {
            public bool Enabled => true;
            public bool ActiveMode => true;
            public bool PassiveMode => false;
            public IEnumerable<string> Commnities => new[] { "public" };
            public int Port => 161;
            public int RequestTimeout => 500;
            public int SnmpQueryRate => 1000;
            public int MinSnmpQueryRate => 100;
            public int ReplacePageCountLowerThreshold => 1000;
            public TimeSpan DefaultEstimatedPrintTime => TimeSpan.FromSeconds(60);
            public TimeSpan MinEstimatedPrintTime => TimeSpan.FromSeconds(60);
            public TimeSpan MaxEstimatedPrintTime => TimeSpan.FromSeconds(600);
            public int DefaultPpm => 30;
            public int ConsecutiveIdlesBeforeFinishedPrinting => 3;
            public string OverrideDeviceIpAddress => null;
        }

        /// <summary>
        /// The manager works out the pages a job printed from the device's life counter while it prints, and once the
        /// device has been idle long enough it settles the result against the job's page count.
        /// </summary>
        [Fact]
        public void ManagerReplacesTheJobCountWithTheDeviceCountAfterTheDeviceFallsIdle()
        {
            var manager = new DeviceMonitoringManager(new MonitorConfiguration());
            manager.MonitorPrinter("Queue1", "127.0.0.1");
            manager.StartMonitoringJob("Queue1", "job-a");
            manager.AssignPageCounterCount("job-a", 5);
            var device = manager.Devices.Single();
            device.PrinterPagesPrinted = 1000;

            manager.ProcessJobState(device, 1003, AssetDataEnums.PrinterStatus.Printing);
            Assert.True(device.Printing);
            for (var poll = 0; poll < 3; poll++)
                manager.ProcessJobState(device, 1003, AssetDataEnums.PrinterStatus.Idle);
            Assert.Equal(DeviceMonitorResult.NoConclusion, manager.GetDeviceMonitorResult("job-a"));
            Assert.True(manager.WaitingOnMonitor("job-a"));

            manager.ProcessJobState(device, 1003, AssetDataEnums.PrinterStatus.Idle);

            Assert.Equal(DeviceMonitorResult.ReplaceCount, manager.GetDeviceMonitorResult("job-a"));
            Assert.Equal(3, manager.GetMonitorCount("job-a"));
            Assert.Equal("Pages: 3 / Expected: 5", manager.GetMonitorResult("job-a"));
            Assert.False(manager.WaitingOnMonitor("job-a"));
            Assert.False(device.Printing);

            // The next job on the queue starts with no result of the last one.
            manager.StartMonitoringJob("Queue1", "job-b");
            Assert.Equal(DeviceMonitorResult.NoConclusion, manager.GetDeviceMonitorResult("job-b"));
            Assert.Equal(0, manager.GetMonitorCount("job-b"));
        }

        /// <summary>
        /// The COM device monitor snapshots the printer's counter when a job starts and gives the pages the device
        /// counted since, per job.
        /// </summary>
        [Fact]
        public void ComDeviceMonitorCountsTheJobsPagesAtTheQueuedDevice()
        {
            void WriteState(int lifeCount) => File.WriteAllText(AssetManagementStandIn.StateFile,
                "{\"DeviceCollectionSettings\":{\"printCounterParts\":[{\"Name\":\"Queue2\",\"Command\":\"pjl\",\"Type\":\"pcl\",\"Driver\":\"d\",\"PresetId\":4}]}," +
                "\"Devices\":[{\"IpAddress\":\"127.0.0.2\",\"LifeCount\":" + lifeCount + "}]}");
            WriteState(2000);
            try
            {
                var monitor = new PrintAgentInterop().DeviceMonitor;
                monitor.MonitorPrinter("Queue2", "127.0.0.2");
                monitor.StartMonitoringJob("Queue2", "job-c");
                monitor.StartMonitoringJob("Other queue", "job-d");
                monitor.AssignPageCounterCount("job-c", 4);

                monitor.IsMonitoringJob("job-c", out var monitoring);
                Assert.True(monitoring);
                monitor.GetMonitoredCount("job-c", out var found, out var count);
                Assert.Equal((0, 0), (found, count));

                WriteState(2004);
                monitor.GetMonitoredCount("job-c", out found, out count);
                Assert.Equal((1, 4), (found, count));

                // No counter settings for the printer, or an unknown job: not monitored.
                monitor.IsMonitoringJob("job-d", out monitoring);
                Assert.False(monitoring);
                monitor.GetMonitoredCount("job-d", out found, out count);
                Assert.Equal((0, 0), (found, count));
            }
            finally
            {
                File.Delete(AssetManagementStandIn.StateFile);
            }
        }
    }
}
