using Xunit;

// The game keeps static singletons (PiperMain.p): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
