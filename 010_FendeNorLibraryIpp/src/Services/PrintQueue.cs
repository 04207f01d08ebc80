/*
 * Holds the IPP client, local print job, settings, logger and HttpClient handed in by the
 * constructor, which rejects any null argument, alongside a printer connection that callers adjust
 * through Configure. Disposal, whether explicit or from the finalizer, only marks the instance as
 * disposed.
 */
using System;
using System.Net.Http;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Evritro.Printing.Ipp;

using FendeNor.Library.Helpers.Models;
using FendeNor.Library.Ipp.Models;

namespace FendeNor.Library.Ipp.Services;

public class PrintQueue : IDisposable
{
    private readonly IppClient _ippClient = null!;
    public readonly PrintJob LocalPrintJobQueue = null!;
    public readonly ILogger<PrintQueue> Logger = null!;
    /// <summary>
    /// Created here rather than injected; Configure changes this same object in place, because
    /// readonly fixes only the reference.
    /// </summary>
    public readonly PrinterConnection PrinterConnection = new();
    public readonly IOptions<Settings> ServiceConfiguration = null!;
    public readonly HttpClient HttpClient;
    bool _disposed;

    public PrintQueue(HttpClient httpClient, IppProxyClient ippClient, PrintJob localPrintJobQueue, IOptions<Settings> serviceConfiguration, ILogger<PrintQueue> logger)
    {
        _ippClient = ippClient ?? throw new ArgumentNullException(nameof(ippClient));
        ServiceConfiguration = serviceConfiguration ?? throw new ArgumentNullException(nameof(serviceConfiguration));
        LocalPrintJobQueue = localPrintJobQueue ?? throw new ArgumentNullException(nameof(localPrintJobQueue));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        HttpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
    }

    /// <summary>
    /// Casts the stored client back to its proxy type; the result is null if the stored object is
    /// not an IppProxyClient.
    /// </summary>
    public IppProxyClient? IppProxyClient => _ippClient as IppProxyClient;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    public void Configure(Action<PrinterConnection>? configure)
    {
        // A null delegate is ignored, so the connection keeps its current values.
        configure?.Invoke(PrinterConnection);
    }
    void Dispose(bool disposing)
    {
        // A second call returns early, and the disposing argument does not change what happens.
        if (_disposed)
        {
            return;
        }
        _disposed = true;
    }

    ~PrintQueue()
    {
        Dispose(false);
    }
}
