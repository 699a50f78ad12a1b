using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// The tests share one WinForms thread state, Excel's stand-in and the add-in's static state: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("PanelLastOrderer", "AddIn.Tests")]

/// <summary>
/// Runs the panel's collection last. Once the panel's UI thread runs, it reads X events beside the
/// test thread, and Mono's Windows Forms can then miss an event a test thread waits for and stall.
/// </summary>
public class PanelLastOrderer : ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
        testCollections.OrderBy(c => c.DisplayName == "Panel");
}
