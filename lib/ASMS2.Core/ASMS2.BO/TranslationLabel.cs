namespace ASMS2.BO
{
    /// <summary>The general labels that have a translation.</summary>
    public enum TranslationLabel
    {
        Name
    }
}
