// The library keeps one current blast (BlastContext.Context) and one undo and notification
// manager per process, as the program does, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
