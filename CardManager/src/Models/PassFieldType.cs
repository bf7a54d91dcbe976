namespace CardManager.Models
{
    /// <summary>
    /// The various PassKit field types 
    /// the require separate handling.
    /// </summary>
    public enum PassFieldType
    {
        HeaderField,
        PrimaryField,
        SecondaryField,
        AuxiliaryField,
        BackField
    }
}
