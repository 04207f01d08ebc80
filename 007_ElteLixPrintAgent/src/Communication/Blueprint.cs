namespace ElteLix.PrintAgent.Communication
{
	using System;
	using ElteLix.PrintAgent.Contracts;

	/// <summary>A batch of one user's jobs for the Blueprint server.</summary>
	public class BluePrintJobs
	{
		public Job[] JobBatch { get; set; }
	}

	public class BluePrintJobsResult
	{
		public enum Status
		{
			Ok,
			Rejected,
		}
	}

	public enum ApiPrintJobBatchVersionSpecifier
	{
		V1 = 1,
		V2 = 2,
	}

	/// <summary>The Blueprint server's answer to a job batch (protocol version 2).</summary>
	public class BlueprintPrintJobBatchV2
	{
		public const string RelativeUrl = "printjobs/batch/v2";

		public BluePrintJobsResult.Status Status { get; set; }
	}

	/// <summary>
	/// Posts a job batch to the Blueprint server at the agent's server URL.
	/// </summary>
	public static class BlueprintServerPrintJobBatch
	{
		public static BlueprintPrintJobBatchV2 Invoke(BluePrintJobs jobs)
		{
			var server = BeaconService.InstanceOrNull() ?? throw new System.Net.WebException("No Blueprint server URL is set");
			if (server.ProtocolVersion(BlueprintPrintJobBatchV2.RelativeUrl) == ApiPrintJobBatchVersionSpecifier.V1)
				throw new CommunicationProtocolDowngradeException("The Blueprint server takes job batches only in version 1");
			BlueprintJobUploader.GrantJobUploadingPermission(server);
			foreach (var job in jobs.JobBatch)
			{
				if (job.User.UserName == null)
					return new BlueprintPrintJobBatchV2 { Status = BluePrintJobsResult.Status.Rejected };
				server.PostJob(job);
			}
			return new BlueprintPrintJobBatchV2 { Status = BluePrintJobsResult.Status.Ok };
		}
	}

	/// <summary>
	/// The upload permission (a session on the Blueprint server) the job batches are posted under.
	/// </summary>
	public static class BlueprintJobUploader
	{
		static BeaconService grantedBy;

		internal static void GrantJobUploadingPermission(BeaconService server)
		{
			server.OpenSession("jobUploading");
			grantedBy = server;
		}

		public static void RevokeJobUploadingPermission()
		{
			var server = grantedBy;
			grantedBy = null;
			server?.CloseSession("jobUploading");
		}
	}

	public class BlueprintIsSecureDirect
	{
		public bool IsSecureDirect { get; set; }
	}

	/// <summary>Asks the Blueprint server whether a printer prints secure-direct.</summary>
	public static class BlueprintGetIsSecureDirect
	{
		public static BlueprintIsSecureDirect Invoke(string printerName)
		{
			var server = BeaconService.InstanceOrNull() ?? throw new System.Net.WebException("No Blueprint server URL is set");
			return new BlueprintIsSecureDirect { IsSecureDirect = server.GetIsSecureDirect(printerName) };
		}
	}
}
