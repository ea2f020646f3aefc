using System.Reflection;
using System.Resources;
using System.Security.Permissions;

//
// General Information about an assembly is controlled through the following set of attributes. Change
// these attribute values to modify the information associated with an assembly.
//
[assembly: AssemblyTitle("SPCommon")]
[assembly: AssemblyDescription("SPCommon")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("ShotPlus")]
[assembly: AssemblyCopyright("Galmevo")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: AssemblyVersion("6.16.1")]
[assembly: AssemblyFileVersion("2023.11.27.15591")]
[assembly: AssemblyInformationalVersion("0.0.1")]
[assembly: NeutralResourcesLanguageAttribute("en")]
