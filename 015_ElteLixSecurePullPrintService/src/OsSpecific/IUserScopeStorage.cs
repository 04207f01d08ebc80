namespace ElteLix.SecurePullPrint.Service.OsSpecific
{
    /// <summary>Small files kept in a user's own profile, read and written as that user.</summary>
    public interface IUserScopeStorage
    {
        byte[] Read(string userName, string domainName, string path);
        void Write(string userName, string domainName, string path, byte[] data);
        void Delete(string userName, string domainName, string path);
    }
}
