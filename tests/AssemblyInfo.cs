using Xunit;

// The engine stand-in has one frame loop for the process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
