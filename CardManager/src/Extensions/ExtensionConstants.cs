namespace CardManager.Extensions
{
    /// <summary>
    /// Shared date strings used by the date extensions.
    /// </summary>
    public static class ExtensionConstants
    {
        /// <summary>
        /// The placeholder value used for null dates
        /// </summary>
        public const string NULL_DATE_PLACEHOLDER = "00/00/0000";

        /// <summary>
        /// The standard date format with military time and milliseconds
        /// </summary>
        public const string DATE_WITH_MILITARY_TIME_MILLISECONDS_FORMAT = "MM/dd/yyyy HH:mm:ss.fff";
    }
}
