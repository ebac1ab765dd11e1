// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll), written from this
// project's callers: assembly attributes.
using System.Reflection;
using System.Runtime.CompilerServices;

// The farm's build version (SPFarm.BuildVersion) is this assembly's version: 15 is the server
// version whose client model the callers need.
[assembly: AssemblyVersion("15.0.0.0")]
[assembly: AssemblyFileVersion("15.0.0.0")]

// The client object model stand-in is a view over this in-memory farm.
[assembly: InternalsVisibleTo("Microsoft.SharePoint.Client")]
