/*
 * Exposes events raised as the service starts and as it stops.
 */
using System;

namespace ElteLix.PrintAgent
{
    public interface IServiceLifetimeEvents
    {
        event EventHandler ServiceStarting;
        event EventHandler ServiceStopping;
    }
}
