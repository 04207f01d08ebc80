// Stand-in for the clientless agent's ServiceType: which agent the job processors run in.
namespace ElteLix.PrintAgent.Util
{
    public enum ServiceType
    {
        PrintAgent,
        ClientlessPrintAgent,
    }
}
