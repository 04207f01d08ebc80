// Stand-in for the clientless agent's LogicalPrinter: the printer a job was sent to.
namespace ElteLix.PrintAgent.Util
{
    public class LogicalPrinter
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
