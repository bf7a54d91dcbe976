using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CardManager.Headless;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The app keeps its state in statics (DbManager.Instance, Application.Current), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// Tests run on the headless platform's main thread, as the app's code does on a phone.
[assembly: TestFramework("CardManager.Tests.MainThreadTestFramework", "CardManager.Tests")]

namespace CardManager.Tests
{
    public class MainThreadTestFramework : XunitTestFramework
    {
        public MainThreadTestFramework(IMessageSink sink) : base(sink) { }

        protected override ITestFrameworkExecutor CreateExecutor(AssemblyName name) =>
            new Executor(name, SourceInformationProvider, DiagnosticMessageSink);

        class Executor : XunitTestFrameworkExecutor
        {
            public Executor(AssemblyName name, ISourceInformationProvider source, IMessageSink sink) : base(name, source, sink) { }

            protected override async void RunTestCases(IEnumerable<IXunitTestCase> testCases, IMessageSink sink, ITestFrameworkExecutionOptions options)
            {
                using (var runner = new Runner(TestAssembly, testCases, DiagnosticMessageSink, sink, options))
                    await runner.RunAsync();
            }
        }

        class Runner : XunitTestAssemblyRunner
        {
            public Runner(ITestAssembly assembly, IEnumerable<IXunitTestCase> testCases, IMessageSink diagnostics, IMessageSink sink, ITestFrameworkExecutionOptions options)
                : base(assembly, testCases, diagnostics, sink, options) { }

            protected override async Task<RunSummary> RunTestCollectionsAsync(IMessageBus bus, CancellationTokenSource cancellation)
            {
                RunSummary summary = null;
                await MainThread.RunAsync(async () => summary = await base.RunTestCollectionsAsync(bus, cancellation));
                return summary;
            }
        }
    }
}
