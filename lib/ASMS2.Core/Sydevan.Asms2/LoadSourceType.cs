namespace Sydevan.Asms2
{
    /// <summary>The kinds of property set whose rows are loaded for reports, as PropertySetTable.Type stores them.</summary>
    public enum LoadSourceType
    {
        ProductionOrder = 5
    }
}
