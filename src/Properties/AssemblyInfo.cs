using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("IBosa")]
[assembly: AssemblyDescription("Order bridge to Interactive Brokers' Trader Workstation")]
[assembly: AssemblyProduct("IBosa")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]

// log4net reads its settings from the log4net section of the application's config file.
[assembly: log4net.Config.XmlConfigurator()]
