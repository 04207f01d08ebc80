namespace SecurePullPrint.UserAgent
{
    /// <summary>
    /// Exit code of the user agent, also written as the last output line "Result:{name}".
    /// Success must stay 0: the service treats exit code 0 as success.
    /// </summary>
    internal enum ExitCode
    {
        Success = 0,
        Ignore,
        ErrorBadArgs,
        ErrorAdminOnly,
        ErrorFailed,
        ErrorException,
    }
}
