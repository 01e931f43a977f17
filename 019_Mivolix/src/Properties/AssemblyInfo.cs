using System.Runtime.CompilerServices;

// The tests reach the internal PDF, TIFF and JPEG helpers.
[assembly: InternalsVisibleTo("Suite.Tests")]
