// The engine stand-in keeps one scene in static state: tests run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
