/*
 * Maps a time-zone JSON response; the lower-case snake_case property names match its keys, so a
 * deserializer binds them by name without attributes.
 */
using System;
using CardManager.Models.Base;

namespace CardManager.Models
{
    public class TimeZoneModel
    {
        public string abbreviation { get; set; }
        public string client_ip { get; set; }
        public DateTime datetime { get; set; }
        public int day_of_week { get; set; }
        public int day_of_year { get; set; }
        public bool dst { get; set; }
        /// <summary>
        /// Typed object, so it accepts whatever JSON value arrives here, null included.
        /// </summary>
        public object dst_from { get; set; }
        public int dst_offset { get; set; }
        public object dst_until { get; set; }
        public int raw_offset { get; set; }
        public string timezone { get; set; }
        public int unixtime { get; set; }
        public DateTime utc_datetime { get; set; }
        public string utc_offset { get; set; }
        public int week_number { get; set; }
    }
}
