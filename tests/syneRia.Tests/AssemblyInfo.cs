// The tests share one process, one X display and the files beside the host: run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
