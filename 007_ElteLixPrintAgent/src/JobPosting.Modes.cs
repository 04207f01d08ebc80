using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using ElteLix.PrintAgent.Channel.Events;
using ElteLix.PrintAgent.Communication;
using ElteLix.PrintAgent.Contracts;

namespace ElteLix.PrintAgent
{
    public partial class JobPosting
    {
        /// <summary>A job the server cannot take.</summary>
        public class JobPostingException : Exception
        {
            public JobPostingException(string message) : base(message)
            {
            }
        }

        static Status PostJobToBlueprint(Job job)
        {
            var status = Status.RetryScheduled;
            DoJobPosting(() =>
            {
                var result = BlueprintServerPrintJobBatch.Invoke(new BluePrintJobs { JobBatch = new[] { job } });
                status = result.Status == BluePrintJobsResult.Status.Ok ? Status.Succeeded : Status.RejectedByServer;
                BlueprintJobUploader.RevokeJobUploadingPermission();
            });
            return status;
        }

        static void PostJobToEvritro(Job job)
        {
            DoJobPosting(() =>
            {
                var beacon = BeaconService.InstanceOrNull() ?? throw new WebException("No server URL is set");
                beacon.PostJob(job);
                LocalConfig.Current.SetLastJobPostedTime(DateTime.UtcNow);
            });
        }

        static void PostUserAssociationToFendeNorService(Job job)
        {
            var service = FendeNorService.InstanceOrNull();
            if (service == null)
            {
                Log.Info("no fendenor service to associate job {0} with user {1}", job.Id, job.User.UserName);
                return;
            }
            service.PostUserAssociation(new LocalUserAssociation { UserName = job.User.UserName, DomainName = job.User.Domain });
        }

        static void LogTransaction(Job job)
        {
            Log.Info("transaction {0}: job {1} '{2}' of {3}, {4} pages to {5}",
                job.TransactionType, job.Id, job.Name, job.User.UserName, job.TotalPages, job.Destination?.DeviceName);
        }

        static void PublishJobUpload(object details)
        {
            JobUploadEvents.Publish(details);
        }

        /// <summary>The protocol version the server takes for the API route, given the version the agent asks for.</summary>
        static CommunicationProtocolVersion SelectProtocol(string relativeUrl, ApiPrintJobBatchVersionSpecifier requested)
        {
            var server = BeaconService.InstanceOrNull();
            var offered = server == null ? requested : server.ProtocolVersion(relativeUrl);
            return (CommunicationProtocolVersion)Math.Min((int)requested, (int)offered);
        }
    }
}
