/*
 * Posts one job and returns a JobPosting.Status, or posts a batch and returns nothing.
 */
using System.Collections.Generic;
using ElteLix.PrintAgent.Contracts;
namespace ElteLix.PrintAgent
{
    public interface IJobPosting
    {
        JobPosting.Status PostJob(Job job);
        void PostJobBatch(IEnumerable<Job> jobs);
    }
}
