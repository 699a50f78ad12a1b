// Lets the test project reach the add-in's internal types.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("AddIn.Tests")]
