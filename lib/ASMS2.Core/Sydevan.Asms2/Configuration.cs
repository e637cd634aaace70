namespace Sydevan.Asms2
{
    /// <summary>
    /// Starts the data layer.
    /// </summary>
    public static class Configuration
    {
        /// <summary>Makes the current thread's context and readies its database: a missing one is created once the user agrees.</summary>
        public static void Start()
        {
            Asms2DbContext.GetThreadContext().Database.Initialize(false);
        }
    }
}
