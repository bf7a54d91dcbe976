namespace CardManager.ViewModels
{
    /// <summary>
    /// One field of the pass-field editor: its hint, its value and its longest length.
    /// </summary>
    public class PassFieldViewModel
    {
        public string HintText { get; set; }
        public string AttributedValue { get; set; }
        public int? MaxLength { get; set; }
    }
}
