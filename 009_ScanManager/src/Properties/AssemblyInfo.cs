using System.Reflection;
using System.Runtime.CompilerServices;

// ScanController compares this version with the lowest ScanSmart version a scanner model supports.
[assembly: AssemblyVersion("3.2.0.0")]
[assembly: AssemblyFileVersion("3.2.0.0")]

// The tests reach the internal receipt hand-off and licence state rules.
[assembly: InternalsVisibleTo("Suite.Tests")]
