// The start: stands in for the phone's head project. It initialises Forms on the headless
// platform, creates the real App, sends it start, waits for the database and prints the page shown.
// Then each line read is the user's input (UserInput: tap, type, item, pick, flyout, tab, back,
// show, answer), and the app settles before the next; the program ends with its input.
using System;
using CardManager.Headless;

HeadlessPlatform.Init();
var app = HeadlessPlatform.StartApp(() => new CardManager.App());
await HeadlessPlatform.WaitForDatabaseAsync(TimeSpan.FromSeconds(30));
Console.WriteLine(HeadlessPlatform.Describe(HeadlessPlatform.CurrentPage(app)));
string line;
while ((line = Console.ReadLine()) != null)
{
    await UserInput.HandleAsync(app, line);
    await HeadlessPlatform.SettleAsync();
}
