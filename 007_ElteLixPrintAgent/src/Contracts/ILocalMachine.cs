/*
 * Describes the local machine by name, IP address, host name and operating system, all as settable
 * strings.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Management;

namespace ElteLix.PrintAgent.Contracts
{
    public interface ILocalMachine
    {
        string Name { get; set; }
        string IPAddress { get; set; }
        string Hostname { get; set; }
        string OperatingSystem { get; set; }
    }
}
