using System.Runtime.InteropServices;

namespace FendeNor.Modules.Print.Interop
{
    /// <summary>
    /// Print policy of the agent's hosted profiler task ("ElteLix.ProfilerControlTask"), reached
    /// through TaskMasterController.GetHostedTask.
    /// </summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("3D247C2F-478B-4576-8B96-59C8F396739F")]
    public interface IPrintPolicyService
    {
        /// <summary>
        /// Whether a policy is in force for this machine.
        /// </summary>
        [DispId(1)]
        bool IsPolicyEnabled { get; }

        /// <summary>
        /// Applies the policy to the job described by the PrintJob and LogicalPrinter documents
        /// and returns the PrintJob document with Toner and PolicyResults filled in.
        /// </summary>
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ApplyPolicyToIppJob([MarshalAs(UnmanagedType.BStr)] string printJobXml, [MarshalAs(UnmanagedType.BStr)] string printerXml,
            bool applyToJob, [MarshalAs(UnmanagedType.BStr)] string domain, [MarshalAs(UnmanagedType.BStr)] string user,
            uint sessionId, bool dryRun, uint jobId);
    }
}
