namespace ASMS2.BO
{
    /// <summary>The general labels of the screens that can be translated.</summary>
    public enum TranslationLabel
    {
        Name
    }
}
