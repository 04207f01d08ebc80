/*
 * Small enums for print location, local port type and agent platform; none sets explicit values,
 * so each starts at 0.
 */
using System.Net.NetworkInformation;
using System.Xml.Serialization;

namespace ElteLix.PrintAgent.Contracts
{
    public enum PrintLocation
    {
        Office,
        Home
    }

    public enum LocalPortType
    {
        Unknown,
        USB,
        Parallel,
        Serial
    } 

    public enum PrintAgentType
    {
        Windows,
        Uniprint,
        Mac,
        OpenIdLinux
    }
}
