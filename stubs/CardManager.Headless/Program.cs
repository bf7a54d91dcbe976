// The start: stands in for the phone's head project. It initialises Forms on the headless
// platform, creates the real App on the platform's main thread, sends it start, waits for the
// database and prints the page shown. Lines read afterwards, each run on the main thread:
// "answer <text>" queues the answer of the next dialog, "show" prints the page again; the program
// ends with its input.
using System;
using System.Threading.Tasks;
using CardManager.Headless;

HeadlessPlatform.Init();
await MainThread.RunAsync(async () =>
{
    var app = HeadlessPlatform.StartApp(() => new CardManager.App());
    await HeadlessPlatform.WaitForDatabaseAsync(TimeSpan.FromSeconds(30));
    Console.WriteLine(HeadlessPlatform.Describe(HeadlessPlatform.CurrentPage(app)));
    string line;
    // The input is read off the main thread, so the app runs on while the next line is awaited.
    while ((line = await Task.Run(Console.ReadLine)) != null)
    {
        if (line.StartsWith("answer "))
            Dialogs.Enqueue(line.Substring(7));
        else if (line.Trim() == "show")
            Console.WriteLine(HeadlessPlatform.Describe(HeadlessPlatform.CurrentPage(app)));
    }
});
