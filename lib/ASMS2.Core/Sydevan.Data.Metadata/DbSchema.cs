namespace Sydevan.Data.Metadata
{
    /// <summary>The version of the data model in this program: each saved change of a property set or property raises it.</summary>
    public static class DbSchema
    {
        public static int schemaVersion;
    }
}
