using Xunit;

// Several parts keep process-wide state (HttpClientHandlerFactory, NLog's configuration) and the
// stand-in hosts are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
