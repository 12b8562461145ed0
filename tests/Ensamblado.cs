// The generators of 005 and 006 download nomina12.xsd into the current folder when they are
// created (it fails here and the file is deleted again), and the printer takes one job at a time:
// the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
