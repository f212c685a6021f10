/*
 * Behaves the same as the DbgView tracer: initTracer creates a DefaultTraceListener and ignores
 * the table, every level writes its text unprefixed, and uninitTracer only returns true.
 */
using System.Collections;
using System.Diagnostics;

namespace LANDETRO.Common.ModuleContext
{
	/// <summary>
	/// LandetroTrace IMcxTracer implementation.
	/// </summary>
    public class McxTracerImplLandetroTrace : IMcxTracer
	{
        private DefaultTraceListener m_tracer;

        public bool initTracer(IDictionary mcxProps)
        {
            // The listener field stays null until this runs, so it must come before any logging
            // call.
            m_tracer = new DefaultTraceListener();

			return true;
        }
        
        public bool uninitTracer()
		{
            return true;
		}

		public void logDebugInfo(string info)
		{
			m_tracer.WriteLine(info);
		}

		public void logDebugWarning(string warning)
		{
			m_tracer.WriteLine(warning);              
		}

		public void logDebugError(string error)
		{
            m_tracer.WriteLine(error);
		}

	}
}
