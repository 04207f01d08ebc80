// Stand-in for ElteLix.SecurePullPrint.Core.Common.Obfuscation (maker's library, not in the repository; its
// hash is not known, so a plain SHA-256 is used).
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ElteLix.SecurePullPrint.Core.Common
{
    public static class Obfuscation
    {
        /// <summary>Hex SHA-256 of the lower-cased e-mail and the PIN, so the PIN itself is never sent.</summary>
        public static string AssembleEmailPinHash(string email, string pin)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes((email ?? string.Empty).Trim().ToLowerInvariant() + ":" + pin));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        /// <summary>The "sub" claim of a JWT identity token, or null when the token holds none.</summary>
        public static string GetUserReferenceIdFromToken(string idToken)
        {
            var parts = idToken?.Split('.');
            if (parts == null || parts.Length < 2)
            {
                return null;
            }
            try
            {
                var payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
                return (string)claims["sub"];
            }
            catch (Exception x) when (x is FormatException || x is Newtonsoft.Json.JsonException)
            {
                Logger.LogError($"[Obfuscation.GetUserReferenceIdFromToken] Invalid token: {x.Message}");
                return null;
            }
        }
    }
}
