// Stand-in for the clientless agent's user policy answer.
namespace ElteLix.PrintAgent.WebApiServices
{
    public class GetUserPolicyInformationResponse
    {
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string[] Policies { get; set; }
        public string[] Components { get; set; }
    }
}
