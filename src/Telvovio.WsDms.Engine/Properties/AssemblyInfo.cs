using System.Reflection;

[assembly: AssemblyTitle("Telvovio.WsDMS.Engine")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Telvovio s.r.o.")]
[assembly: AssemblyProduct("Telvovio.WsDMS.Engine")]
[assembly: AssemblyCopyright("Copyright © Telvovio 2024")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: AssemblyVersion("525.21.0.0")]
[assembly: AssemblyFileVersion("525.21.0.0")]
