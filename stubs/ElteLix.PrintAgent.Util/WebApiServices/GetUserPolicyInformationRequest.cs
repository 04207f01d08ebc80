// Stand-in for the clientless agent's user policy request.
namespace ElteLix.PrintAgent.WebApiServices
{
    public class GetUserPolicyInformationRequest
    {
        public string UserName { get; set; }
        /// <summary>Null or empty: any domain.</summary>
        public string Domain { get; set; }
    }
}
