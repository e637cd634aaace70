using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ASMS2.Tests")]
