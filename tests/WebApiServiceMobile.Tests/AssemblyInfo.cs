// The tests share one running program and one stand-in database: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
