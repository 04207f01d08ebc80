namespace Evritro.Mps.JsonRpc
{
    /// <summary>
    /// Interface for obtaining authorization stuff
    /// </summary>
    public interface IAuthorizationProvider
    {
        /// <summary>
        /// Called when an authorization content is needed
        /// </summary>
        /// <param name="tag">
        /// Identifier of the connection session
        /// </param>
        /// <returns>
        /// Authorization contents that would be validated by receiver.
        /// </returns>
        string GetAuthorization(string tag);
    }
}
