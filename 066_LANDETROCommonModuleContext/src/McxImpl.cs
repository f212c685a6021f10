/*
 * Keeps module-wide properties in a Hashtable and owns one tracer. Call initContext first: it
 * stores the executing assembly's directory as the module-directory property, switches to the
 * LandetroTrace tracer if asked, and then passes the property table to that tracer's initTracer.
 * uninitContext stops the same tracer. The three logging methods write through
 * System.Diagnostics.Trace with the category and do not use the tracer.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.IO;

namespace LANDETRO.Common.ModuleContext
{
	/// <summary>
	/// IMcx implementation. 
	/// </summary>
	public class McxImpl : IMcx
	{
        private IDictionary m_props;
        private IMcxTracer m_tracer;
        /// <summary>
        /// The parameterless constructor keeps this default, and the string constructor replaces
        /// it.
        /// </summary>
        private string m_category = "QSS";
        public McxImpl()
        {
            m_props = new Hashtable();
            m_tracer = new McxTracerImplDbgView();
        }

        /// <summary>
        /// Constructor with parameter of category of tracing
        /// </summary>
        /// <param name="category"></param>
        public McxImpl(String category)
        {
            m_category = category;
            m_props = new Hashtable();
            m_tracer = new McxTracerImplDbgView();
        }

        /// <summary>
        /// Init context to hold moudle wide props
        /// </summary>
        /// <param name="tracerType"></param>
        /// <returns></returns>
		public MRESULT initContext(TRACERTYPE tracerType)
		{
            //Get module directory
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            //Initialize module directory prop
            setProp(McxSchema.MCXPROP_MODULEDIR, dir);

            // Any other tracer type keeps the DbgView tracer that the constructor created.
            if (tracerType == TRACERTYPE.TRACER_GFITRACE)
            {
                m_tracer = new McxTracerImplLandetroTrace();
            }
            // The tracer gets the same table instance after the module directory has been stored
            // in it.
            m_tracer.initTracer(m_props);
            return MRESULT.MCX_OK;
		}

		public MRESULT uninitContext()
		{
            // Stops whichever tracer initContext left in place.
            m_tracer.uninitTracer();
            return MRESULT.MCX_OK;
		}

		public void getProp(string propID, out object objProp)
		{
            // A missing key yields null, so callers cannot tell a stored null from an absent key.
            if (m_props.Contains(propID))
            {
                objProp = m_props[propID];
            }
            else
            {
                objProp = null;
            }
		}

		public void setProp(string propID, object objProp)
		{
            // Indexer assignment adds a new key or overwrites an existing one, so a repeated
            // propID replaces the earlier value.
            m_props[propID] = objProp;
		}

		public void logDebugInfo(string info)
		{
            Trace.WriteLine(info, m_category);
		}

        public void logDebugWarning(string warning)
		{
            // Only the prefix and the category set warnings and errors apart from info lines.
            Trace.WriteLine("warning:" + warning, m_category);
		}

        public void logDebugError(string error)
		{
            Trace.WriteLine("error:" + error, m_category);
		}
	}
}
