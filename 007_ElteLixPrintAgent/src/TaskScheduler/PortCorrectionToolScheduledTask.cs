/*
 * Supplies the name, description, executable and arguments that ScheduledTaskHelper uses to
 * register a Windows scheduled task running the port correction tool.
 */
namespace ElteLix.PrintAgent.TaskScheduler
{
    public class PortCorrectionToolScheduledTask : ScheduledTaskHelper
    {
        public PortCorrectionToolScheduledTask()
            : base()
        {
        }

        public override string TaskName => "EvritroPortCorrection";

        public override string Description => "Manages correction of Evritro print port IP addresses";

        public override string ExeArgs => "monitor --run-as-service";

        public override string ExeFile => "PrintAgentPortCorrectionTool.exe";
    }
}
