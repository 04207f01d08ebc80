/*
 * Implements IFendeNorServiceClient with no I/O: an empty customer id, a fixed URI and updates
 * that complete at once, so jobs flow without reaching the local service.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Beacon.Contracts;
using Microsoft.Extensions.Logging;

namespace FendeNor.Modules.Print.Beacon;

internal class TestClient : IFendeNorServiceClient
{
    public TestClient()
    {}
    public TestClient(HttpClient httpClient )
    {}
    public Guid FendeNorServiceCustomerId => Guid.Empty;
    public Uri FendeNorServiceUri => new("http://local-debugging/");

    public Task UpdateJobMetaDataAsync(Guid jobGuid, Job job) => Task.CompletedTask;

    public Task UpdateJobRawDataAsync(Guid jobGuid, UpdateJobRawDataRequest request) => Task.CompletedTask;
}
