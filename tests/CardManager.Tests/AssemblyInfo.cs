using Xunit;

// The app keeps its state in statics (DbManager.Instance, Application.Current), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
