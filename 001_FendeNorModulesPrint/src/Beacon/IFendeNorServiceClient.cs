using System;
using System.Threading.Tasks;
using Beacon.Contracts;

namespace FendeNor.Modules.Print.Beacon;

/// <summary>
/// The local FendeNor service: its address, the customer it serves, and the two job posts.
/// </summary>
public interface IFendeNorServiceClient
{
    Guid FendeNorServiceCustomerId { get; }
    Uri FendeNorServiceUri { get; }

    Task UpdateJobMetaDataAsync(Guid jobGuid, Job job);

    Task UpdateJobRawDataAsync(Guid jobGuid, UpdateJobRawDataRequest request);
}
