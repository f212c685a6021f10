using System.Runtime.CompilerServices;

// The older coordinator (005) uses the plug-in context and INI reads compiled here.
[assembly: InternalsVisibleTo("SelraNix.ML.QAS.Coordinator")]
