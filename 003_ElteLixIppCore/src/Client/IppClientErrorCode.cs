namespace ElteLix.IppCore.Client
{
    /// <summary>
    /// Unknown is declared first and so is zero, which means a default or unassigned
    /// IppClientErrorCode reads as Unknown. The other codes take consecutive values in declaration
    /// order, so inserting or reordering a code shifts the numbers of every code after it, and any
    /// stored or cast value would then name a different error.
    /// </summary>
    public enum IppClientErrorCode
    {
        /// <summary>
        /// Unknown error
        /// </summary>
        Unknown,

        /// <summary>
        /// Unable to communicate with the server, Usually the server is not available or the uri of the server is incorrect
        /// </summary>
        CommunicationError,




        /// <summary>
        /// Printer is not accepting jobs, 
        /// 
        /// usually the printer returns this status because there is some problem with it, paper jam, offline, out of ink...
        /// </summary>
        PrinterCheckFailed,

        /// <summary>
        /// Failed to open a secure connection with print server
        /// </summary>
        ServerIppsNotSupported,

        /// <summary>
        /// Print server is stopped
        /// </summary>
        ServerStopped,

        /// <summary>
        /// Print server is busy
        /// </summary>
        ServerBusy,

        /// <summary>
        /// Print server does not support the document format for print
        /// </summary>
        DocumentFormatNotSupported,

        /// <summary>
        /// Failed to validate job
        /// </summary>
        ValidateJobFailed,

        /// <summary>
        /// Failed to print the job
        /// </summary>
        PrintJobFailed,

        /// <summary>
        /// Print server timed out after WaitForJobCompletedTimeout seconds
        /// 
        /// Job may complete later
        /// </summary>
        TimedOutWaitForJobCompletion
    }
}
