using System.Reflection;
using System.Runtime.CompilerServices;

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyTitle("App")]
[assembly: AssemblyVersion("4.3.1.240")]
[assembly: AssemblyFileVersion("4.3.1.240")]
[assembly: InternalsVisibleTo("Tests")]
