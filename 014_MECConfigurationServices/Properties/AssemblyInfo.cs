using System.Runtime.CompilerServices;

// The part's tests reach its internal IniFile.
[assembly: InternalsVisibleTo("BackEnd.Tests")]
