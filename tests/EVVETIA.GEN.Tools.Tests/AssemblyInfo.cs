using Xunit;

// The library keeps static state (queue thread counts, the timeout watcher, LogMessages' file).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
