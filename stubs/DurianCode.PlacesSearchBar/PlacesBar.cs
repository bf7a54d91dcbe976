// Stand-in for DurianCode.PlacesSearchBar (its places autocomplete server can't be had here):
// PlacesBar answers only the predictions a test or run put in PlacesBar.Predictions, filtered by
// the search text. Place itself is the app's own (DurianCode/PlacesSearchBar/Place.cs).
using System;
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>What the places server would know; a test or run fills it.</summary>
        public static List<AutoCompletePrediction> Predictions { get; } = new List<AutoCompletePrediction>();

        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PlaceType), typeof(PlacesBar), PlaceType.Establishment);
        public static readonly BindableProperty ComponentsProperty = BindableProperty.Create(nameof(Components), typeof(Components), typeof(PlacesBar));
        public static readonly BindableProperty MinimumSearchTextProperty = BindableProperty.Create(nameof(MinimumSearchText), typeof(int), typeof(PlacesBar), 2);

        public PlaceType Type { get => (PlaceType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
        public Components Components { get => (Components)GetValue(ComponentsProperty); set => SetValue(ComponentsProperty, value); }
        public int MinimumSearchText { get => (int)GetValue(MinimumSearchTextProperty); set => SetValue(MinimumSearchTextProperty, value); }

        public event EventHandler<AutoCompleteResult> PlacesRetrieved;

        public PlacesBar()
        {
            TextChanged += (s, e) =>
            {
                var text = e.NewTextValue;
                if (text == null || text.Length < MinimumSearchText) return;
                var found = Predictions.Where(p => p.Description?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                PlacesRetrieved?.Invoke(this, new AutoCompleteResult { AutoCompletePlaces = found });
            };
        }
    }
}
