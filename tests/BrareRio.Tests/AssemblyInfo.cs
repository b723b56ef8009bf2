// The tests share the add-in's log, its data folder, the registry, the console (the stand-in's
// task dialogs) and the host state of the stand-ins, so they run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
