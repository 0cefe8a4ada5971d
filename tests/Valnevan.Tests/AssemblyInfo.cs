using Xunit;

// CPredict and CDstDates keep static state, and MessageBox.Shown is one list: run the tests one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]
