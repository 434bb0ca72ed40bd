using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyCompany("Belvalio")]
[assembly: AssemblyProduct("NorvoTix.MapKit")]
[assembly: AssemblyVersion("3.1.0.0")]
[assembly: AssemblyDescription("极简GIS地图控件")]

#if DEBUG
[assembly: AssemblyConfiguration("DEBUG MODE")]
#endif

[assembly: AssemblyFileVersion("3.1.0.0")]
[assembly: ComVisible(false)]
