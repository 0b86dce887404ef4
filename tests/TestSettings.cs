// Several tests touch process-wide state (Trace listeners, ServiceLocator, the registry):
// they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
