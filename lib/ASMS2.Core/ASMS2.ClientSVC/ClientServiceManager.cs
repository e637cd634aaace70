namespace ASMS2.ClientSVC
{
    /// <summary>
    /// The client's entry to the data and business services. Each area adds its members in a file of its own.
    /// </summary>
    public static partial class ClientServiceManager
    {
    }
}
