using Xunit;

// The parts keep process-wide singletons (ConfigClient, CacheHelper, ServiceClient) and share the
// databases, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
