using System;
using System.Collections.Concurrent;
using System.Threading;
using Xunit;

namespace ElteLix.PrintAgent.Tests
{
    public class ScheduledTaskTests
    {
        static readonly TimeSpan Hour = TimeSpan.FromHours(1);

        [Fact]
        public void FailedRunsRetryLinearlyThenIdleRunsBackOff()
        {
            // Each run records the wait that was scheduled before it.
            var waits = new BlockingCollection<TimeSpan>();
            int run = 0;
            ScheduledTask task = null;
            task = new ScheduledTask("test", state =>
            {
                waits.Add(task.TimeToWait);
                // Only the ninth run does any work; a run without work counts as failed, and so does the first, which throws.
                ((WorkerSharedData)state).WorkDone = run++ switch { 0 => throw new InvalidOperationException("worker failed"), 8 => 1, _ => 0 };
            }, TimeSpan.Zero, Hour, Hour) { RetryPeriod = TimeSpan.FromMilliseconds(20) };
            using (task)
            {
                TimeSpan NextWait()
                {
                    Assert.True(waits.TryTake(out var wait, TimeSpan.FromSeconds(10)));
                    return wait;
                }

                task.Schedule();
                NextWait();
                foreach (var backOff in new[] { 1.15, 1.15 * 1.15 })
                {
                    // Three failed runs are retried after 1, 2 and 3 retry periods.
                    for (int retry = 1; retry <= 3; retry++)
                        Assert.InRange(NextWait().TotalMilliseconds, 0, 20 * retry + 1);
                    // The fourth failure has used up the retries: the next run is one period on, backed off once more.
                    Assert.True(SpinWait.SpinUntil(() => task.Scheduled && task.TimeToWait > Hour, TimeSpan.FromSeconds(10)));
                    task.ForceRunNow();
                    Assert.InRange(NextWait().TotalMinutes, 60 * backOff - 1, 60 * backOff);
                }
                // Work done resets the period.
                Assert.True(SpinWait.SpinUntil(() => task.Scheduled, TimeSpan.FromSeconds(10)));
                Assert.InRange(task.TimeToWait.TotalMinutes, 59, 60);
            }
        }

        [Fact]
        public void ScheduleAddsJitterOnlyToLongPeriodsAndNeedsARunWindow()
        {
            using var disabled = new ScheduledTask("off", _ => { });
            disabled.Schedule();
            Assert.False(disabled.Scheduled);

            var later = DateTime.Now.AddHours(12);
            using var daily = new ScheduledTask("daily", _ => { }, TimeSpan.Zero, Hour, TimeSpan.FromDays(1));
            daily.Schedule(later, 1.5);
            Assert.InRange(daily.TimeToWait.TotalHours, 11.9, 12);

            bool jittered = false;
            using var weekly = new ScheduledTask("weekly", _ => { }, TimeSpan.Zero, Hour, TimeSpan.FromDays(7));
            for (int i = 0; i < 5 && !jittered; i++)
            {
                weekly.Schedule(later, 1.5);
                Assert.InRange(weekly.TimeToWait.TotalHours, 11.9, 36);
                jittered = weekly.TimeToWait.TotalHours > 12.01;
            }
            Assert.True(jittered);
        }
    }
}
