using Xunit;

// The agent's Logger is process-wide and walks its logger list without a lock, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
