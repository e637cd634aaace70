using System;
using System.IO;
using System.Reflection;

namespace Sydevan.SydevanLibrary.SydevanInfo
{
    /// <summary>
    /// What the about box shows: the program, its version and build date, and its licence.
    /// </summary>
    public class SydevanInfo
    {
        public SydevanInfo(ProductLicenseActivation activation)
        {
            Activation = activation;
        }

        public ProductLicenseActivation Activation { get; }

        public AssemblyName EntryAssemblyName => EntryAssembly.GetName();

        /// <summary>The build date of the program: the last write time of its assembly file.</summary>
        public DateTime CompileDateFromEntryAssembly => File.GetLastWriteTime(EntryAssembly.Location);

        private static Assembly EntryAssembly => Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
    }
}
