// The action, event log, process and copy classes name their task models (FileCopy, ExternalProcess, ...) without a
// using of their namespace: the library's files share it.
global using TroubleShooter.Core.Models;
