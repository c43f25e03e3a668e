using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Veltrix Extension for Visual Studio")]
[assembly: AssemblyVersion("2.28.20.0")]

[assembly: AssemblyConfiguration("")]
[assembly: AssemblyDefaultAlias("")]
[assembly: ComVisible(false)]
[assembly: CLSCompliant(true)]
