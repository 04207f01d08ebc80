// Stand-in for the maker's sign-in library: where sign-ins (tokens, credentials) are kept.
namespace FendeNor.Library.Authentication.Interfaces
{
    public interface IKeyStorage
    {
        /// <summary>The value stored under the key, or null.</summary>
        string GetKey(string key);
    }
}
