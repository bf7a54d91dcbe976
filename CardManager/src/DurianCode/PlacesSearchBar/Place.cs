/*
 * Builds a place record from a JSON response whose fields sit under a top-level "result" object.
 * It copies the name, latitude, longitude, icon and formatted address, and keeps the full JSON
 * text in Raw.
 */
using Newtonsoft.Json.Linq;

namespace DurianCode.PlacesSearchBar
{
    public class Place
    {
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Icon { get; set; }
        public string FormattedAddress { get; set; }
        public string Raw { get; set; }

        /// <summary>
        /// If the result, geometry or location object is missing, or lat or lng is absent, the
        /// constructor throws. A missing name, icon or address just leaves that property null.
        /// </summary>
        public Place(JObject jsonObject)
        {
            Name = (string)jsonObject["result"]["name"];
            Latitude = (double)jsonObject["result"]["geometry"]["location"]["lat"];
            Longitude = (double)jsonObject["result"]["geometry"]["location"]["lng"];
            Icon = (string)jsonObject["result"]["icon"];
            FormattedAddress = (string)jsonObject["result"]["formatted_address"];
            Raw = jsonObject.ToString();
        }
    }
}
