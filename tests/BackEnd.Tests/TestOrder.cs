// The tests run one at a time: many start hosts, Firebird embedded databases and AppDomains in this one
// process, and run side by side they locked each other's files and crashed Mono's collector.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
