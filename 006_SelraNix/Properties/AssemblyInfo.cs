using System.Runtime.CompilerServices;

// The older quarantine action (094) shares this plug-in's internal PLUGININFO.
[assembly: InternalsVisibleTo("SelraNix.ML.QAS.QAPlugin")]
