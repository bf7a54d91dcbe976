using Xamarin.Forms.Xaml;

// Every XAML file of the app is compiled (XamlC), as the phone builds did.
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
