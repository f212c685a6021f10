// Namespaces the wizard's files name in using directives only; no type of them is used.
namespace MECConfig { }
namespace LANDETROLicense { }
namespace cfghlp { }
namespace Wizard.Controls { }
namespace MEC.Configuration.ETRN { }
namespace MEC.Configuration.Static { }
