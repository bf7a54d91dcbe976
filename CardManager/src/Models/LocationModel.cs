/*
 * A latitude and longitude pair held as doubles.
 */
using CardManager.Models.Base;

namespace CardManager.Models
{
    public class LocationModel
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
