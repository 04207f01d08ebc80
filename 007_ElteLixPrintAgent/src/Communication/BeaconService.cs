namespace ElteLix.PrintAgent.Communication
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Http;
	using System.Runtime.Serialization;
	using System.Runtime.Serialization.Json;
	using System.Text;
	using System.Xml;
	using ElteLix.PrintAgent.Contracts;
	using ElteLix.PrintAgent.Contracts.AgentSettings;
	using ElteLix.PrintAgent.ServerStandIns;

	/// <summary>
	/// Client of the cloud ("Beacon") web API at the agent's server URL. Each call goes to the server of
	/// <see cref="BaseUrl"/>; a server that cannot be reached throws a <see cref="WebException"/>.
	/// </summary>
	public class BeaconService : IBeaconService
	{
		public BeaconService(string baseUrl)
		{
			BaseUrl = baseUrl;
		}

		public string BaseUrl { get; }

		protected ServerStandIn Server => ServerStandIn.For(BaseUrl);

		/// <summary>The client of the agent's server URL, or null when none is set.</summary>
		public static BeaconService InstanceOrNull()
		{
			var url = LocalConfig.Current?.ServerUrl;
			return string.IsNullOrEmpty(url) ? null : new BeaconService(url);
		}

		public static bool PostJobNoThrow(BeaconService beacon, Guid id, MultipartFormDataContentPatch content)
		{
			try
			{
				var parts = content.ToDictionary(
					part => part.Headers.ContentDisposition?.Name?.Trim('"') ?? string.Empty,
					part => Convert.ToBase64String(part.ReadAsByteArrayAsync().GetAwaiter().GetResult()));
				beacon.Server.Put("jobUploads", id.ToString(), Serialize(parts.ToArray()));
				return true;
			}
			catch (Exception x)
			{
				Log.Info("posting job {0} to {1} failed: {2}", id, beacon.BaseUrl, x.Message);
				return false;
			}
		}

		public static bool UpdateJobRawData(BeaconService beacon, Guid id, UpdateJobRawDataRequest request)
		{
			try
			{
				if (!beacon.HoldsJobUpload(id))
					return false;
				beacon.Server.Put("jobRawData", id.ToString(), Serialize(request));
				return true;
			}
			catch (WebException x)
			{
				Log.Info("updating job {0} at {1} failed: {2}", id, beacon.BaseUrl, x.Message);
				return false;
			}
		}

		/// <summary>Writes the job metadata as JSON, the form of the multipart "jobData" part.</summary>
		public void PutJobMetadataMultipartContent(Stream stream, JobMetaData metaData)
		{
			new DataContractJsonSerializer(typeof(JobMetaData)).WriteObject(stream, metaData);
		}

		public bool HoldsJobUpload(Guid id) => Server.Get("jobUploads", id.ToString()) != null;

		public void PostUserAssociation(LocalUserAssociation association) =>
			Server.Put("userAssociations", (association.DomainName + "\\" + association.UserName).ToLowerInvariant(), Serialize(association));

		/// <summary>Whether the server marks the printer as a secure-direct printer.</summary>
		public bool GetIsSecureDirect(string printerName) =>
			string.Equals(Server.Get("secureDirectPrinters", printerName), "true", StringComparison.OrdinalIgnoreCase);

		/// <summary>The secure printer name the server holds for a print agent certificate, or null.</summary>
		public string GetFendeNorerName(string certificateId) =>
			certificateId == null ? null : Server.Get("fendeNorers", certificateId);

		public void Ping() => Server.Put("pings", AgentId, DateTime.UtcNow.ToString("o"));

		public void CheckRegistration()
		{
			if (Server.Get("agents", AgentId) == null)
				throw new WebException("Agent " + AgentId + " is not registered with " + BaseUrl, WebExceptionStatus.ProtocolError);
		}

		public ReportAgentResponse ReportAgent(Agent agent)
		{
			Server.Put("agents", AgentId, Serialize(agent));
			return Deserialize<ReportAgentResponse>(Server.Get("agentResponses", AgentId)) ?? new ReportAgentResponse();
		}

		public Settings GetSettings() => Deserialize<Settings>(Server.Get("settings", AgentId) ?? Server.Get("settings", "default"));

		public void PutActiveDirectorySettings(PutSettingsRequest putSettingsRequest) =>
			Server.Put("activeDirectorySettings", "customer", Serialize(putSettingsRequest));

		public Job[] GetAllJobs() => Server.List("jobs").Values.Select(Deserialize<Job>).Where(job => job != null).ToArray();

		public void PostJob(Job job) => Server.Put("jobs", job.Id.ToString(), Serialize(job));

		public void PostJobBatch(Stream multipartJobs) => Server.Put("jobBatches", Guid.NewGuid().ToString(), ReadAll(multipartJobs));

		public void ImportUsers(string filename, Stream stream) => Server.Put("userImports", filename, ReadAll(stream));

		public void StoreLog(string filename, string correlationId, Stream stream) => Server.Put("logs", correlationId + "/" + filename, ReadAll(stream));

		public IList<Api> GetPublicApis() => Deserialize<Api[]>(Server.Get("publicApis", "all"))?.ToList() ?? new List<Api>();

		public SnmpV3Configurations GetSnmpConfigurations() => Deserialize<SnmpV3Configurations>(Server.Get("snmpConfigurations", AgentId));

		/// <summary>The protocol version the server names for an API route; V2 when it names none.</summary>
		public ApiPrintJobBatchVersionSpecifier ProtocolVersion(string relativeUrl) =>
			Enum.TryParse(Server.Get("protocolVersions", relativeUrl), out ApiPrintJobBatchVersionSpecifier version) ? version : ApiPrintJobBatchVersionSpecifier.V2;

		public void OpenSession(string name) => Server.Put("sessions", name + "/" + AgentId, DateTime.UtcNow.ToString("o"));

		public void CloseSession(string name) => Server.Remove("sessions", name + "/" + AgentId);

		/// <summary>The agent's identity on the server: its machine GUID.</summary>
		static string AgentId => LocalConfig.Current.PrepareMachineGuid().ToString();

		static string ReadAll(Stream stream)
		{
			using (var memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return Convert.ToBase64String(memory.ToArray());
			}
		}

		internal static string Serialize<T>(T value)
		{
			var text = new StringBuilder();
			using (var writer = XmlWriter.Create(text))
				new DataContractSerializer(typeof(T)).WriteObject(writer, value);
			return text.ToString();
		}

		internal static T Deserialize<T>(string xml) where T : class
		{
			if (xml == null) return null;
			using (var reader = XmlReader.Create(new StringReader(xml)))
				return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
		}
	}

	/// <summary>
	/// Client of the FendeNor service: the Blueprint serverless URL, or the cloud when that is allowed by default.
	/// </summary>
	public class FendeNorService : BeaconService
	{
		FendeNorService(string baseUrl) : base(baseUrl)
		{
		}

		public static FendeNorService InstanceOrNull(bool isCloudBackendEnabledOnDefault = false)
		{
			var url = LocalConfig.Current?.BpServerlessUrl;
			if (string.IsNullOrEmpty(url) && isCloudBackendEnabledOnDefault)
				url = LocalConfig.Current?.ServerUrl;
			return string.IsNullOrEmpty(url) ? null : new FendeNorService(url);
		}
	}

	/// <summary>
	/// Multipart form content whose parts are added with their media type and name.
	/// </summary>
	public class MultipartFormDataContentPatch : MultipartFormDataContent
	{
		public new void Add(HttpContent content, string mediaType, string name)
		{
			content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(mediaType);
			base.Add(content, name, name);
		}
	}

	/// <summary>
	/// Raw job data for a job the FendeNor service already holds (the agent's copy of part 001's request).
	/// </summary>
	[DataContract]
	public class UpdateJobRawDataRequest
	{
		[DataMember] public string Owner { get; set; }
		[DataMember] public string DocumentName { get; set; }
		[DataMember] public string RawDataFilename { get; set; }
		[DataMember] public string IppAttributes { get; set; }
	}

	/// <summary>The server answers the job batch only in an older protocol version.</summary>
	public class CommunicationProtocolDowngradeException : Exception
	{
		public CommunicationProtocolDowngradeException(string message) : base(message)
		{
		}
	}

	/// <summary>The FendeNor service holds the job already, so it is durably posted.</summary>
	public class PostingJobToFendeNorServiceException : Exception
	{
		public PostingJobToFendeNorServiceException(string message) : base(message)
		{
		}
	}

	/// <summary>The job cannot be posted yet; its upload record is kept and tried again.</summary>
	public class PendingJobException : Exception
	{
		public PendingJobException(string message) : base(message)
		{
		}
	}
}
