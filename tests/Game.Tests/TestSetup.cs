using Xunit;

// The engine stand-in keeps one world (objects, time, folders), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
