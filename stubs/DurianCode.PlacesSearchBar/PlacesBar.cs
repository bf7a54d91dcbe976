// Stand-in for DurianCode.PlacesSearchBar (its places autocomplete server can't be had here):
// PlacesBar answers from the establishments in places.json (shipped beside this file, embedded)
// and the predictions a test or run put in PlacesBar.Predictions, filtered by the search text.
// Place itself is the app's own (DurianCode/PlacesSearchBar/Place.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DurianCode.PlacesSearchBar
{
    public enum PlaceType { Establishment }

    public class Components
    {
        readonly string components;
        public Components(string components) { this.components = components; }
    }

    public class AutoCompletePrediction
    {
        public string Description { get; set; }
    }

    public class AutoCompleteResult
    {
        public List<AutoCompletePrediction> AutoCompletePlaces { get; set; }
    }

    public class PlacesBar : SearchBar
    {
        /// <summary>Places a test or run adds to what the places server knows.</summary>
        public static List<AutoCompletePrediction> Predictions { get; } = new List<AutoCompletePrediction>();

        /// <summary>What the places server knows: the establishments of places.json.</summary>
        static readonly Lazy<List<AutoCompletePrediction>> Known = new Lazy<List<AutoCompletePrediction>>(() =>
        {
            using (var reader = new StreamReader(typeof(PlacesBar).Assembly.GetManifestResourceStream("DurianCode.PlacesSearchBar.places.json")))
                return JsonConvert.DeserializeObject<List<AutoCompletePrediction>>(reader.ReadToEnd());
        });

        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PlaceType), typeof(PlacesBar), PlaceType.Establishment);
        public static readonly BindableProperty ComponentsProperty = BindableProperty.Create(nameof(Components), typeof(Components), typeof(PlacesBar));
        public static readonly BindableProperty MinimumSearchTextProperty = BindableProperty.Create(nameof(MinimumSearchText), typeof(int), typeof(PlacesBar), 2);

        public PlaceType Type { get => (PlaceType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
        public Components Components { get => (Components)GetValue(ComponentsProperty); set => SetValue(ComponentsProperty, value); }
        public int MinimumSearchText { get => (int)GetValue(MinimumSearchTextProperty); set => SetValue(MinimumSearchTextProperty, value); }

        public event EventHandler<AutoCompleteResult> PlacesRetrieved;

        // The server's answer comes after the typing: once every TextChanged handler has run, it is
        // posted to the main thread.
        protected override void OnTextChanged(string oldValue, string newValue)
        {
            base.OnTextChanged(oldValue, newValue);
            if (newValue == null || newValue.Length < MinimumSearchText) return;
            var found = Known.Value.Concat(Predictions).Where(p => p.Description?.IndexOf(newValue, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            Device.BeginInvokeOnMainThread(() => PlacesRetrieved?.Invoke(this, new AutoCompleteResult { AutoCompletePlaces = found }));
        }
    }
}
