// Stand-in for Xamarin.Forms.Maps (not served here): a Map view that keeps its pins and visible
// region; a test or a run raises MapClicked with SendMapClicked. Only the members the app uses.
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum PinType { Generic, Place }

    public struct Position : IEquatable<Position>
    {
        /// <summary>
        /// Xamarin.Forms.Maps clamps latitude to ±90 and longitude to ±180 here; this stub keeps
        /// both as given.
        /// </summary>
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;
        public override bool Equals(object obj) => obj is Position p && Equals(p);
        public override int GetHashCode() => (Latitude, Longitude).GetHashCode();
        public static bool operator ==(Position a, Position b) => a.Equals(b);
        public static bool operator !=(Position a, Position b) => !a.Equals(b);
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;
        Distance(double meters) { Meters = meters; }
        public double Meters { get; }
        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }

    public sealed class MapSpan
    {
        const double EarthRadiusKm = 6371;

        /// <summary>
        /// Xamarin.Forms.Maps clamps the spans to at most 90 and 180 degrees and derives Radius
        /// from them; here nothing is clamped, and Radius stays zero unless FromCenterAndRadius set
        /// it.
        /// </summary>
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }
        public Distance Radius { get; private set; }

        // The span reaches the radius away from the centre on every side.
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latDeg = 2 * radius.Meters / 1000 / EarthRadiusKm * 180 / Math.PI;
            double lonDeg = latDeg / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-9);
            return new MapSpan(center, latDeg, lonDeg) { Radius = radius };
        }
    }

    public class Pin : Element
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin));
        public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin));
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));

        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public string Address { get => (string)GetValue(AddressProperty); set => SetValue(AddressProperty, value); }
        public PinType Type { get => (PinType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
        public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
    }

    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position position) { Position = position; }
        public Position Position { get; }
    }

    public class Map : View
    {
        MapSpan visibleRegion;

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public MapSpan VisibleRegion
        {
            get => visibleRegion;
            private set { visibleRegion = value; OnPropertyChanged(); }
        }

        public event EventHandler<MapClickedEventArgs> MapClicked;

        /// <summary>
        /// VisibleRegion changes at once here; in Xamarin.Forms.Maps the renderer updates it after
        /// the map has moved.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));

        // A tap on the map at this position (raised by a test or a run).
        public void SendMapClicked(Position position) => MapClicked?.Invoke(this, new MapClickedEventArgs(position));
    }
}
