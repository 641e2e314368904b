// The engine stand-in is one process-wide player loop: tests that run scenes take turns.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
