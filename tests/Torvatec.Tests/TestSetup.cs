using Xunit;

// The SharePoint stand-in keeps one farm per AppDomain: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
