namespace Evritro.Mps.JsonRpc
{
    /// <summary>
    /// Interface for validating authorization from the other side.
    /// </summary>
    public interface IAuthorizationValidator
    {
        /// <summary>
        /// Called when a new session has to be validated.
        /// </summary>
        /// <param name="auth">
        /// Value passed from the other side.
        /// </param>
        /// <param name="tag">
        /// Identifier of the connection session.
        /// </param>
        /// <returns>
        /// True if allow the other side operators.
        /// </returns>
        bool ValidateAuthorization(string auth, string tag);
    }
}
