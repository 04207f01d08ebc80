// Stand-in for ElteLix.SecurePullPrint.Core.SecurityUtil (maker's library, not in the repository).
using System;
using System.Security.Cryptography;
using System.Text;

namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>Machine-scoped secrets, protected with Windows DPAPI.</summary>
    public static class SecurityUtil
    {
        /// <summary>Decrypts a base64 DPAPI blob (local machine scope) into its UTF-8 text.</summary>
        public static string Unprotect(string protectedBase64)
        {
            var data = ProtectedData.Unprotect(Convert.FromBase64String(protectedBase64), null, DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(data);
        }
    }
}
