using Xunit;

// The program's managers are static (settings root, picked module, hot keys): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
