// IMPORTANT: This file is a shared between all assemblies, changes in this file may
//            not be important for this assembly.
using System.Reflection;
using System.Runtime.InteropServices;

[assembly: ComVisibleAttribute(false)]
[assembly: AssemblyProductAttribute("Foreman")]
[assembly: AssemblyFileVersionAttribute("5.23.10135.149")]
[assembly: AssemblyCompanyAttribute("Dorlalix")]
[assembly: AssemblyVersionAttribute("5.23.10135.149")]
