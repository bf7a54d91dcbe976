namespace CardManager.Models
{
    /// <summary>
    /// The type of pass input control.
    /// </summary>
    public enum PassControlType
    {
        Barcode,
        DatePicker,
        ExtendedEntry,
        Numeric,
        StandardEntry,
        StandardEntryKeyboardSelector,
        StandardEntryRequired,
        TimePicker
    }
}
