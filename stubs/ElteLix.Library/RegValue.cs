// Stand-in for ElteLix.Library's RegValue: the value names under the print agent's registry key.
namespace ElteLix.Library
{
    public static class RegValue
    {
        public const string AgentFaultReason = "AgentFaultReason";
        public const string AgentFaulted = "AgentFaulted";
        public const string AgentUpdateCheckEnabled = "AgentUpdateCheckEnabled";
        public const string CloseSuspendedPolicyCcidWindow = "CloseSuspendedPolicyCcidWindow";
        public const string CustomDomain = "CustomDomain";
        public const string DefaultDataPrivacyRegion = "DefaultDataPrivacyRegion";
        public const string DefaultPolicyCodeReader = "DefaultPolicyCodeReader";
        public const string DefaultPolicyServerConnection = "DefaultPolicyServerConnection";
        public const string DefaultPolicyStage = "DefaultPolicyStage";
        public const string DefaultPolicyTimeout = "DefaultPolicyTimeout";
        public const string DefaultPolicyUserInfo1 = "DefaultPolicyUserInfo1";
        public const string DefaultPolicyUserInfo2 = "DefaultPolicyUserInfo2";
        public const string DefaultPolicyUserInfo3 = "DefaultPolicyUserInfo3";
        public const string DefaultPolicyUserInfo4 = "DefaultPolicyUserInfo4";
        public const string DefaultPolicyUserInfo5 = "DefaultPolicyUserInfo5";
        public const string FendeNorerName = "FendeNorerName";
        public const string GroupLinkedPrinterName = "GroupLinkedPrinterName";
        public const string IppSecureEnableInterrupts = "IppSecureEnableInterrupts";
        public const string IppSecureQueueOptions = "IppSecureQueueOptions";
        public const string LastJobPostedTime = "LastJobPostedTime";
        public const string OverrideMachineTypeDetection = "OverrideMachineTypeDetection";
        public const string PrintServer = "PrintServer";
        public const string ProxyAddress = "ProxyAddress";
        public const string ProxyPassword = "ProxyPassword";
        public const string ProxyPort = "ProxyPort";
        public const string ProxySetting = "ProxySetting";
        public const string ProxyUsername = "ProxyUsername";
        public const string PublicApiSettings = "PublicApiSettings";
        public const string RequiresReboot = "RequiresReboot";
        public const string Server = "Server";
        public const string ServerProtocolVersion = "ServerProtocolVersion";
        public const string IniParameterDisablePublicApis = "DisablePublicApis";

        public static class CustomerSupport
        {
            public const string Region = "CustomerSupport\\Region";
        }
    }
}
