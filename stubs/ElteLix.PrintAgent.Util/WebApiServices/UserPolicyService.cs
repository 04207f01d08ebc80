// Stand-in for the clientless agent's UserPolicyService: the users' policies from policies.json in the agent's data
// folder, a JSON array like [{"UserName":"alice","Domain":"CORP","Policies":["MonoOnly"]}].
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using ElteLix.PrintAgent.Util;

namespace ElteLix.PrintAgent.WebApiServices
{
    public class UserPolicyService
    {
        public static string PoliciesPath => Path.Combine(CoreSettings.DataFolder, "policies.json");

        /// <summary>The user's policies; null when the file has no entry for the user.</summary>
        public GetUserPolicyInformationResponse GetUserInformation(GetUserPolicyInformationRequest request)
        {
            if (request?.UserName == null || !File.Exists(PoliciesPath))
                return null;
            var entries = JsonSerializer.Deserialize<GetUserPolicyInformationResponse[]>(File.ReadAllText(PoliciesPath), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            return entries?.FirstOrDefault(e =>
                string.Equals(e.UserName, request.UserName, StringComparison.OrdinalIgnoreCase) &&
                (string.IsNullOrEmpty(request.Domain) || string.IsNullOrEmpty(e.Domain) || string.Equals(e.Domain, request.Domain, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
