/*
 * Coordinator error codes run consecutively from 4201 (Unknown) to 4212, each defined as an offset
 * from Unknown, so changing that base renumbers them all.
 */
using LANDETRO.Common;

namespace MEC.QAS
{
	/// <summary>
	/// Summary description for CoordinatorErrors.
	/// </summary>
	public enum CoordinatorErrorsEnum
	{
		Unknown				= 4201,
		MiddleManInitFailed	= Unknown+1,
		SettingsLoadFailed	= Unknown+2,
		PluginAssemblyNotFound = Unknown+3,
		PluginTypeNotFound	= Unknown+4,
		PluginTypeNotSupported = Unknown+5,
		PluginInitFailed	= Unknown+6,
		ProcessingFailed	= Unknown+7,
		PropertyDataCorrupt	= Unknown+8,
		MiddleManObjectCorrupt = Unknown+9,
		PluginProcessingFailed = Unknown+10,
		LoggingStopped = Unknown+11,
	};
}
