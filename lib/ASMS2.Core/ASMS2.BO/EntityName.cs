namespace ASMS2.BO
{
    /// <summary>The names of the root property sets whose rows the right panel saves.</summary>
    public enum EntityName
    {
        Product,
        Location,
        Item
    }
}
