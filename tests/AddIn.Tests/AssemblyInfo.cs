using Xunit;

// The tests share one WinForms thread state, Excel's stand-in and the add-in's static state: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
