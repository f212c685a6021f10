using System.Runtime.CompilerServices;

// The older quarantine action (094) reads the web address through this plug-in's internal LANDETRORegistry.
[assembly: InternalsVisibleTo("SelraNix.ML.QAS.QAPlugin")]
