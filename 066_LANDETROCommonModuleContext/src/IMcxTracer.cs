/*
 * Defines the tracer contract: McxImpl starts a tracer with its property table, stops it later,
 * and can send it messages at three levels.
 */
using System.Collections;

namespace LANDETRO.Common.ModuleContext
{
    //Interface

    public interface IMcxTracer
	{
        bool initTracer(IDictionary mcxProps);
        bool uninitTracer();        
	    void logDebugInfo(string info);
	    void logDebugWarning(string warning);
	    void logDebugError(string error);
    }
}
