using ElteLix.SecurePullPrint.Service.OsSpecific;

namespace ElteLix.SecurePullPrint.Service
{
    /// <summary>The OS providers the service runs on; the service start sets them from the providers folder.</summary>
    public static class ServiceLocator
    {
        public static IRegistry Registry { get; set; }
        public static IUsers Users { get; set; }
        public static IPrinters Printers { get; set; }
        public static IRenderer Renderer { get; set; }
        public static IUserScopeStorage UserScopeStorage { get; set; }
        public static IPrintSupportAppManager PrintSupportApp { get; set; }
    }
}
