using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Evvovik SIVISION connect Server")]
[assembly: AssemblyDescription("Management and camera services of the SIVISION connect server")]
[assembly: AssemblyProduct("Evvovik SIVISION connect Server")]
[assembly: ComVisible(false)]

// ServerConfigurationSection's -migrate compares a given -version with this one.
[assembly: AssemblyVersion("2.0.0.0")]
[assembly: AssemblyFileVersion("2.0.0.0")]
