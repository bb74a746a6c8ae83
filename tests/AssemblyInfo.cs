using Xunit;

// The listeners and the server stand-in use fixed ports: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("LastCollectionOrderer", "Tests")]
