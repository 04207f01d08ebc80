/*
 * Names the actions the agent can run and the kinds of download it can fetch. IAction pairs a Name
 * with Execute, which takes an untyped argument and returns a bool.
 */
namespace ElteLix.PrintAgent.Contracts
{
    public static class ActionNames
    {
        public const string Uninstall = "Uninstall";
        public const string RemoteLogTransfer = "RemoteLogTransfer";
    }

    public enum AgentDownloadType
    {
        /// <summary>
        /// Values sit in per-platform blocks of hundreds, with the full installer at the base and
        /// the update one above it, e.g. 100 and 101. Unknown is -1, so it stays clear of 0.
        /// </summary>
        Unknown = -1,
        WindowsFullInstaller = 0, 
        WindowsUpdate = 1,
        DeviceCollectionRules = 2,
        MacFullInstaller = 100,   
        MacUpdate = 101,
        UniprintFullInstaller = 200, 
        UniprintUpdate = 201,
        OpenIdLinuxFullInstaller = 300, 
        OpenIdLinuxUpdate = 301,
    }

    public interface IAction
    {
        string Name { get; }

        bool Execute(object arg);
    }
}
