/*
 * A flags enum that selects which kinds of characters to escape. Each member is one bit, so they
 * combine with OR: ControlChars|SpecialChars is 3.
 */
using System;
using System.DirectoryServices;
using System.Security.Principal;
using System.Security.AccessControl;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Contracts.AgentSettings;

namespace ElteLix.PrintAgent.DirectoryService
{
    [Flags]
    public enum EscapeChars
    {
        None = 0x0000,
        ControlChars = 0x0001,
        SpecialChars = 0x0002,
        MultibyteChars = 0x0004
    }
}
