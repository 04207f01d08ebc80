namespace ElteLix.PrintAgent.Contracts
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// The job as the spool tracker records it and the posting sends it. Public fields, so that the
	/// information-protection trimmer walks them.
	/// </summary>
	[KnownType(typeof(FendeNorJob))]
	public partial class Job
	{
		/// <summary>A property, so that the trimmer does not walk into the Guid.</summary>
		[DataMember(EmitDefaultValue = false)]
		public Guid Id { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string Name;

		[DataMember(EmitDefaultValue = false)]
		public TransactionType TransactionType;

		[DataMember(EmitDefaultValue = false)]
		public ulong TotalPages;

		/// <summary>The spooled job file.</summary>
		[DataMember(EmitDefaultValue = false)]
		public string JobPath;

		[DataMember(EmitDefaultValue = false)]
		public PrintProcessor PrintProcessor;

		[DataMember(EmitDefaultValue = false)]
		public Destination Destination;

		[DataMember(EmitDefaultValue = false)]
		public PageCopies PageCopies;

		[DataMember(EmitDefaultValue = false)]
		public string PrintAgentIp;

		[DataMember(EmitDefaultValue = false)]
		public int PrintAgentQueuePort;

		[DataMember(EmitDefaultValue = false)]
		public string PrintAgentQueueName;

		[DataMember(EmitDefaultValue = false)]
		public string PrintAgentQueueNameSecure;

		/// <summary>Placeholder for a job without a job file.</summary>
		public static FendeNorJob Invalid => new FendeNorJob { JobFilePath = "invalid.job" };
	}

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class PrintProcessor
	{
		/// <summary>The spool folder of the queue the job was printed to.</summary>
		[DataMember(EmitDefaultValue = false)]
		public string SpoolQueue;
	}

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class PageCopies
	{
		[DataMember(EmitDefaultValue = false)]
		public int Copies;

		[DataMember(EmitDefaultValue = false)]
		public ulong PagesPerCopy;
	}

	/// <summary>
	/// A job as the FendeNor service takes it: the job file and its metadata.
	/// </summary>
	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class FendeNorJob : Job
	{
		[DataMember(EmitDefaultValue = false)]
		public DateTime CreatedTime;

		[DataMember(EmitDefaultValue = false)]
		public string JobFilePath;

		[DataMember(EmitDefaultValue = false)]
		public JobMetaData MetaData = new JobMetaData();
	}

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class JobMetaData
	{
		[DataMember(EmitDefaultValue = false)] public string MimeType;
		[DataMember(EmitDefaultValue = false)] public ulong TotalPages;
		[DataMember(EmitDefaultValue = false)] public DateTime CreatedTime;
		[DataMember(EmitDefaultValue = false)] public string FileTypeExtension;
		[DataMember(EmitDefaultValue = false)] public string Owner;
		[DataMember(EmitDefaultValue = false)] public string PrinterName;
		[DataMember(EmitDefaultValue = false)] public bool Serverless;
		[DataMember(EmitDefaultValue = false)] public long JobFileSize;
		[DataMember(EmitDefaultValue = false)] public string JobFileHash;

		/// <summary>An IPv6 address as two 64-bit halves.</summary>
		public struct IPv6Address
		{
			public long High;
			public long Low;
		}
	}

	public enum RunningAs
	{
		Workstation = 0,
		PrintServer = 1,
		ThinClient = 2,
	}

	/// <summary>
	/// Whether jobs and messages are sent encrypted; with encryption on, spooled job files are kept after upload.
	/// </summary>
	public static class Message
	{
		public static class Encrypt
		{
			public static bool Enabled { get; set; }
		}
	}
}
