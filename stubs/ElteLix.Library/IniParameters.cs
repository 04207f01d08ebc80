// Stand-in for ElteLix.Library's IniParameters: the keys of the agent's setup INI parameters.
namespace ElteLix.Library
{
    public static class IniParameters
    {
        public const string Apisettings = "Apisettings";
        public const string AskForPrompts = "AskForPrompts";
        public const string CloseSuspendedPolicyCcidWindow = "CloseSuspendedPolicyCcidWindow";
        public const string CustomizedDomain = "CustomizedDomain";
        public const string DefaultDataPrivacyRegion = "DefaultDataPrivacyRegion";
        public const string DefaultPolicyCardReader = "DefaultPolicyCardReader";
        public const string DefaultPolicyServerConnection = "DefaultPolicyServerConnection";
        public const string DefaultPolicyStages = "DefaultPolicyStages";
        public const string DefaultPolicyTimeout = "DefaultPolicyTimeout";
        public const string DefaultPolicyUserInfo1 = "DefaultPolicyUserInfo1";
        public const string DefaultPolicyUserInfo2 = "DefaultPolicyUserInfo2";
        public const string DefaultPolicyUserInfo3 = "DefaultPolicyUserInfo3";
        public const string DefaultPolicyUserInfo4 = "DefaultPolicyUserInfo4";
        public const string DefaultPolicyUserInfo5 = "DefaultPolicyUserInfo5";
        public const string DisablePublicApis = "DisablePublicApis";
        public const string EnableDateFormatSupport = "EnableDateFormatSupport";
        public const string FendeNorerName = "FendeNorerName";
        public const string IppSecureEnableInterrupts = "IppSecureEnableInterrupts";
        public const string IppSecureQueueOptions = "IppSecureQueueOptions";
        public const string Language = "Language";
        public const string PolicyCategory = "PolicyCategory";
        public const string PreservePrintBatchId = "PreservePrintBatchId";
        public const string PrintAgentPath = "PrintAgentPath";
        public const string ProxyAddress = "ProxyAddress";
        public const string ProxyPassword = "ProxyPassword";
        public const string ProxyPort = "ProxyPort";
        public const string ProxySetting = "ProxySetting";
        public const string ProxyUsername = "ProxyUsername";
        public const string RandomSecureKey = "RandomSecureKey";
        public const string ReportingLocation = "ReportingLocation";
        public const string ReportingLocationNetworkLevel = "ReportingLocationNetworkLevel";
        public const string ReportingLocationNetworkName = "ReportingLocationNetworkName";
        public const string RunningAs = "RunningAs";
        public const string SeamlessSslMode = "SeamlessSslMode";
        public const string ServerProtocolVersion = "ServerProtocolVersion";
        public const string ServerUrl = "ServerUrl";
        public const string SettingFileParameter = "SettingFileParameter";
        public const string SilentMode = "SilentMode";
    }
}
