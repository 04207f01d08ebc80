using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using ElteLix.AssetManagement;
using ElteLix.PrintAgent;
using ElteLix.PrintAgent.Communication;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Contracts.AgentSettings;
using ElteLix.PrintAgent.Logging;
using ElteLix.PrintAgent.Registration;
using ElteLix.PrintAgent.ServerStandIns;
using ElteLix.PsLib;
using Xunit;

// Job posting by operating mode, the offline fallback, trimming and the spool-upload pump, against the server stand-ins.
public sealed class JobPostingTests : IDisposable
{
    readonly LocalConfig config = LocalConfig.Instance;

    public JobPostingTests()
    {
        ServerStandIn.StateFolder = Path.Combine(Path.GetTempPath(), "standins-" + Guid.NewGuid().ToString("N"));
        config.ServerUrl = "http://cloud.test";
        config.BpServerlessUrl = "http://fendenor.test";
        config.BpServerlessCopy = false;
        config.OpMode = string.Empty;
        SettingsManager.Instance.InvalidateSettingsCache();
        SetRegistered(true);
    }

    public void Dispose()
    {
        if (Directory.Exists(ServerStandIn.StateFolder)) Directory.Delete(ServerStandIn.StateFolder, true);
    }

    static ServerStandIn Cloud => ServerStandIn.For(LocalConfig.Current.ServerUrl);
    static ServerStandIn FendeNor => ServerStandIn.For(LocalConfig.Current.BpServerlessUrl);

    /// <summary>As the installer does: keys in the customer key file, or none.</summary>
    static void SetRegistered(bool registered)
    {
        var registration = AgentRegistration.GetDefaultAgentRegistration();
        if (registered)
        {
            registration.SetCustomerKey(new CustomerKey { CustomerId = "C1", SiteId = "S1", EncryptionPassword = "secret" });
            registration.SaveKeys();
        }
        else
        {
            File.Delete(AgentRegistration.LocalCustomerKeyFile);
            registration.SetCustomerKey(new CustomerKey());
        }
    }

    static FendeNorJob NewJob(TransactionType type = TransactionType.Direct) => new FendeNorJob
    {
        Id = Guid.NewGuid(),
        Customer = "C1",
        Name = "report.pdf",
        User = new User { UserName = "alice", Domain = "corp" },
        TransactionType = type,
        TotalPages = 3,
        PageCopies = new PageCopies { Copies = 2, PagesPerCopy = 3 },
        Destination = new ElteLix.Destination { DeviceName = "FendeNor-1" },
        PrintProcessor = new PrintProcessor { SpoolQueue = "spool" },
        PrintAgentQueueName = "queue",
    };

    static Job PostedJob(Guid id) => BeaconService.Deserialize<Job>(Cloud.Get("jobs", id.ToString()));

    [Fact]
    public void PostJob_goes_to_the_server_of_the_operating_mode()
    {
        var cloudJob = NewJob();
        Assert.Equal(JobPosting.Status.Succeeded, JobPosting.PostJob(cloudJob));
        Assert.NotNull(PostedJob(cloudJob.Id));
        Assert.Null(FendeNor.Get("jobUploads", cloudJob.Id.ToString()));

        config.OpMode = "bp";
        var released = NewJob(TransactionType.SecureReleased);
        Assert.Equal(JobPosting.Status.Succeeded, JobPosting.PostJob(released));
        Assert.NotNull(PostedJob(released.Id));
        Assert.NotNull(FendeNor.Get("userAssociations", "corp\\alice"));
        Assert.Empty(Cloud.List("sessions"));

        config.OpMode = "BPS";
        var serverless = NewJob();
        Assert.Equal(JobPosting.Status.Succeeded, JobPosting.PostJob(serverless));
        Assert.NotNull(FendeNor.Get("jobUploads", serverless.Id.ToString()));
        Assert.Null(Cloud.Get("jobs", serverless.Id.ToString()));
    }

    [Fact]
    public void Jobs_of_an_unregistered_or_offline_agent_are_saved_and_posted_later()
    {
        SetRegistered(false);
        var unregistered = NewJob();
        JobPosting.PostJob(unregistered);
        Assert.Null(Cloud.Get("jobs", unregistered.Id.ToString()));
        Assert.Equal(0, OfflineJobs.PostSaved());

        SetRegistered(true);
        var url = config.ServerUrl;
        config.ServerUrl = string.Empty;
        var offline = NewJob();
        JobPosting.PostJob(offline);
        // The stored URL, set again, keeps one API path.
        config.ServerUrl = url;
        Assert.Equal("http://cloud.test/api/", config.ServerUrl);
        Assert.Null(Cloud.Get("jobs", offline.Id.ToString()));

        Assert.Equal(2, OfflineJobs.PostSaved());
        Assert.NotNull(PostedJob(unregistered.Id));
        Assert.NotNull(PostedJob(offline.Id));
    }

    [Fact]
    public void Posted_jobs_are_trimmed_by_the_information_protection_rules()
    {
        var settings = Settings.Default();
        settings.Filtering.CopiesEnabled = false;
        settings.Filtering.InformationProtection = new InformationProtection
        {
            Fields = new[]
            {
                new ProtectionField { Field = "Name", Type = ProtectionType.Omitted },
                new ProtectionField { Field = "PrintAgentQueue*", Type = ProtectionType.Hashed },
                new ProtectionField { Field = "TotalPages", Type = ProtectionType.Omitted },
            },
        };
        SettingsManager.Instance.PutSettingsFromWebApp(BeaconService.Serialize(settings));

        var job = NewJob();
        using var log = new FileLogger("trim", ServerStandIn.StateFolder, false, true, 1 << 20);
        Logger.InitializeDefaultLogging(log);
        try
        {
            JobPosting.PostJob(job);
        }
        finally
        {
            Logger.RemoveLogger(log);
        }
        // The trimmer walks the job's fields only; it meets no structure it cannot end.
        Assert.DoesNotContain("MaxStructureDepthLimit", File.ReadAllText(log.LogFilename));

        var posted = PostedJob(job.Id);
        Assert.Null(posted.Name);
        Assert.Equal(Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes("queue"))), posted.PrintAgentQueueName);
        Assert.Equal(0UL, posted.TotalPages);
        Assert.Equal(0, posted.PageCopies.Copies);
        Assert.Equal("alice", posted.User.UserName);
    }

    [Fact]
    public void Pump_posts_upload_records_and_drops_expired_held_jobs()
    {
        // Release times are kept in UTC; a machine east of UTC must not shift them.
        var zone = Environment.GetEnvironmentVariable("TZ");
        Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
        TimeZoneInfo.ClearCachedData();
        foreach (var folder in new[] { config.SpoolQueueTrackerUploadPath, config.SpoolQueueTrackerIppUploadPath })
            foreach (var file in Directory.GetFiles(folder)) File.Delete(file);

        var spoolFile = Path.Combine(config.SpoolQueueTrackerUploadPath, "..", "00012.spl");
        File.WriteAllText(spoolFile, "spool data");
        var gzipped = NewJob();
        gzipped.JobPath = spoolFile;
        gzipped.Destination = new ElteLix.Destination { DeviceName = "127.0.0.5" };
        File.WriteAllText(AssetManagementStandIn.StateFile, "{\"DeviceCollectionSettings\":{\"printCounterParts\":[{\"Name\":\"127.0.0.5\"}]},\"Devices\":[{\"IpAddress\":\"127.0.0.5\"}]}");
        var plain = NewJob();
        var expired = NewJob();
        var held = NewJob();

        var gzipRecord = WriteRecord(config.SpoolQueueTrackerUploadPath, gzipped, null, compress: true);
        var plainRecord = WriteRecord(config.SpoolQueueTrackerIppUploadPath, plain, null, compress: false);
        var expiredRecord = WriteRecord(config.SpoolQueueTrackerUploadPath, expired, DateTime.UtcNow.AddHours(-25), compress: true);
        var heldRecord = WriteRecord(config.SpoolQueueTrackerUploadPath, held, DateTime.UtcNow.AddHours(-1), compress: true);

        JobUploadProcessing.Instance.Pump();
        Environment.SetEnvironmentVariable("TZ", zone);
        TimeZoneInfo.ClearCachedData();

        // The pump queued the job's device for collection, so the device monitor reads its counter for the next job.
        var monitor = new ElteLix.PrintAgent.Interop.PrintAgentInterop().DeviceMonitor;
        monitor.StartMonitoringJob("127.0.0.5", "after-pump");
        monitor.IsMonitoringJob("after-pump", out var monitoring);
        File.Delete(AssetManagementStandIn.StateFile);
        Assert.True(monitoring);

        Assert.NotNull(PostedJob(gzipped.Id));
        Assert.NotNull(PostedJob(plain.Id));
        Assert.Null(Cloud.Get("jobs", expired.Id.ToString()));
        Assert.Null(Cloud.Get("jobs", held.Id.ToString()));
        Assert.False(File.Exists(gzipRecord));
        Assert.False(File.Exists(plainRecord));
        Assert.False(File.Exists(expiredRecord));
        Assert.True(File.Exists(heldRecord));
        Assert.False(File.Exists(spoolFile));
    }

    static string WriteRecord(string folder, Job job, DateTime? releaseTime, bool compress)
    {
        var record = new JobUploadProcessing.JobUpload { PrinterAddress = "127.0.0.1", TransactionType = TransactionType.Direct, Job = job };
        if (releaseTime.HasValue) record.ReleaseTime = releaseTime.Value;
        var path = Path.Combine(folder, job.Id + ".xml");
        using (var file = File.Create(path))
        using (var stream = compress ? new GZipStream(file, CompressionLevel.Fastest) : (Stream)file)
            new DataContractSerializer(typeof(JobUploadProcessing.JobUpload)).WriteObject(stream, record);
        File.SetCreationTime(path, DateTime.Now.AddMinutes(-1));
        File.SetLastWriteTime(path, DateTime.Now.AddMinutes(-1));
        return path;
    }
}
