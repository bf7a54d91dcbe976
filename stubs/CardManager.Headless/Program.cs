// The start: stands in for the phone's head project. It initialises Forms on the headless
// platform, creates the real App on the platform's main thread, sends it start, waits for the
// database, lets the app settle and prints the page shown. Then each line read is the user's
// input (UserInput: tap, type, item, pick, flyout, tab, back, refresh, scan, show, answer), run
// on the main thread, and the app settles before the next; the program ends with its input.
using System;
using System.Threading.Tasks;
using CardManager.Headless;

HeadlessPlatform.Init();
// Answer lines at the top of piped input are queued before the start, for a dialog the app raises while it starts.
string line = null;
while (Console.IsInputRedirected && (line = Console.ReadLine()) != null && line.Trim().StartsWith("answer "))
    await UserInput.HandleAsync(null, line);
await MainThread.RunAsync(async () =>
{
    var app = HeadlessPlatform.StartApp(() => new CardManager.App());
    await HeadlessPlatform.WaitForDatabaseAsync(TimeSpan.FromSeconds(30));
    await HeadlessPlatform.SettleAsync();
    Console.WriteLine(HeadlessPlatform.Describe(HeadlessPlatform.CurrentPage(app)));
    // The input is read off the main thread, so the app runs on while the next line is awaited.
    while ((line = line ?? await Task.Run(Console.ReadLine)) != null)
    {
        await UserInput.HandleAsync(app, line);
        await HeadlessPlatform.SettleAsync();
        line = null;
    }
});
