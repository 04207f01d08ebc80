/*
 * JobContentsSource records which source and rule produced a job's page contents, and PostStatus
 * reports how posting a job to the server ended.
 */
namespace ElteLix.PrintAgent
{
    public enum JobContentsSource
    {
        /// <summary>
        /// Unvalued members count up from the previous one, so this first block runs from
        /// JobContentsSourcePcEqual at 0 to JobContentsSourcePcNotAPrintJob at 24.
        /// </summary>
        JobContentsSourcePcEqual,

        JobContentsSourcePcFail,

        JobContentsSourceEmfMerge,

        JobContentsSourcePcScale,

        JobContentsSourcePcLower,

        JobContentsSourceWiLower,

        JobContentsSourcePcLowerLarge,

        JobContentsSourceWiLowerLarge,

        JobContentsSourcePcNonZero,

        JobContentsSourceWiNonZero,

        JobContentsSourcePcSubstituted,

        JobContentsSourceWiSubstituted,

        JobContentsSourcePcFailWiSubstituted,

        JobContentsSourceWiScale,

        JobContentsSourceWiScaleLarge,

        JobContentsSourcePcScaleLarge,

        JobContentsSourceWiDuplexBlank,

        JobContentsSourcePcDuplexBlank,

        JobContentsSourceSpoolFileNotFound,

        JobContentsSourceSpoolFileZeroSized,

        JobContentsSourcePcTrust,

        JobContentsSourceWiTrust,

        JobContentsSourceWiTrustLarge,

        JobContentsSourceThirdParty,

        JobContentsSourcePcNotAPrintJob,

        /// <summary>
        /// The monitored block restarts at 100 and ends with JobContentsSourceWiTrustMonitored at
        /// 113. Not every base member has a monitored twin, so adding 100 lines up only for the
        /// first six: PcNonZero is 8, but PcNonZeroMonitored is 106. This block stays apart from
        /// the first only while the first stays below 100.
        /// </summary>
        JobContentsSourcePcEqualMonitored = 100,

        JobContentsSourcePcFailMonitored,

        JobContentsSourceEmfMergeMonitored,

        JobContentsSourcePcScaleMonitored,

        JobContentsSourcePcLowerMonitored,

        JobContentsSourceWiLowerMonitored,

        JobContentsSourcePcNonZeroMonitored,

        JobContentsSourceWiNonZeroMonitored,

        JobContentsSourceWiDuplexBlankMonitored,

        JobContentsSourcePcDuplexBlankMonitored,

        JobContentsSourceSpoolFileNotFoundMonitored,

        JobContentsSourceSpoolFileZeroSizedMonitored,

        JobContentsSourcePcTrustMonitored,

        JobContentsSourceWiTrustMonitored,

        /// <summary>
        /// The settings-override block starts at 200 and ends with
        /// JobContentsSourceWiSettingsDriverOverride at 205.
        /// </summary>
        JobContentsSourcePcSettingsOverride = 200,

        JobContentsSourcePcFailPcSettingsOverride,

        JobContentsSourceWiSettingsOverride,

        JobContentsSourcePcSettingsDriverOverride,

        JobContentsSourcePcFailPcSettingsDriverOverride,

        JobContentsSourceWiSettingsDriverOverride
    }
    /// <summary>
    /// Succeeded is 0, so an unset PostStatus field reads as Succeeded.
    /// </summary>
    public enum PostStatus
    {
        Succeeded,  // Server accepted the job
        RejectedByServer,   // Server rejected the job for a reason other than job id not claimed or already finalized
        Unauthorized,   // Prompt the user to update credentials
        AccessDenied,   // Prompt the user to confirm credentials and/or account balance
        OperationFailed // Network or server operational failure
    }
}
