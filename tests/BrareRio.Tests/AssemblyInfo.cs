// The tests share the add-in's log, its data folder, the registry and the host state of the
// stand-ins, so they run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
