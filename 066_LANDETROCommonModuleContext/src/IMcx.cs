/*
 * Declares the module context contract: result and tracer-choice enums, plus an interface to start
 * and stop a context, read and write named properties, and log debug text.
 */
using System;

namespace LANDETRO.Common.ModuleContext
{
    
    public enum MRESULT 
    {
        MCX_OK,
        MCX_FAIL
    }

    public enum TRACERTYPE
    {
        TRACER_DBGVIEW,
        TRACER_GFITRACE,
        TRACER_DEBUG,
        CONTEXT_OPTION_MODULE_MASKING
    }

	public interface IMcx
	{
		MRESULT initContext(TRACERTYPE tracerType);
		MRESULT uninitContext();
		/// <summary>
		/// The value comes back through an out parameter, not a return value.
		/// </summary>
		void getProp(String propID, out object objProp);
		void setProp(String propID, object objProp);

        void logDebugInfo(string info);
        void logDebugWarning(string warning);
        void logDebugError(string error);
	}
}
