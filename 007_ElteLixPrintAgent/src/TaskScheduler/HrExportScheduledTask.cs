/*
 * Supplies the name, description, executable and arguments that ScheduledTaskHelper uses to
 * register a Windows scheduled task running the HR export tool as a service.
 */
namespace ElteLix.PrintAgent.TaskScheduler
{
    using ElteLix.PrintAgent.Contracts;

    public class HrExportScheduledTask : ScheduledTaskHelper
    {
        public HrExportScheduledTask()
            : base()
        {
        }

        public override string TaskName => "Evritro Hr Export";

        public override string Description => "Manages configurable scheduled HR Cache export.";

        public override string ExeArgs => "export hr --run-as-service";

        public override string ExeFile => "PrintAgentHrExportTool.exe";
    }
}
