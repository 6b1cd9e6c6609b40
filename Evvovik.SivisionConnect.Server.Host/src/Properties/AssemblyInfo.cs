using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Evvovik SIVISION connect Server Host")]
[assembly: AssemblyDescription("Runs the SIVISION connect server as a Windows service")]
// Program names the log after this product.
[assembly: AssemblyProduct("Evvovik SIVISION connect Server")]
[assembly: ComVisible(false)]

[assembly: AssemblyVersion("2.0.0.0")]
[assembly: AssemblyFileVersion("2.0.0.0")]
