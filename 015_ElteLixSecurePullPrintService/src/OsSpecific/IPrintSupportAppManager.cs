namespace ElteLix.SecurePullPrint.Service.OsSpecific
{
    /// <summary>The print support app's life cycle, as the OS provider runs it.</summary>
    public interface IPrintSupportAppManager
    {
        void TryInstallPsaApp(IRegistry registry);
        void TryUninstallPsaApp();
        void TryRestorePsaRegistration(int userSessionId, IUsers usersSupport);
    }
}
