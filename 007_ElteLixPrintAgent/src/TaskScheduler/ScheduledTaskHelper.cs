/*
 * Registers and removes Windows Task Scheduler tasks through the Microsoft.Win32.TaskScheduler
 * wrapper, with subclasses supplying the task name, description, executable and arguments.
 * Schedule builds a definition that runs the executable beside this assembly as SYSTEM at the
 * highest run level and ignores new instances while one is running. It then registers the task in
 * the root folder under TaskName. UnSchedule deletes it by the same name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32.TaskScheduler;
using ElteLix.Library;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Logging;
using System.Reflection;
using AgentSettings = ElteLix.PrintAgent.Contracts.AgentSettings;

namespace ElteLix.PrintAgent.TaskScheduler
{
    public abstract class ScheduledTaskHelper
    {
        public abstract string TaskName { get; }
        public abstract string Description { get; }
        public abstract string ExeArgs { get; }
        public abstract string ExeFile { get; }

        internal ScheduledTaskHelper()
        {
        }

        public void Schedule(AgentSettings.ScheduleFrequency runFrequency, int runDay, TimeSpan startTime, TimeSpan endTime)
        {
            // Built from this assembly's directory, so the tool has to sit next to it.
            string exePath = $"{Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)}\\{this.ExeFile}";

            Microsoft.Win32.TaskScheduler.TaskService ts = new Microsoft.Win32.TaskScheduler.TaskService();
            TaskDefinition td = ts.NewTask();
            td.RegistrationInfo.Author = CultureInformation.BrandName;
            td.RegistrationInfo.Description = this.Description;
            td.Principal.LogonType = TaskLogonType.ServiceAccount;
            td.Principal.UserId = @"NT AUTHORITY\SYSTEM"; // NT AUTHORITY\SYSTEM = TaskLogonType.ServiceAccount
            td.Principal.RunLevel = TaskRunLevel.Highest;
            td.Settings.MultipleInstances = TaskInstancesPolicy.IgnoreNew;
            BootTrigger boot = new BootTrigger();
            // common starts as the boot trigger. For frequencies not matched below, the boot
            // trigger itself receives the start time and the 24-hour repetition.
            Trigger common = boot;

            if (runFrequency == AgentSettings.ScheduleFrequency.Daily)
            {
                DailyTrigger dt = new DailyTrigger();
                dt.DaysInterval = 1;
                common = dt;
            }
            else if (runFrequency == AgentSettings.ScheduleFrequency.Weekly)
            {
                WeeklyTrigger wt = new WeeklyTrigger();
                // runDay follows DayOfWeek numbering: 0 is Sunday (bit 1) up to 6 for Saturday (bit 64).
                wt.DaysOfWeek = (DaysOfTheWeek)(1 << runDay);
                wt.WeeksInterval = 1;
                common = wt;
            }
            else if (runFrequency == AgentSettings.ScheduleFrequency.Monthly)
            {
                MonthlyTrigger mt = new MonthlyTrigger();
                // Runs on runDay and the two days after it. Example: runDay 28 gives the 28th,
                // 29th and 30th.
                mt.DaysOfMonth = new int[] { runDay , runDay+1, runDay+2 };
                common = mt;
            }
            // only add boot trigger if the task should run daily weekly or monthly (no frequency: on boot only)
            if (runFrequency != default(AgentSettings.ScheduleFrequency))
            {
                // run a couple of times after boot even if the daily run has already passed
                boot.Delay = TimeSpan.FromMinutes(5);

                // Added before the main trigger, so Triggers[0] in the log line below is the boot
                // trigger for these frequencies.
                td.Triggers.Add(boot);

                common.StartBoundary = DateTime.Now;
                common.EndBoundary = DateTime.Now + TimeSpan.FromMinutes(2);
            }
            // These overwrite the boundaries set just above, so the start time always decides when
            // the trigger begins, and the trigger does not expire.
            common.StartBoundary = (DateTime.Today + startTime);
            common.EndBoundary = DateTime.MaxValue;
            // Repeats every 24 hours from the start time, on top of the trigger's own schedule.
            common.Repetition.Interval = TimeSpan.FromHours(24);
            td.Triggers.Add(common);

            td.Actions.Add(new ExecAction(exePath, this.ExeArgs, null));
            ts.RootFolder.RegisterTaskDefinition(this.TaskName, td);
            Logger.Log("Task created [{0}] and ready to run [{1}].", this.TaskName, td.Triggers[0].ToString());
        }

        /// <summary>
        /// Passing false to DeleteTask means removing a task that is not registered does not throw.
        /// </summary>
        public void UnSchedule()
        {
            Microsoft.Win32.TaskScheduler.TaskService ts = new Microsoft.Win32.TaskScheduler.TaskService();
            var task = ts.RootFolder.Tasks;
            ts.RootFolder.DeleteTask(this.TaskName, false);
            Logger.Log("Port Correction Tool Task has been successfully removed.");
        }
    }
}
